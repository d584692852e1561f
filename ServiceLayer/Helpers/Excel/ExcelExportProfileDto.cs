/*
 * Holds one named Excel export profile, which IExcelExportProfileService lists, fetches, adds,
 * updates and deletes.
 */
using ServiceLayer.Helpers.Enums;

namespace ServiceLayer.Helpers.Excel;

public class ExcelExportProfileDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    public bool IncludeAllColumnsExcept { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<string> SelectedColumns { get; set; } = new List<string>();

    public ZenvenoEnums.ReportType ReportType { get; set; }
}
