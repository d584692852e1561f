/*
 * Replaces the data of a chart stored in an Open XML package. UpdateChart finds the first chart
 * element in the plot area that has series. It builds one new series per name by copying the first
 * old series, fills each with literal categories and values through CreateSeries, removes the old
 * series and writes the XML back. GetXDocument and PutXDocument must be used as a pair, because
 * edits made in between reach the package only when PutXDocument runs.
 */
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using OpenXmlPowerTools;

namespace ServiceLayer.Helpers;

/// <summary>
/// String is the only member, and CreateSeries always writes categories as string literals whatever
/// this is set to.
/// </summary>
public enum ChartDataType
{
	String
}

/// <summary>
/// The data a chart shows: Values[series][category].
/// </summary>
public class ChartData
{
	public string[] SeriesNames { get; set; }
	public string[] CategoryNames { get; set; }
	public ChartDataType CategoryDataType { get; set; }
	public double[][] Values { get; set; }
}

/// <summary>
/// Puts new data into a chart of a report: the chart's series are rebuilt from its first one, which
/// keeps the look the template author gave it.
/// </summary>
public static class ChartUpdater
{
	/// <summary>
	/// This is the DrawingML chart namespace, and every element name below is built from it.
	/// </summary>
	private static readonly XNamespace c = "http://schemas.openxmlformats.org/drawingml/2006/chart";

	public static bool UpdateChart(ChartPart chartPart, ChartData chartData)
	{
		var chartXml = chartPart.GetXDocument();
		// This picks the first child of plotArea that holds ser elements, such as a bar chart. Any
		// later chart types in the same plot area are left alone.
		var chartType = chartXml.Descendants(c + "plotArea").Elements().FirstOrDefault(e => e.Elements(c + "ser").Any());
		if (chartType == null)
		{
			// A chart with no series has no template to copy from, so it is left unchanged and
			// false is returned.
			return false;
		}

		var oldSeries = chartType.Elements(c + "ser").ToList();
		// Values[index] is read for each series name, so Values needs at least as many rows as
		// SeriesNames has entries. oldSeries[0] always exists, because chartType was chosen for
		// having a ser.
		var newSeries = chartData.SeriesNames.Select((name, index) =>
			CreateSeries(oldSeries[0], index, name, chartData.CategoryNames, chartData.Values[index])).ToList();
		// The new series go in after the last old one before the old ones are removed, so they
		// take the series' place ahead of the siblings that follow, such as the axis ids.
		oldSeries.Last().AddAfterSelf(newSeries);
		oldSeries.ForEach(series => series.Remove());

		chartPart.PutXDocument();
		return true;
	}

	private static XElement CreateSeries(XElement template, int index, string name, string[] categoryNames, double[] values)
	{
		// The deep copy keeps the template series' formatting, such as its shape properties.
		var series = new XElement(template);
		series.Element(c + "idx")?.SetAttributeValue("val", index);
		series.Element(c + "order")?.SetAttributeValue("val", index);
		// The old name and categories are dropped so that a fresh name can go after order, which
		// keeps the idx, order, tx sequence.
		series.Element(c + "tx")?.Remove();
		series.Element(c + "cat")?.Remove();
		// Single requires the template series to have exactly one order element, and it throws
		// otherwise.
		series.Elements(c + "order").Single().AddAfterSelf(new XElement(c + "tx", new XElement(c + "v", name)));

		// The categories become a string literal with no cell reference. For example, ["Critical",
		// "High"] gives ptCount 2 and pt elements with idx 0 and 1.
		var categories = new XElement(c + "cat", new XElement(c + "strLit",
			new XElement(c + "ptCount", new XAttribute("val", categoryNames.Length)),
			categoryNames.Select((category, i) => new XElement(c + "pt", new XAttribute("idx", i), new XElement(c + "v", category)))));
		var numbers = new XElement(c + "val", new XElement(c + "numLit",
			new XElement(c + "formatCode", "General"),
			new XElement(c + "ptCount", new XAttribute("val", values.Length)),
			values.Select((value, i) => new XElement(c + "pt", new XAttribute("idx", i), new XElement(c + "v", value.ToString(System.Globalization.CultureInfo.InvariantCulture))))));
		// val must already exist, or Element returns null and ReplaceWith throws. The new cat goes
		// before val, which is the order the schema expects.
		series.Element(c + "val").ReplaceWith(categories, numbers);
		return series;
	}
}
