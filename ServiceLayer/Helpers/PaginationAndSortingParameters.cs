/*
 * Carries paging and sorting request values; the defaults are no sort column, ascending order and
 * 25 rows.
 */
namespace ServiceLayer.Helpers;

public class PaginationAndSortingParameters
{
	private string _sortDirection;

	public PaginationAndSortingParameters()
	{
		SortColumn = "";
		SortDirection = "asc";
		PageSize = 25;
	}

	public string Draw { get; set; }
	public int PageSize { get; set; }
	public int Skip { get; set; }
	public string SortColumn { get; set; }
	public string SortDirection
	{
		get => _sortDirection;
		// Lowercases the input, so "ASC" is stored as "asc".
		set => _sortDirection = value.ToLower();
	}
}
