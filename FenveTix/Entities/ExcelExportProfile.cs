namespace FenveTix.Entities
{
    /// <summary>
    /// Which columns an Excel export holds: all but SelectedColumns when IncludeAllColumnsExcept
    /// is set, else only SelectedColumns.
    /// </summary>
    public class ExcelExportProfile
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public bool IncludeAllColumnsExcept { get; set; }
        public List<string> SelectedColumns { get; set; } = new List<string>();
    }
}
