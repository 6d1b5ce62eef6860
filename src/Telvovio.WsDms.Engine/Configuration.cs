/*
 * Builds a per-user snapshot of the application settings. The Create overloads get a
 * GMainWsdmsConfig and copy each key into public fields, turning flags into booleans by exact
 * string match. They then attach the named user's record from the users config store. The snapshot
 * is filled once, so later writes such as SetTraceOutputEnable go to the default config file and
 * leave existing instances unchanged. Static helpers read single values or look up a user by
 * certificate thumbprint, and GHelloData pairs a user name with a fresh random GUID string and its
 * creation time.
 */
using System;
using Telvovio.WsDms.Common;


namespace Telvovio.WsDms.Engine
{
    #region GCurrentConfig
    public class GCurrentConfig
    {
        #region Enums
        public enum SearchType
        {
            /// <summary>
            /// Nenastaveno
            /// </summary>
            NotSet = 0,
            /// <summary>
            /// Služba indexace
            /// </summary>
            MSIndexingServices = 1,
            /// <summary>
            /// Služba windows search
            /// </summary>
            WindowsSearch = 2
        }
        #endregion


        #region Konstanty
        public const string C_VERSION = "5";
        #endregion

        #region Hlavni nastaveni aplikace
        public bool IsMainLoaded;

        public string MainRootPath = string.Empty;

        public string MainMetadataRoot = string.Empty;

        public bool MainRunning;

        public string MainTracePath = string.Empty;

        public string MainPublicateService = string.Empty;

        public string MainCatalog = string.Empty;

        public string MainRevokFlag = string.Empty;

        public string MainRevokMode = string.Empty;

        public bool MainActiveOperation;

        public string MainWsUrl = string.Empty;

        public bool MainUseIndexingS;

        public int ChunkDownloadSize = 2;

        public bool MainLog;

        public bool MainDelOld;

        public bool MainTraceOut;

        public bool MainTraceDelOld;

        public string MainSMTPServer = string.Empty;
        public string MainSMTPPort = string.Empty;
        public string MainSMTPUser = string.Empty;
        public string MainSMTPPass = string.Empty;
        public string MainSMTPSenderAdr = string.Empty;

        public bool MainMessagingEnabled;
        public string MainMessagesComsumers = string.Empty;

        public string MainAdminName = string.Empty;
        public string MainAdminPass = string.Empty;

        public bool MainUseSqlDb;

        public string MainConnectString = string.Empty;

        public string ConfigFileName = string.Empty;

        public GUserDef CurrentUser;

        #endregion


        /// <summary>
        /// Every key is read with a null first argument and an empty-string default. Boolean
        /// settings become true only on an exact, case-sensitive match, so "true" or "1" give
        /// false. ChunkDownloadSize falls back to 2 through the default passed to LoadInt. The user
        /// lookup runs last because it needs the ConfigFileName set here.
        /// </summary>
        public static GCurrentConfig Create(string username, GMainWsdmsConfig cfg)
        {
            GCurrentConfig cc = new GCurrentConfig();
            // ConfigFileName stays empty when the source reports no file name or only whitespace.
            // DefineUser passes this value on to the users config store.
            if (cfg.ConfigFileFullName != null && cfg.ConfigFileFullName.Trim().Length > 0)
            {
                cc.ConfigFileName = cfg.ConfigFileFullName;
            }
            cc.MainRootPath = cfg.Load(null, "RootPath", "");
            cc.MainMetadataRoot = cfg.Load(null, "MetadataPath", "");
            cc.MainTracePath = cfg.Load(null, "TracePath", "");
            cc.MainPublicateService = cfg.Load(null, "PublishPath", "");
            cc.MainRunning = cfg.Load(null, "Running", "") == "TRUE";
            cc.MainCatalog = cfg.Load(null, "SearchCatalog", "");
            cc.MainRevokFlag = cfg.Load(null, "RevocationFlag", "");
            cc.MainRevokMode = cfg.Load(null, "RevocationMode", "");
            cc.MainActiveOperation = cfg.Load(null, "ActiveOperationEnabled", "") == "TRUE";
            cc.MainWsUrl = cfg.Load(null, "ServiceUrl", "");
            // Only the exact value MS_INDEXINGSERVICE sets this flag. MS_WINDOWSSEARCH or a
            // missing value leaves it false, whereas GetSearchType tells all three cases apart.
            cc.MainUseIndexingS = cfg.Load(null, "SearchType", "") == "MS_INDEXINGSERVICE";
            cc.ChunkDownloadSize = cfg.LoadInt(null, "ChunkDownloadSize", 2);
            cc.MainLog = cfg.Load(null, "LogEnabled", "") == "TRUE";
            cc.MainDelOld = cfg.Load(null, "LogDelOld", "") == "TRUE";
            cc.MainTraceOut = cfg.Load(null, "TraceEnable", "") == "TRUE";
            cc.MainTraceDelOld = cfg.Load(null, "TraceDelOld", "") == "TRUE";

            cc.MainSMTPServer = cfg.Load(null, "SMTPServer", "");
            cc.MainSMTPPort = cfg.Load(null, "SMTPPort", "");
            cc.MainSMTPUser = cfg.Load(null, "SMTPUser", "");
            cc.MainSMTPPass = cfg.Load(null, "SMTPPass", "");
            cc.MainSMTPSenderAdr = cfg.Load(null, "SMTPSenderAdr", "");

            cc.MainAdminName = cfg.Load(null, "AdminName", "");
            cc.MainAdminPass = cfg.Load(null, "AdminPass", "");

            // SQL storage is chosen only by the exact value UserConfigStorageDatabase, and any
            // other value leaves MainUseSqlDb false. The connection setup string on the next line
            // is loaded either way.
            cc.MainUseSqlDb = cfg.Load(null, "UserConfigStorage", "") == "UserConfigStorageDatabase";
            cc.MainConnectString = cfg.Load(null, "UsersConfigStorageSetup", "");

            cc.MainMessagingEnabled = cfg.Load(null, "MessagingEnabled", "") == "TRUE";
            cc.MainMessagesComsumers = cfg.Load(null, "MessageConsumers", "");

            DefineUser(cc, username);

            return cc;
        }
     

        /// <summary>
        /// This overload reads the given config file and the next one reads the default file. Both
        /// then delegate to the main Create.
        /// </summary>
        public static GCurrentConfig Create(string sUserName, string configfilename)
        {
            GMainWsdmsConfig cfg = new GMainWsdmsConfig(configfilename);
            return Create(sUserName, cfg);
        }

        public static GCurrentConfig Create(string sUserName = null)
        {
            GMainWsdmsConfig cfg = new GMainWsdmsConfig();
            return Create(sUserName, cfg);
        }

        /// <summary>
        /// A null, empty or whitespace user name skips the lookup, so CurrentUser keeps its default
        /// null. Otherwise the store is opened for cc.ConfigFileName and the user record is fetched
        /// and kept on cc. The store is released straight after that single lookup.
        /// </summary>
        public static void DefineUser(GCurrentConfig cc, string sUserName)
        {
            if (sUserName != null && sUserName.Trim().Length > 0)
            {
                GUserConfig uc = GWsdmsCommon.UsersConfigStore(cc.ConfigFileName);

                cc.CurrentUser = uc.GetUser(sUserName);
                uc.Release();
            }
            else
            {
                cc = null;
            }
        }

        /// <summary>
        /// Returns null when no certificate is given. Otherwise the store from the parameterless
        /// overload is searched by the certificate thumbprint, and its result is passed back
        /// unchanged.
        /// </summary>
        public static string GetUserByCert(Telvovio.Security.Service.GCertificate cert)
        {
            string sUserName = null;
            if (cert != null)
            {
                GUserConfig uc = GWsdmsCommon.UsersConfigStore();
                sUserName = uc.GetUserByCertTPrint(cert.Thumbprint);
                uc.Release();
            }
            return sUserName;
        }

        /// <summary>
        /// Writes TRUE or FALSE, the exact strings Create compares against, into the default config
        /// file and saves it at once. Fields of GCurrentConfig objects created earlier are not
        /// updated.
        /// </summary>
        public static void SetTraceOutputEnable(bool bStatus)
        {
            GMainWsdmsConfig wsdmsCfg = new GMainWsdmsConfig();
            wsdmsCfg.Save(string.Empty, "TraceEnable", bStatus ? "TRUE" : "FALSE");
            wsdmsCfg.SaveDocument();
        }

        /// <summary>
        /// Maps the stored value by exact match: MS_INDEXINGSERVICE and MS_WINDOWSSEARCH get their
        /// own members, and anything else, including an empty value, gives NotSet.
        /// </summary>
        public static SearchType GetSearchType(string sUser)
        {
            string cs = new GMainWsdmsConfig().Load(null, "SearchType", sUser);
            if (cs == "MS_INDEXINGSERVICE") return SearchType.MSIndexingServices;
            if (cs == "MS_WINDOWSSEARCH") return SearchType.WindowsSearch;
            return SearchType.NotSet;
        }
    }
    #endregion

    #region Login data
    /// <summary>
    /// Helo data pro zjednoduseni prihlaseni ActiveX komponenty
    /// </summary>
    public class GHelloData
    {
        /// <summary>
        /// Each instance gets a fresh random GUID string as HelloString and the local time of
        /// construction as CreatedAt.
        /// </summary>
        public GHelloData(string username)
        {
            msUsername = username;
            msHelloString = System.Guid.NewGuid().ToString();
            mdCreatedAt = DateTime.Now;
        }

        /// <summary>
        /// These initial values are overwritten by the constructor, the class's only one.
        /// </summary>
        private string msUsername = "";
        private string msHelloString = "";
        private DateTime mdCreatedAt = DateTime.MinValue;

        #region Public properties

        public string UserName { get { return msUsername; } }
        public string HelloString { get { return msHelloString; } }
        public DateTime CreatedAt { get { return mdCreatedAt; } }

        #endregion
    }
    #endregion
}
