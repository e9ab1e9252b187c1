// Replacement of the MusicXML library the game calls: small reading helpers for the parser
// (namespace MusicXml.Helpers, which create_buildings.PartsAndStripes.cs names in a using).
using System.Globalization;
using System.Xml;

namespace MusicXml.Helpers
{
    internal static class XmlRead
    {
        internal static string Text(XmlNode node, string path) => node.SelectSingleNode(path)?.InnerText.Trim();

        internal static string Attr(XmlNode node, string name) => node.Attributes?[name]?.Value;

        internal static double Num(XmlNode node, string path, double absent) =>
            double.TryParse(Text(node, path), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : absent;

        internal static float Float(string text, float absent = float.MinValue) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : absent;
    }
}
