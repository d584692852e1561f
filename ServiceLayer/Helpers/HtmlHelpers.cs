/*
 * Thin wrappers over WebUtility HTML encoding and decoding. For example, "<" becomes "&lt;" and
 * back again.
 */
using System.Net;

namespace ServiceLayer.Helpers;

public static class HtmlHelpers
{
	public static string HtmlEncode(string text)
	{
		return WebUtility.HtmlEncode(text);
	}

	public static string HtmlDecode(string text)
	{
		return WebUtility.HtmlDecode(text);
	}
}
