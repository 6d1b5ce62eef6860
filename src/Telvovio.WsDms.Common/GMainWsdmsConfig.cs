// Náhrada knihovny výrobce Telvovio.WsDms.Common, kterou engine používá: jen členy, které engine volá.
using System;
using System.IO;
using System.Xml;

namespace Telvovio.WsDms.Common
{
    #region GMainWsdmsConfig
    /// <summary>
    /// Konfiguracni soubor WsDMS (XML). Hlavni sekce "Main", kazdy uzivatel ve vlastni sekci "User" s atributem "Name".
    /// Soubor urcuje promenna prostredi WSDMS_CONFIG.
    /// </summary>
    public class GMainWsdmsConfig
    {
        #region Konstanty
        public const string C_CONFIGENVNAME = "WSDMS_CONFIG";
        public const string C_ROOTNODE = "WsDmsConfig";
        public const string C_MAINNODE = "Main";
        public const string C_USERNODE = "User";
        public const string C_USERNAMEATTR = "Name";
        #endregion

        /// <summary>
        /// All reads and writes go to this in-memory document; the file changes only when
        /// SaveDocument is called.
        /// </summary>
        private readonly XmlDocument moDocument = new XmlDocument();
        /// <summary>
        /// Stays empty when no file name was given, and SaveDocument then has no file to write to.
        /// </summary>
        private readonly string msFileName = string.Empty;

        /// <summary>
        /// Reads the file path from WSDMS_CONFIG; if the variable is unset, the value is null and
        /// the config starts empty.
        /// </summary>
        public GMainWsdmsConfig() : this(Environment.GetEnvironmentVariable(C_CONFIGENVNAME))
        {
        }

        public GMainWsdmsConfig(string sFileName)
        {
            // A null resolver stops Load from fetching external DTDs or entities referenced by the
            // file.
            moDocument.XmlResolver = null;
            if (sFileName != null && sFileName.Trim().Length > 0)
            {
                msFileName = Path.GetFullPath(sFileName);
                // A missing file is not an error; the document starts empty, and SaveDocument will
                // create the file.
                if (File.Exists(msFileName))
                {
                    moDocument.Load(msFileName);
                }
            }
            // Guarantees a root element, so GetSection and GetUserSections never work on a null
            // DocumentElement.
            if (moDocument.DocumentElement == null)
            {
                moDocument.AppendChild(moDocument.CreateElement(C_ROOTNODE));
            }
        }

        #region Public properties
        public string ConfigFileFullName
        {
            get { return msFileName; }
        }
        #endregion

        #region Cteni a zapis hodnot
        /// <summary>
        /// A key is the name of a child element of the section, and the first child with that name
        /// is used; a missing section or key yields sDefault, e.g. Load("u1","Running","") on
        /// &lt;User Name="u1"&gt;&lt;Running&gt;TRUE&lt;/Running&gt;&lt;/User&gt; returns "TRUE".
        /// </summary>
        public string Load(string sUser, string sKey, string sDefault)
        {
            XmlElement oSection = GetSection(sUser, false);
            XmlElement oItem = oSection == null ? null : oSection[sKey];
            return oItem == null ? sDefault : oItem.InnerText;
        }

        public int LoadInt(string sUser, string sKey, int iDefault)
        {
            int iResult;
            // The text is trimmed before parsing, so " 12 " gives 12, while a missing key or text
            // such as "abc" gives iDefault.
            return int.TryParse(Load(sUser, sKey, "").Trim(), out iResult) ? iResult : iDefault;
        }

        /// <summary>
        /// Creates the section and the key element when they are missing, then overwrites the text;
        /// changes reach disk only through SaveDocument.
        /// </summary>
        public void Save(string sUser, string sKey, string sValue)
        {
            XmlElement oSection = GetSection(sUser, true);
            XmlElement oItem = oSection[sKey];
            if (oItem == null)
            {
                oItem = (XmlElement)oSection.AppendChild(moDocument.CreateElement(sKey));
            }
            oItem.InnerText = sValue;
        }

        public void SaveDocument()
        {
            // Writes to the path fixed at construction; with an empty msFileName the save call
            // throws.
            moDocument.Save(msFileName);
        }
        #endregion

        #region Sekce
        /// <summary>
        /// Vsechny sekce uzivatelu
        /// </summary>
        public XmlNodeList GetUserSections()
        {
            // The relative XPath matches only direct User children of the root element.
            return moDocument.DocumentElement.SelectNodes(C_USERNODE);
        }

        /// <summary>
        /// Bez jmena uzivatele hlavni sekce, jinak sekce uzivatele
        /// </summary>
        public XmlElement GetSection(string sUser, bool bCreate)
        {
            XmlElement oRoot = moDocument.DocumentElement;
            XmlElement oSection = null;
            // A null or empty user name selects the Main section instead of a User section.
            if (sUser == null || sUser.Length == 0)
            {
                oSection = oRoot[C_MAINNODE];
                if (oSection == null && bCreate)
                {
                    oSection = (XmlElement)oRoot.AppendChild(moDocument.CreateElement(C_MAINNODE));
                }
            }
            else
            {
                // Linear search with an ordinal, case-sensitive comparison; if two sections share
                // a name, the first one in document order wins.
                foreach (XmlElement oUser in GetUserSections())
                {
                    if (oUser.GetAttribute(C_USERNAMEATTR) == sUser)
                    {
                        oSection = oUser;
                        break;
                    }
                }
                if (oSection == null && bCreate)
                {
                    oSection = (XmlElement)oRoot.AppendChild(moDocument.CreateElement(C_USERNODE));
                    oSection.SetAttribute(C_USERNAMEATTR, sUser);
                }
            }
            return oSection;
        }
        #endregion
    }
    #endregion
}
