/*
 * Helpers for filling Word reports, working on WordprocessingML both as raw XML (XElement) and
 * through the Open XML SDK, plus plain string slicing of a SQL-style query text. Content controls
 * are found by their alias value, their text is read by joining the w:t elements, and multi-line
 * text is written back into a run as text elements separated by w:br breaks. The query helpers
 * find "select" and the whole word "from" to cut out the field list or the last column name, or to
 * put Id first. ToDataTable turns ReportQueryData objects into rows by reflection, and
 * ChangeCellSeverityColors recolours table cells whose text names a severity, then saves the
 * document.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using Chart = DocumentFormat.OpenXml.Drawing.Charts.Chart;
using Title = DocumentFormat.OpenXml.Drawing.Charts.Title;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;
using FenveTix.Entities;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Data;

namespace ServiceLayer.Helpers;

public static class ReportHelpers
{

    /// <summary>
    /// Every element name in the XElement helpers is built from this namespace, so elements in any
    /// other namespace are never matched.
    /// </summary>
    private static XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>
    /// Joins the items in order with no separator; an empty sequence gives "".
    /// </summary>
    private static string StringConcatenate(this IEnumerable<string> source)
    {
        var s = new StringBuilder();
        foreach (var item in source)
        {
            s.Append(item);
        }
        return s.ToString();
    }


    /// <summary>
    /// Takes the direct sdtContent child and joins the values of all its w:t descendants in
    /// document order, so run formatting and paragraph boundaries are lost. With no sdtContent
    /// child, Element returns null and the Descendants call throws.
    /// </summary>
    public static string GetContentControlContents(XElement contentControl)
    {
        var contents =
            contentControl
                .Element(w + "sdtContent")
                .Descendants(w + "t")
                .Select(t => (string)t);

        return contents.StringConcatenate();
    }

    /// <summary>
    /// Matches on the sdtPr/alias w:val value, comparing both sides lower-cased, and returns the
    /// first match in document order or null. A control with no alias yields null through the ?.
    /// chain and never matches.
    /// </summary>
    public static XElement GetContentControlByTag(XContainer ancestor, string tag)
    {
        return ancestor
            .Descendants(w + "sdt")
            .Where(e =>
                e.Elements(w + "sdtPr")
                .Elements(w + "alias")
                .Attributes(w + "val")
                .FirstOrDefault()
                ?.Value
                .ToLower() == tag.ToLower())
            .FirstOrDefault();
    }

    /// <summary>
    /// Returns the last word before "from". For "select a, b as total from t", "from" is at 21, the
    /// trimmed prefix's last space is at 14, so Substring(14, 7) is " total " and the result is
    /// "total".
    /// </summary>
    public static string GetColumnNameFromQuery(string query)
    {
        var sKeyword = "from";
        // "from" is found as a whole word, so a column name holding it does not count. When the
        // query has no "from", the index is 0 and Substring then throws.
        var iStartColumns = Regex.Match(query, $@"\b{sKeyword}\b", RegexOptions.IgnoreCase).Index;
        var columnsPart = query.Substring(0, iStartColumns).TrimEnd();
        // If the prefix has no space, this is -1 and the Substring below throws.
        var iStartSpaceBeforeColumnName = columnsPart.LastIndexOf(' ');
        var length = iStartColumns - iStartSpaceBeforeColumnName;
        return query.Substring(iStartSpaceBeforeColumnName, length).Trim();
    }
    /// <summary>
    /// The table is named "ReportQueryData" and gets one column per public instance property, added
    /// by name only. Property order from GetProperties sets both the column order and the value
    /// order in each row. An empty list gives the columns and no rows.
    /// </summary>
    public static DataTable ToDataTable(List<ReportQueryData> items)
    {
        var tb = new DataTable(typeof(ReportQueryData).Name);

        PropertyInfo[] props = typeof(ReportQueryData).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var prop in props)
        {
            tb.Columns.Add(prop.Name);
        }

        foreach (var item in items)
        {
            var values = new object[props.Length];
            for (var i = 0; i < props.Length; i++)
            {
                values[i] = props[i].GetValue(item, null);
            }

            tb.Rows.Add(values);
        }

        return tb;
    }

    /// <summary>
    /// Returns the untrimmed text between the first "select" (matched anywhere, any case) and the
    /// whole word "from". For "SELECT a, b FROM t" the start is 6 and "from" is at 12, giving " a,
    /// b ". With no "from" the index is 0, the length is negative, and Substring throws.
    /// </summary>
    public static string GetFieldsNamesFromQuery(string query)
    {
        var selectKeyword = "select";
        var fromKeyword = "from";

        // Find the index of 'select' and 'from'
        int selectIndex = query.IndexOf(selectKeyword, StringComparison.OrdinalIgnoreCase) + selectKeyword.Length;
        int fromIndex = Regex.Match(query, $@"\b{fromKeyword}\b", RegexOptions.IgnoreCase).Index;

        // Extract the substring between 'select' and 'from'
        return query.Substring(selectIndex, fromIndex - selectIndex);
    }
    /// <summary>
    /// Everything before the first "select" is dropped, and the rest is trimmed and prefixed. For
    /// example, "select name from t" becomes "SELECT Id, name from t".
    /// </summary>
    public static string AddFieldNameIdToQuery(string query)
    {
        var selectKeyword = "select";

        // Find the index of 'select'
        int selectIndex = query.IndexOf(selectKeyword, StringComparison.OrdinalIgnoreCase) + selectKeyword.Length;

        // Extract the substring after 'select'
        string fieldsAfterSelect = query.Substring(selectIndex);

        // Create a new query string with "Id" added right after 'select'
        return $"SELECT Id, {fieldsAfterSelect.Trim()}";
    }


    /// <summary>
    /// Each part after the first goes into a copy of firstTextElement, so it keeps that element's
    /// attributes. Copies and breaks are appended at the end of the run, so the order only holds
    /// when firstTextElement is the run's last child. "a\nb" gives t("a"), br, t("b"). Empty text
    /// leaves one empty text element and no break.
    /// </summary>
    public static void FormatTextForXml(XElement currentRunElement, XElement firstTextElement, string text)
    {
        // "\r\n" is placed before "\r" so that a Windows line ending makes one break, not two.
        string[] breakDelimiters = { Environment.NewLine, "\n", "\r\n", "\r" }; //Order is important
        var textParts = text.Split(breakDelimiters, StringSplitOptions.None);

        for (int i = 0; i < textParts.Count(); i++)
        {
            if (i == 0)
            {
                firstTextElement.Value = textParts[i];
            }
            else
            {
                var newText = new XElement(firstTextElement);
                newText.Value = textParts[i];
                currentRunElement.Add(newText);
            }

            // A break follows every part except the last, so there are never trailing breaks.
            if (textParts.Count() > 1 && ((textParts.Count() - 1) != i))
            {
                var hardBreak = new XElement(w + "br"); //To add a hard line break
                currentRunElement.Add(hardBreak);
            }
        }
    }

    /// <summary>
    /// Follows ChartSpace, then the first Chart, then the first Title, and returns "" as soon as
    /// any of them is missing. InnerText joins all the text inside the title.
    /// </summary>
    public static string GetChartTitle(ChartPart chartPart)
    {
        if (chartPart is null || chartPart.ChartSpace is null)
        {
            return string.Empty;
        }

        var chart = chartPart.ChartSpace.Elements<Chart>().FirstOrDefault();

        if (chart is null)
        {
            return string.Empty;
        }

        var title = chart.Elements<Title>().FirstOrDefault();

        if (title is null)
        {
            return string.Empty;
        }

        return title.InnerText;
    }

    public static void ChangeCellSeverityColors(WordprocessingDocument wordDoc, ChangeCellSeverityColorOptions changeCellSeverityColorOptions)
    {
        // Descendants includes nested tables, so cells of an inner table are visited again for
        // each enclosing table. The assignments are simply repeated.
        var tables = wordDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>();

        foreach (var table in tables)
        {
            var cells = table.Descendants<TableCell>();

            foreach (var cell in cells)
            {
                // The text colour goes into the run properties, so a first run without them gets them;
                // the shading goes into the cell properties, which a cell without them gets too.
                var firstRun = cell.Descendants<Run>().FirstOrDefault();
                if (firstRun != null && firstRun.RunProperties == null) firstRun.RunProperties = new RunProperties();
                cell.TableCellProperties ??= new TableCellProperties();

                // The whole trimmed, lower-cased cell text must equal a name, so "High risk" does
                // not match "High". The first matching branch wins if two names are equal. Cells
                // matching no name still keep the empty properties added above.
                if (cell.InnerText.Trim().ToLower() == changeCellSeverityColorOptions.InformationalSeverityName.Trim().ToLower())
                {
                    cell.TableCellProperties.Shading = new Shading() { Val = ShadingPatternValues.Clear, Fill = changeCellSeverityColorOptions.InformationalSeverityBackgroundColor };
                    // Word expects a hex colour with no "#".
                    cell.Descendants<RunProperties>().FirstOrDefault().Color = new Color { Val = changeCellSeverityColorOptions.InformationalSeverityTextColor.Replace("#", string.Empty) };
                }
                else if (cell.InnerText.Trim().ToLower() == changeCellSeverityColorOptions.LowSeverityName.Trim().ToLower())
                {
                    cell.TableCellProperties.Shading = new Shading() { Val = ShadingPatternValues.Clear, Fill = changeCellSeverityColorOptions.LowSeverityBackgroundColor };
                    cell.Descendants<RunProperties>().FirstOrDefault().Color = new Color { Val = changeCellSeverityColorOptions.LowSeverityTextColor.Replace("#", string.Empty) };
                }
                else if (cell.InnerText.Trim().ToLower() == changeCellSeverityColorOptions.MediumSeverityName.Trim().ToLower())
                {
                    cell.TableCellProperties.Shading = new Shading() { Val = ShadingPatternValues.Clear, Fill = changeCellSeverityColorOptions.MediumSeverityBackgroundColor };
                    cell.Descendants<RunProperties>().FirstOrDefault().Color = new Color { Val = changeCellSeverityColorOptions.MediumSeverityTextColor.Replace("#", string.Empty) };
                }
                else if (cell.InnerText.Trim().ToLower() == changeCellSeverityColorOptions.HighSeverityName.Trim().ToLower())
                {
                    cell.TableCellProperties.Shading = new Shading() { Val = ShadingPatternValues.Clear, Fill = changeCellSeverityColorOptions.HighSeverityBackgroundColor };
                    cell.Descendants<RunProperties>().FirstOrDefault().Color = new Color { Val = changeCellSeverityColorOptions.HighSeverityTextColor.Replace("#", string.Empty) };
                }
                else if (cell.InnerText.Trim().ToLower() == changeCellSeverityColorOptions.CriticalSeverityName.Trim().ToLower())
                {
                    cell.TableCellProperties.Shading = new Shading() { Val = ShadingPatternValues.Clear, Fill = changeCellSeverityColorOptions.CriticalSeverityBackgroundColor };
                    cell.Descendants<RunProperties>().FirstOrDefault().Color = new Color { Val = changeCellSeverityColorOptions.CriticalSeverityTextColor.Replace("#", string.Empty) };
                }
            }
        }

        // Writes the changed document DOM back to its part in the package.
        wordDoc.MainDocumentPart.Document.Save();
    }
}
