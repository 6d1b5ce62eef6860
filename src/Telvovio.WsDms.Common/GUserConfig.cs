// Náhrada knihovny výrobce Telvovio.WsDms.Common, kterou engine používá: jen členy, které engine volá.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Telvovio.WsDms.Common
{
    #region GCertDef
    /// <summary>
    /// Certifikat uzivatele : seriove cislo a otisk
    /// </summary>
    public class GCertDef
    {
        public string CertificateID = string.Empty;
        public string CertificateTPrint = string.Empty;
    }
    #endregion

    #region GUserDef
    /// <summary>
    /// Nastaveni jednoho uzivatele
    /// </summary>
    public class GUserDef
    {
        /// <summary>
        /// Filled only by GUserConfig.GetUser, where each bool field is true only when the stored
        /// text is exactly TRUE.
        /// </summary>
        public string UserName = string.Empty;
        public string UserPassword = string.Empty;
        public bool Running;
        public bool PlainAuthorizationEnabled;
        public bool UseSMS;
        public string TelNumber = string.Empty;
        public string Operator = string.Empty;
        public string UserRootPath = string.Empty;
        public bool UploadOnly;
        public string UploadOnlyDir = string.Empty;

        // prava uzivatele
        public bool UR_DirCreate;
        public bool UR_DirDelete;
        public bool UR_DirMove;
        public bool UR_FileDelete;
        public bool UR_FileDownload;
        public bool UR_FileMove;
        public bool UR_FileUpload;

        /// <summary>
        /// datovy limit v GB, 0 = bez limitu
        /// </summary>
        public long DataLimitGB;
        /// <summary>
        /// pocet bajtu v korenove slozce uzivatele
        /// </summary>
        public long CurrentDataLen;

        public string SearchCatalog = string.Empty;
        public bool UseIndexingService;

        /// <summary>
        /// One entry per Certificate element found anywhere under the user's section.
        /// </summary>
        public List<GCertDef> Certificates = new List<GCertDef>();
    }
    #endregion

    #region GUserConfig
    /// <summary>
    /// Uloziste nastaveni uzivatelu v konfiguracnim souboru
    /// </summary>
    public class GUserConfig
    {
        #region Konstanty
        public const string C_CERTNODE = "Certificate";
        #endregion

        /// <summary>
        /// Cleared by Release; any later call on this instance throws NullReferenceException.
        /// </summary>
        private GMainWsdmsConfig moConfig;

        /// <summary>
        /// Shares the given config object, so reads also see values saved through it but not yet
        /// written to disk.
        /// </summary>
        public GUserConfig(GMainWsdmsConfig oConfig)
        {
            moConfig = oConfig;
        }

        /// <summary>
        /// Nastaveni uzivatele, null pro neznameho uzivatele
        /// </summary>
        public GUserDef GetUser(string sUserName)
        {
            // An empty user name makes GetSection return the Main section, so GetUser("") builds a
            // GUserDef from the Main settings when that section exists.
            XmlElement oSection = moConfig.GetSection(sUserName, false);
            if (oSection == null)
            {
                return null;
            }
            GUserDef ud = new GUserDef();
            ud.UserName = sUserName;
            ud.UserPassword = moConfig.Load(sUserName, "UserPassword", "");
            ud.Running = LoadBool(sUserName, "Running");
            ud.PlainAuthorizationEnabled = LoadBool(sUserName, "PlainAuthorizationEnabled");
            ud.UseSMS = LoadBool(sUserName, "UseSMS");
            ud.TelNumber = moConfig.Load(sUserName, "TelNumber", "");
            ud.Operator = moConfig.Load(sUserName, "Operator", "");
            ud.UserRootPath = moConfig.Load(sUserName, "UserRootPath", "");
            ud.UploadOnly = LoadBool(sUserName, "UploadOnly");
            ud.UploadOnlyDir = moConfig.Load(sUserName, "UploadOnlyDir", "");
            ud.UR_DirCreate = LoadBool(sUserName, "UR_DirCreate");
            ud.UR_DirDelete = LoadBool(sUserName, "UR_DirDelete");
            ud.UR_DirMove = LoadBool(sUserName, "UR_DirMove");
            ud.UR_FileDelete = LoadBool(sUserName, "UR_FileDelete");
            ud.UR_FileDownload = LoadBool(sUserName, "UR_FileDownload");
            ud.UR_FileMove = LoadBool(sUserName, "UR_FileMove");
            ud.UR_FileUpload = LoadBool(sUserName, "UR_FileUpload");
            // Read through LoadInt, so a missing or non-numeric value gives 0, which the field's
            // own comment treats as no limit.
            ud.DataLimitGB = moConfig.LoadInt(sUserName, "DataLimitGB", 0);
            // Computed by walking the whole root folder on every GetUser call, so its cost grows
            // with the number of files.
            ud.CurrentDataLen = GetFolderSize(ud.UserRootPath);
            ud.SearchCatalog = moConfig.Load(sUserName, "SearchCatalog", "");
            ud.UseIndexingService = LoadBool(sUserName, "UseIndexingService");
            // GetElementsByTagName searches all descendants, not only direct children of the
            // section.
            foreach (XmlElement oCert in oSection.GetElementsByTagName(C_CERTNODE))
            {
                GCertDef cd = new GCertDef();
                cd.CertificateID = oCert.GetAttribute("CertificateID");
                cd.CertificateTPrint = oCert.GetAttribute("CertificateTPrint");
                ud.Certificates.Add(cd);
            }
            return ud;
        }

        /// <summary>
        /// Jmeno uzivatele, ktery ma certifikat s danym otiskem, jinak null
        /// </summary>
        public string GetUserByCertTPrint(string sTPrint)
        {
            foreach (XmlElement oUser in moConfig.GetUserSections())
            {
                foreach (XmlElement oCert in oUser.GetElementsByTagName(C_CERTNODE))
                {
                    // Compared after trimming and upper-casing both sides; the first match in
                    // document order wins, and a null sTPrint throws.
                    if (oCert.GetAttribute("CertificateTPrint").Trim().ToUpper() == sTPrint.Trim().ToUpper())
                    {
                        return oUser.GetAttribute(GMainWsdmsConfig.C_USERNAMEATTR);
                    }
                }
            }
            return null;
        }

        public void Release()
        {
            moConfig = null;
        }

        private bool LoadBool(string sUserName, string sKey)
        {
            // Only the exact text TRUE counts; "true", "1" or a missing key all give false.
            return moConfig.Load(sUserName, sKey, "") == "TRUE";
        }

        private static long GetFolderSize(string sFolder)
        {
            long nSize = 0;
            // An empty or missing path gives 0; otherwise every file in all subfolders is added,
            // e.g. files of 100 and 250 bytes give 350.
            if (sFolder.Length > 0 && Directory.Exists(sFolder))
            {
                foreach (string sFile in Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories))
                {
                    nSize += new FileInfo(sFile).Length;
                }
            }
            return nSize;
        }
    }
    #endregion
}
