using System.Text;
using HtmlAgilityPack;

namespace ServiceLayer.Helpers;

/// <summary>
/// Turns the HTML that scanners put into their findings into plain text: tags are dropped,
/// entities decoded, and paragraphs, line breaks and list items become new lines.
/// </summary>
public static class HtmlToTextHelpers
{
	private static readonly HashSet<string> LineElements = new(StringComparer.OrdinalIgnoreCase)
	{
		"p", "div", "br", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "table", "pre"
	};

	public static string ConvertHtml(string html)
	{
		if (string.IsNullOrEmpty(html))
		{
			return html;
		}

		var document = new HtmlDocument();
		document.LoadHtml(html);
		var text = new StringBuilder();
		AppendText(document.DocumentNode, text);
		return string.Join(Environment.NewLine, text.ToString()
			.Split('\n')
			.Select(line => line.Trim())
			.Where(line => line.Length > 0));
	}

	private static void AppendText(HtmlNode node, StringBuilder text)
	{
		switch (node.NodeType)
		{
			case HtmlNodeType.Text:
				text.Append(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text));
				return;
			case HtmlNodeType.Comment:
				return;
		}

		foreach (var child in node.ChildNodes)
		{
			AppendText(child, text);
		}

		if (LineElements.Contains(node.Name))
		{
			text.Append('\n');
		}
	}
}
