/*
 * Holds the state of one session in a single mutable object. It records who connected, the source
 * and second path and name of the current operation, option flags, metadata strings, timestamps,
 * folder roots and the command being run. The constructor stamps both timestamps and binds the
 * configuration, which can only be read afterwards. Every other value is read and written through
 * plain properties with no checks, so callers must fill in what an operation needs before relying
 * on it. Strings start as String.Empty, flags as false and numbers as zero.
 */
using System;
namespace Telvovio.WsDms.Engine
{
    
    /// <summary>
    /// No member depends on another, so the order in which properties are assigned does not matter;
    /// only the configuration is fixed when the object is built.
    /// </summary>
    public class GWsSessionData
    {
        // public instancevars
        #region instancevars

        private String m_sConnectParams = String.Empty;      // rozsirujici tagy konecneho pouzitelneho connectu
        private String m_sSessionName = String.Empty;
        private String m_sUserName = String.Empty;      // uzivatelske jmeno
        private String m_sUserAddress = String.Empty;      // adresa uzivaltele
        private String m_sPathName = String.Empty;
        private String m_sFileName = String.Empty;

        /// <summary>
        /// Second path and name kept beside PathName and FileName; nothing here derives one pair
        /// from the other, so each must be set on its own.
        /// </summary>
        private String m_sNewPathName = String.Empty;
        private String m_sNewFileName = String.Empty;

        private long   m_nFileSize = 0;                     // pomocny cislo

        private String m_sTeporaryFile = String.Empty;
        private String m_sTeporaryFolder = String.Empty;

        private String m_sFilesFilter = String.Empty;       // fitr souboru pro vraceni seznamu souboru ada AngoraPlusWeb

        private bool m_bCanOverWrite = false;
        private bool m_bDeleteSourceFile = false;

        private bool m_bRecursiveDelete = false;
        private bool m_bActiveOperationEnabled = false;     // pomocni promenna, ktera nese informaci o tom, ze je v dany moment nastaven pravidel
                                                            // nad WsDmsSession v rámci operace

        private String m_sSystemMetadata = String.Empty;
        private String m_sCustomMetadata = String.Empty;

        private DateTime m_dCreatedAt;          // datum vytvoreni struktury
        private DateTime m_dLastAccessAt;       // datum posledniho pristupu ke strukture

        private bool m_bUploadOnly = false;
        #endregion

        /// <summary>
        /// Starts at zero and changes only through DownloadSegment; this class never advances it
        /// itself.
        /// </summary>
        private long m_nDownloadSegment = 0;

        // konfiguracni tagy dizku nastavenych v AngoraPlusWeb.dll
        private String m_sWsdmsRootPath = String.Empty;
        private String m_sUserRootPath = String.Empty;
        private String m_sMetadataPath = String.Empty;
        private String m_sTracePath = String.Empty;
        private String m_sUploadOnlyDir = String.Empty;

        /// <summary>
        /// Members carry explicit numbers 1 to 24 with no gaps, so casting an int in that range
        /// gives the member with that number; any other value still casts but matches no name.
        /// </summary>
        public enum CommandType : int
        {
            Upload = 1,
            Download = 2,
            FileDelete = 3,
            FileCopy = 4,
            DirList = 5,
            DirTree = 6,
            FilesList = 7,
            DirDelete = 8,
            DirMake = 9,
            DirMove = 10,
            FileRename = 11,
            FsSearch = 12,
            UploadData = 13,
            GetData = 14,
            GetAllFiles = 15,
            GetAllFilesInfo = 16,
            Fileinfo = 17,
            FileExists = 18,
            DownloadTrace = 19,
            FileContent = 20,
            // metadata
            SetMetadata = 21,
            GetMetadata = 22,
            FileSearchByMeta = 23,
            FilePublicate = 24
        }
        
        /// <summary>
        /// The constructor does not set this, so it holds the enum default 0, which matches no
        /// named CommandType member, until CurrentCommandType is assigned.
        /// </summary>
        private CommandType m_oCurrentCommandType;
        private GCurrentConfig moCurrentCfg;

        // public methods
        #region publicmethods

        public GWsSessionData(GCurrentConfig aCurrentCfg)
        {
            // DateTime.Now is read twice, so the two local timestamps can differ by a few ticks
            // and need not compare equal.
            m_dCreatedAt = DateTime.Now;
            m_dLastAccessAt = DateTime.Now;
            // The reference is stored without a null check, and CurrentConfig has no setter, so
            // the configuration stays fixed for the object's lifetime.
            moCurrentCfg = aCurrentCfg;
        }

        /// <summary>
        /// Like every string property here, the setter accepts null and replaces the String.Empty
        /// default without any check.
        /// </summary>
        public String ConnectParams
        {
            get { return m_sConnectParams; }
            set { m_sConnectParams = value; }
        }

        public String SessionName
        {
            get { return m_sSessionName; }
            set { m_sSessionName = value;}
        }

        public String UserName
        {
            get { return m_sUserName; }
            set { m_sUserName = value; }
        }

        public String UserAddress
        {
            get { return m_sUserAddress; }
            set { m_sUserAddress = value; }
        }

        public String PathName
        { 
            get{return m_sPathName;}
            set{m_sPathName = value;}
        }

        public String FileName
        {
            get { return m_sFileName; }
            set { m_sFileName = value; }
        }

        public String NewPathName
        {
            get { return m_sNewPathName; }
            set { m_sNewPathName = value; }
        }

        public String NewFileName
        {
            get
            { 
                return m_sNewFileName;
            }

            set { m_sNewFileName = value; }
        }

        public long FileSize
        {
            get
            {
                return m_nFileSize;
            }
            set { m_nFileSize = value; }
        }

        public bool CanOverWrite
        {
            get
            {
                return m_bCanOverWrite;
            }
            set { m_bCanOverWrite = value; }
        }

        public bool DeleteSourceFile
        {
            get
            {
                return m_bDeleteSourceFile;
            }
            set { m_bDeleteSourceFile = value; }
        }

        public bool RecursiveDelete
        {
            get
            {
                return m_bRecursiveDelete;
            }
            set { m_bRecursiveDelete = value; }
        }

        public String TeporaryFile
        {
            get
            {
                return m_sTeporaryFile;
            }
            set { m_sTeporaryFile = value; }
        }

        public String TeporaryFolder
        {
            get
            {
                return m_sTeporaryFolder;
            }
            set { m_sTeporaryFolder = value; }
        }

        public DateTime CreatedAt
        {
            set { m_dCreatedAt = value; }
            get { return m_dCreatedAt; }
        }

        /// <summary>
        /// Only this setter changes the value after construction; reading other properties does not
        /// touch it, so code that tracks access must assign it each time.
        /// </summary>
        public DateTime LastAccessAt
        {
            set { m_dLastAccessAt = value; }
            get { return m_dLastAccessAt; }
        }

        public CommandType CurrentCommandType
        {
            get
            {
                return m_oCurrentCommandType;
            }
            set
            {
                m_oCurrentCommandType = value;
            }
        }

        /// <summary>
        /// These folder values start empty and are set only from outside; no property here combines
        /// them or adds separators.
        /// </summary>
        public String WsdmsRootPath
        {
            get { return m_sWsdmsRootPath; }
            set { m_sWsdmsRootPath = value; }
        }

        public String UserRootPath
        {
            get { return m_sUserRootPath; }
            set { m_sUserRootPath = value; }
        }

        public String MetadataPath
        {
            get { return m_sMetadataPath; }
            set { m_sMetadataPath = value; }
        }

        public String TracePath
        {
            get { return m_sTracePath; }
            set { m_sTracePath = value; }
        }

        public long DownloadSegment
        {
            get { return m_nDownloadSegment; }
            set { m_nDownloadSegment = value; }
        }

        public String FilesFilter
        {
            get { return m_sFilesFilter; }
            set { m_sFilesFilter = value; }
        }

        /// <summary>
        /// Kept separate from CurrentCommandType; setting one never changes the other.
        /// </summary>
        public bool ActiveOperationEnabled
        {
            get { return m_bActiveOperationEnabled; }
            set { m_bActiveOperationEnabled = value; }
        }

        public String SystemMetadata
        {
            get { return m_sSystemMetadata; }
            set { m_sSystemMetadata = value; }
        }

        public String CustomMetadata
        {
            get { return m_sCustomMetadata; }
            set { m_sCustomMetadata = value; }
        }

        public GCurrentConfig CurrentConfig
        {
            get { return moCurrentCfg; }
        }
        /// <summary>
        /// UploadOnly and UploadOnlyDir are independent; setting the flag neither requires nor
        /// fills in the folder.
        /// </summary>
        public bool UploadOnly
        {
            get { return m_bUploadOnly; }
            set { m_bUploadOnly = value; }
        }

        public String UploadOnlyDir
        {
            get { return m_sUploadOnlyDir; }
            set { m_sUploadOnlyDir = value; }
        }

        #endregion  // public methods
    }
}
