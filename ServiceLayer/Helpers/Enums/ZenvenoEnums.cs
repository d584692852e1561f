namespace ServiceLayer.Helpers.Enums;

public static class ZenvenoEnums
{
	/// <summary>
	/// The kind of report an export profile makes.
	/// </summary>
	public enum ReportType
	{
		Excel
	}
}
