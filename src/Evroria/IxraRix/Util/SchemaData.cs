using System.IO;
using System.Xml.Schema;
using Evroria.IxraRix.Properties;

namespace Evroria.IxraRix.Util
{
    /// <summary>
    /// Facts read from the embedded EDoc schema.
    /// </summary>
    internal static class SchemaData
    {
        /// <summary>The version attribute of the embedded EDoc schema</summary>
        internal static string EDocSchemaVersion
        {
            get
            {
                using (StringReader content = new StringReader(Resources.eDocSchema))
                {   return XmlSchema.Read(content, null).Version;
                }
            }
        }
    }
}
