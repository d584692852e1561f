/*
 * Holds all and hidden table column names plus a column count.
 */
namespace ServiceLayer.Helpers;
public class ModalShowHideColumnsHelpers
{
	public List<string>? TableColumns { get; set; }
	public List<string>? HiddenTableColumns { get; set; }
	public int NumberOfColumns { get; set; }
}
