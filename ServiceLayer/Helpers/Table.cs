namespace ServiceLayer.Helpers;

/// <summary>
/// The two tables report queries run on.
/// </summary>
public enum Table
{
	ReportQueryData,
	ReportQueryDataFullTable
}
