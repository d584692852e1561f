/*
 * Turns an ImportingResult into the multi-line text shown to the user after a file import, and
 * exposes a set of fixed name strings. GenerateUserResponse branches on ActionSuccessful: success
 * reports the elapsed seconds and the identified, imported, duplicate and filtered counts, while
 * failure reports the error message instead.
 */
using ServiceLayer.Importers;
using System.Text;

namespace ServiceLayer.Helpers;

public static class ImporterHelpers
{
	/// <summary>
	/// These are static fields rather than constants, so other code can reassign them at run time.
	/// </summary>
	public static string Burp = "Burp";
	public static string Coda = "CODA";
	public static string CrowdStrike = "CrowdStrike";
	public static string Csv = "CSV";
	public static string Ncats = "NCATS";
	public static string Nessus = "Nessus";
	public static string Nexpose = "Nexpose";
	public static string Nmap = "Nmap";
	public static string OpenVas = "OpenVAS";
	public static string OwaspZap = "OwaspZap";
	public static string Qualys = "Qualys";

	public static string GenerateUserResponse(string fileName, ImportingResult importingResult)
	{
		var userResponse = new StringBuilder();
		if (importingResult.ActionSuccessful)
		{
			// TotalSeconds is a double, so fractions appear (e.g. 1.5s), formatted with the
			// current culture.
			userResponse.AppendLine($"File \"{fileName}\" imported to assessment in {importingResult.TotalExecutionTime.TotalSeconds}s.");
			// Appending Environment.NewLine inside AppendLine leaves a blank line after this line
			// and each following one.
			userResponse.AppendLine($"Identified {importingResult.NumberOfIdentifiedHosts} hosts and {importingResult.NumberOfIdentifiedVulnerabilities} vulnerabilities in the file.{Environment.NewLine}");
			userResponse.AppendLine($"Imported {importingResult.NumberOfImportedHosts} hosts and {importingResult.NumberOfImportedVulnerabilities} vulnerabilities.{Environment.NewLine}");
			userResponse.AppendLine($"Excluded {importingResult.NumberOfDuplicateHostsNotImported} hosts and {importingResult.NumberOfDuplicateVulnerabilitiesNotImported} vulnerabilities from import since they are duplicates (i.e. they already exists in the current assessment or they exists multiple times in the import file). {Environment.NewLine}");
			userResponse.AppendLine($"Excluded {importingResult.NumberOfFilteredVulnerabilities} vulnerabilities due to import filter.{Environment.NewLine}");
		}
		else
		{
			// When the error message holds the ORIGINALFILE token, it is shown with each such
			// token replaced by the file name. Otherwise it follows a generic prefix.
			if (importingResult.ErrorMessage.Contains("ORIGINALFILE"))
			{
				userResponse.AppendLine($"{importingResult.ErrorMessage.Replace("ORIGINALFILE", fileName)}");
			}
			else
			{
				// The error text follows the prefix unchanged, on the same line.
				userResponse.AppendLine($"An error occured while importing the result, error {importingResult.ErrorMessage}");
			}

		}
		return userResponse.ToString();
	}
}
