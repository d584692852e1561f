using System.Xml;

namespace ServiceLayer.Helpers;

/// <summary>
/// Makes text safe to write into Word and Excel files, whose XML can't hold every character.
/// </summary>
public static class XmlStringSanitizerHelpers
{
	/// <summary>
	/// The most characters an Excel cell holds.
	/// </summary>
	public const int ExcelCellMaximumLength = 32767;

	/// <summary>
	/// Drops the characters XML 1.0 does not allow, such as control characters.
	/// </summary>
	public static string SanitizeWord(string text)
	{
		return text == null ? null : new string(text.Where(XmlConvert.IsXmlChar).ToArray());
	}

	/// <summary>
	/// Drops the characters XML does not allow and cuts text longer than an Excel cell holds,
	/// ending it with the truncation notice.
	/// </summary>
	public static string SanitizeExcel(this string value, string truncationNotice)
	{
		var text = SanitizeWord(value);
		if (text != null && text.Length > ExcelCellMaximumLength)
		{
			text = text.Substring(0, ExcelCellMaximumLength - truncationNotice.Length) + truncationNotice;
		}
		return text;
	}
}
