namespace ServiceLayer.Helpers;

public static class ExporterHelpers
{
	/// <summary>
	/// Names of the exporters, as the seeded Exporters rows name them.
	/// </summary>
	public static string Csv = "Csv";
	public static string Nessus = "Nessus";
	public static string Sqlite = "Sqlite";
	public static string Excel = "Excel";
}
