using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace ServiceLayer.Services
{
    /// <summary>
    /// Content controls of templates: their aliases and tags, as the report service reads them.
    /// </summary>
    public partial class TemplateService
    {
        /// <summary>
        /// The names the report service looks for, keyed by the name in lower case with anything
        /// but letters dropped, so that "Select Rows", "select_rows" and "SELECTROWS" all name
        /// SelectRows.
        /// </summary>
        private static readonly Dictionary<string, string> ContentControlNames = new[]
        {
            "selectvalue", "repeat", "column-based-table", "multicell-based-table", "pie-chart", "bar-chart",
            "Content", "SelectRepeatingData", "SelectRows", "TemplateInfo"
        }.ToDictionary(NameKey);

        private static string NameKey(string name)
        {
            return new string(name.Where(char.IsLetter).ToArray()).ToLowerInvariant();
        }

        /// <summary>
        /// The alias of the content control this element is, or "" for any other element.
        /// </summary>
        private string CheckForAliasInChildElements(OpenXmlElement element)
        {
            return element.GetFirstChild<SdtProperties>()?.GetFirstChild<SdtAlias>()?.Val?.Value ?? string.Empty;
        }

        private static void RenameAlias(OpenXmlElement element)
        {
            var alias = (SdtAlias)element;
            alias.Val = CurrentName(alias.Val?.Value);
        }

        private static void RenameTag(OpenXmlElement element)
        {
            var tag = (Tag)element;
            tag.Val = CurrentName(tag.Val?.Value);
        }

        /// <summary>
        /// A name of an older template in the form the report service reads; other names stay.
        /// </summary>
        private static string CurrentName(string name)
        {
            return name != null && ContentControlNames.TryGetValue(NameKey(name), out var currentName) ? currentName : name;
        }
    }
}
