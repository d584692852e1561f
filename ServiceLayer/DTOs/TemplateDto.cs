using ServiceLayer.Helpers;

namespace ServiceLayer.DTOs;

/// <summary>
/// A report template, with the colours and names its reports give severity cells.
/// </summary>
public class TemplateDto : ChangeCellSeverityColorOptions
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string Description { get; set; }
    public string ImageName { get; set; }
    public string TemplateFileName { get; set; }
    public string CreatedBy { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    public bool IsFavorite { get; set; }
    public bool OptionInsertNewLineAfterMulticellBasedTable { get; set; }
}
