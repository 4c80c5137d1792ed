using System.Xml;

namespace Evroria.IxraRix.Util
{
    /// <summary>
    /// Checks on the input of an EDoc.
    /// </summary>
    internal static class InputChecks
    {
        /// <summary>Encoding named in the document's XML declaration, or null when it names none</summary>
        internal static string GetXmlDocCharSet(XmlDocument xmlDoc)
        {
            XmlDeclaration declaration = xmlDoc.FirstChild as XmlDeclaration;
            if (declaration == null || string.IsNullOrEmpty(declaration.Encoding)) { return null; }
            return declaration.Encoding;
        }
    }
}
