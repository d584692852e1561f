/*
 * Options for recolouring report cells that hold a severity name. One flag switches recolouring,
 * and each of the five severities has a name to match plus a background colour and a text colour.
 */
namespace ServiceLayer.Helpers;

/// <summary>
/// How a report colours its table cells that hold a severity name (see TemplateDto).
/// </summary>
public class ChangeCellSeverityColorOptions
{
	/// <summary>
	/// The colours are plain strings, so no colour format is checked here.
	/// </summary>
	public bool ChangeSeverityColors { get; set; }
	public string CriticalSeverityBackgroundColor { get; set; }
	public string CriticalSeverityTextColor { get; set; }
	public string CriticalSeverityName { get; set; }
	public string HighSeverityBackgroundColor { get; set; }
	public string HighSeverityTextColor { get; set; }
	public string HighSeverityName { get; set; }
	public string MediumSeverityBackgroundColor { get; set; }
	public string MediumSeverityTextColor { get; set; }
	public string MediumSeverityName { get; set; }
	public string LowSeverityBackgroundColor { get; set; }
	public string LowSeverityTextColor { get; set; }
	public string LowSeverityName { get; set; }
	public string InformationalSeverityBackgroundColor { get; set; }
	public string InformationalSeverityTextColor { get; set; }
	public string InformationalSeverityName { get; set; }
}
