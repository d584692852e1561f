// Stand-in for the OpenXmlPowerTools package, which the NuGet registry here does not serve. It
// holds only what the report service calls: one LINQ to XML document per Open XML part, read with
// GetXDocument and written back with PutXDocument, and the two XML names C.chart and R.id.
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace OpenXmlPowerTools;

public static class PtOpenXmlExtensions
{
    /// <summary>
    /// The part's XML. Every call for one part returns the same document, so changes made through
    /// one call are seen by the next and written by PutXDocument.
    /// </summary>
    public static XDocument GetXDocument(this OpenXmlPart part)
    {
        var document = part.Annotation<XDocument>();
        if (document == null)
        {
            using (var stream = part.GetStream())
            {
                document = stream.Length == 0 ? new XDocument() : XDocument.Load(XmlReader.Create(stream));
            }
            part.AddAnnotation(document);
        }
        return document;
    }

    /// <summary>
    /// Writes the part's document, as GetXDocument gave it, back into the part.
    /// </summary>
    public static void PutXDocument(this OpenXmlPart part)
    {
        var document = part.GetXDocument();
        using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
        using (var writer = XmlWriter.Create(stream))
        {
            document.Save(writer);
        }
    }
}

/// <summary>
/// Names in the DrawingML chart namespace.
/// </summary>
public static class C
{
    public static readonly XNamespace c = "http://schemas.openxmlformats.org/drawingml/2006/chart";
    public static readonly XName chart = c + "chart";
}

/// <summary>
/// Names in the relationships namespace.
/// </summary>
public static class R
{
    public static readonly XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    public static readonly XName id = r + "id";
}
