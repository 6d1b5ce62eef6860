// Náhrada knihovny výrobce Telvovio.WsDms.Common, kterou engine používá: jen členy, které engine volá.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Telvovio.WsDms.Common
{
    #region GMetadataXmlFile
    /// <summary>
    /// Soubor metadat : korenovy element se sekcemi SystemMetadata a CustomMetadata, kazda s XML fragmentem od klienta
    /// </summary>
    public class GMetadataXmlFile
    {
        #region Konstanty
        public const string C_ROOTNODE = "Metadata";
        public const string C_SYSTEMNODE = "SystemMetadata";
        public const string C_CUSTOMNODE = "CustomMetadata";
        #endregion

        /// <summary>
        /// The fragments are inserted verbatim without escaping, so each must be well-formed XML
        /// content; e.g. "&lt;name&gt;a&lt;/name&gt;" becomes
        /// &lt;SystemMetadata&gt;&lt;name&gt;a&lt;/name&gt;&lt;/SystemMetadata&gt;.
        /// </summary>
        public static string GenerateXmlContent(string sSystemMetadata, string sCustomMetadata)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<" + C_ROOTNODE + ">" +
                "<" + C_SYSTEMNODE + ">" + sSystemMetadata + "</" + C_SYSTEMNODE + ">" +
                "<" + C_CUSTOMNODE + ">" + sCustomMetadata + "</" + C_CUSTOMNODE + ">" +
                "</" + C_ROOTNODE + ">";
        }

        /// <summary>
        /// Returns false instead of throwing when the file is missing or malformed, and then leaves
        /// both ref strings unchanged.
        /// </summary>
        public static bool GetXmlData(string sFileName, ref string sSystemMetadata, ref string sCustomMetadata)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sFileName);
                XmlNode oSystem = doc.DocumentElement.SelectSingleNode(C_SYSTEMNODE);
                XmlNode oCustom = doc.DocumentElement.SelectSingleNode(C_CUSTOMNODE);
                // A missing section yields an empty string rather than null.
                sSystemMetadata = oSystem == null ? "" : oSystem.InnerXml;
                sCustomMetadata = oCustom == null ? "" : oCustom.InnerXml;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A null node or a missing child element both give "".
        /// </summary>
        public static string ReadNodeValue(XmlNode oNode, string sName)
        {
            XmlNode oItem = oNode == null ? null : oNode.SelectSingleNode(sName);
            return oItem == null ? "" : oItem.InnerText;
        }

        /// <summary>
        /// Datum z podrizeneho elementu, DateTime.MinValue kdyz chybi
        /// </summary>
        public static DateTime ReadNodeValueDate(XmlNode oNode, string sName)
        {
            DateTime dResult;
            // Parsed with the current culture; an empty or unparsable value gives
            // DateTime.MinValue.
            return DateTime.TryParse(ReadNodeValue(oNode, sName), out dResult) ? dResult : DateTime.MinValue;
        }

        /// <summary>
        /// Every system field is overwritten, with "" or MinValue when absent, while the custom
        /// dictionary is added to rather than cleared and must not be null.
        /// </summary>
        public static void ReadMetadata(string sSystemMetadata, string sCustomMetadata, ref string name, ref string category, ref string title, ref string dmstitle, ref string sharedfor,
            ref DateTime created, ref DateTime modified, ref string cripted, ref string publishingticket, ref DateTime publishingto, ref Dictionary<string, string> custom)
        {
            XmlNode oSystem = ParseFragment(C_SYSTEMNODE, sSystemMetadata);
            name = ReadNodeValue(oSystem, "name");
            category = ReadNodeValue(oSystem, "category");
            title = ReadNodeValue(oSystem, "title");
            dmstitle = ReadNodeValue(oSystem, "dmstitle");
            sharedfor = ReadNodeValue(oSystem, "sharedfor");
            created = ReadNodeValueDate(oSystem, "created");
            modified = ReadNodeValueDate(oSystem, "modified");
            cripted = ReadNodeValue(oSystem, "cripted");
            publishingticket = ReadNodeValue(oSystem, "publishingticket");
            publishingto = ReadNodeValueDate(oSystem, "publishingto");
            // Only element children are taken; text and comments are skipped, and when an element
            // name repeats, the last value wins.
            foreach (XmlNode oItem in ParseFragment(C_CUSTOMNODE, sCustomMetadata).ChildNodes)
            {
                if (oItem is XmlElement)
                {
                    custom[oItem.Name] = oItem.InnerText;
                }
            }
        }

        /// <summary>
        /// Wrapping the fragment in one root element lets several sibling elements parse; a
        /// malformed fragment throws XmlException out to the caller of ReadMetadata.
        /// </summary>
        private static XmlNode ParseFragment(string sNodeName, string sFragment)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml("<" + sNodeName + ">" + sFragment + "</" + sNodeName + ">");
            return doc.DocumentElement;
        }
    }
    #endregion
}
