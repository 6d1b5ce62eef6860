/*
 * Writes trace and log text to per-day files and prunes old ones. GWsWriter supplies the shared
 * static helpers. A file name is the folder, an eight-digit year-month-day stamp and a suffix.
 * Every write opens or creates that file, appends, closes it and swallows any error. GTrace and
 * GLog build a fresh GMainWsdmsConfig on each call, append their own subfolder to TracePath, and
 * write only when their switch setting reads exactly TRUE.
 */
using System;
using System.IO;

using Telvovio.WsDms.Common;

namespace Telvovio.WsDms.Engine
{
    public class GWsWriter
    {
        #region protectedmethods

        public GWsWriter()
        {

        }

        /// <summary>
        /// The digits run year, month, day, so comparing them as integers orders files by calendar
        /// day; DeleteOldFilesX relies on this.
        /// </summary>
        private static String FileNameDatePart(DateTime aDatetime)
        {
            String sDateTime;
            sDateTime = aDatetime.ToString("yyyyMMdd");
            return sDateTime;
        }

        /// <summary>
        /// Only files directly in the folder are checked, and a missing folder does nothing. A name
        /// counts as dated when its first eight characters parse to a positive integer; shorter or
        /// non-numeric names give -1 and are kept. The cutoff is today minus the absolute value of
        /// days, so with 30 a file stamped exactly 30 days ago survives and one from 31 days ago is
        /// deleted. Errors from File.Delete are not caught.
        /// </summary>
        protected static void DeleteOldFilesX(String strpath, int days)
        {
            if (Directory.Exists(strpath))
            {
                String[] sDnFiles = Directory.GetFiles(strpath);
                foreach (String a in sDnFiles)
                {
                    FileInfo fi = new FileInfo(a);
                    String s1 = fi.Name.Length >= 8 ? fi.Name.Substring(0, 8) : String.Empty;

                    int i1 = -1;
                    try
                    {
                        i1 = Convert.ToInt32(s1);
                    }
                    catch
                    {
                        i1 = -1;
                    }

                    String ss2 = FileNameDatePart(DateTime.Now.AddDays(Math.Abs(days) * -1));
                    int i2 = -1;
                    try
                    {
                        i2 = Convert.ToInt32(ss2);
                    }
                    catch
                    {
                        i2 = -1;
                    }

                    if (i1 > 0 && i2 > 0 && (i1 < i2))
                    {
                        File.Delete(a);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a backslash if missing, then joins folder, today's stamp and suffix, so one folder
        /// and suffix map to one file per day; a null path throws.
        /// </summary>
        protected static String CreateFileNameX(String strpath, String sofix)
        {
            if (!strpath.EndsWith("\\")) strpath = strpath + "\\";

            String sRetStr = strpath + FileNameDatePart(DateTime.Now) + sofix;

            return sRetStr;
        }
        
        /// <summary>
        /// Creates the folder, with any missing parents, then appends to today's file or creates
        /// it; the caller owns the returned writer and must dispose it.
        /// </summary>
        protected static StreamWriter OpenFileX(String strpath, String sofix)
        {
            if (!Directory.Exists(strpath))
                Directory.CreateDirectory(strpath);
            String sFile = CreateFileNameX(strpath, sofix);
            StreamWriter oFile = null;
            if (File.Exists(sFile))
            {
                oFile = File.AppendText(sFile);
            }
            else
            {
                oFile = File.CreateText(sFile);
            }
            return oFile;
        }
        /// <summary>
        /// The using block closes the file before returning, so the text is on disk afterwards; the
        /// empty catch drops any failed write, including one caused by a bad path, without notice.
        /// </summary>
        protected static void WriteX(String s, String strpath, String sofix)
        {
            try
            {
                using (StreamWriter w = OpenFileX(strpath, sofix))
                {
                    w.Write(s);
                }
            }
            catch
            {
            }
        }
        protected static void WriteLnX(String s, String strpath, String sofix)
        {
            WriteX(s + "\r\n", strpath, sofix);
        }

        #endregion // protectedmethods
    }

    class GTrace : GWsWriter
    {
        #region privateconst
        const String C_FILESOFIX = "_WSDMS_TRACE.TXT";
        #endregion
        #region publicmethods

        public static void W(String s)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\TRACEOUTDIR";
            // Ordinal, case-sensitive comparison: a value such as true leaves tracing off.
            if (mainCfg.Load(null, "TraceEnable", "") == "TRUE")
            {
                WriteLnX(s, sTracePath, C_FILESOFIX);
            }
        }
        public static String Date
        {
            get
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ");
            }
        }

        public static String Time
        {
            get
            {
                return DateTime.Now.ToString("mm:ss.fff ");
            }
        }

        public static void WL(String s)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\TRACEOUTDIR";
            if (mainCfg.Load(null, "TraceEnable", "") == "TRUE")
            {
                // WriteLnX adds its own CRLF, so WL("x") writes x, CRLF, CRLF, which leaves a
                // blank line after each entry.
                WriteLnX(s + "\r\n", sTracePath, C_FILESOFIX);
            }
        }

        public static void WLPrm(params String[] sArr)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\TRACEOUTDIR";
            if (mainCfg.Load(null, "TraceEnable", "") == "TRUE")
            {
                // The line is built from separate appends that each reopen the file: WLPrm("a",
                // "b") writes "\t - ", "[a] ", "[b] " and then CRLF.
                WriteX("\t - ", sTracePath, C_FILESOFIX);
                foreach (String s in sArr)
                {
                    WriteX("[" + s + "] ", sTracePath, C_FILESOFIX);
                }
                WriteLnX("", sTracePath, C_FILESOFIX);
            }
        }

        public static void WUsrInfo(String prefix, String soffix, System.Web.HttpContext HttpCon)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\TRACEOUTDIR";
            if (mainCfg.Load(null, "TraceEnable", "") == "TRUE")
            {
                String sWsUser = String.Empty;
                // The name is filled only for an authenticated request that has a
                // LogonUserIdentity; otherwise the User bracket stays empty. HttpCon must not be
                // null.
                if (HttpCon.Request.IsAuthenticated && HttpCon.Request.LogonUserIdentity != null)
                    sWsUser = HttpCon.Request.LogonUserIdentity.Name;

                WriteLnX( prefix + " [" + HttpCon.Request.UserHostAddress + "] [User : " + sWsUser + "]" + soffix,
                         sTracePath, C_FILESOFIX);
            }
        }

        public static void DeleteOldFiles()
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\TRACEOUTDIR";
            if (mainCfg.Load(null, "TraceDelOld", "") == "TRUE")
            {
                DeleteOldFilesX(sTracePath, 30);
            }
        }

        /// <summary>
        /// Vstupenka do stopy a logu jen svym zacatkem, cela by umoznila prevzit spojeni
        /// </summary>
        public static String MaskTicket(String ticket)
        {
            // Null stays null; otherwise at most eight characters are kept and "..." is appended,
            // so a three-character ticket appears whole as abc... and a longer one is cut to
            // eight.
            return ticket == null ? null : ticket.Substring(0, Math.Min(ticket.Length, 8)) + "...";
        }

        /// <summary>
        /// Goes through WL, so the text reaches the trace file only when tracing is enabled, and
        /// each of the two lines is followed by a blank one.
        /// </summary>
        internal static void WEx(String method, Exception e)
        {
            WL("Exception zachycena v metodě " + method + ".");
            WL(e.ToString());
        }

        #endregion
    }

    /// <summary>
    /// Same shape as GTrace, but it writes under LOGOUTDIR with its own suffix and is switched by
    /// LogEnabled, and its pruning keeps files for 400 days.
    /// </summary>
    class GLog : GWsWriter
    {
        #region privateconst
        const String C_FILESOFIX = "_WSDMS_LOG.TXT";
        #endregion
        #region publicmethods

        public static void W(String s)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\LOGOUTDIR";
            if (mainCfg.Load(null, "LogEnabled", "") == "TRUE")
            {
                WriteLnX(s, sTracePath, C_FILESOFIX);
            }
        }

        public static void WL(String s)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\LOGOUTDIR";
            if (mainCfg.Load(null, "LogEnabled", "") == "TRUE")
            {
                WriteLnX(s + "\r\n", sTracePath, C_FILESOFIX);
            }
        }

        public static void WLPrm(params String[] sArr)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\LOGOUTDIR";
            if (mainCfg.Load(null, "LogEnabled", "") == "TRUE")
            {
                WriteX("\t - ", sTracePath, C_FILESOFIX);
                foreach (String s in sArr)
                {
                    WriteX("[" + s + "] ", sTracePath, C_FILESOFIX);
                }
                WriteLnX("", sTracePath, C_FILESOFIX);
            }
        }

        /// <summary>
        /// Takes the user name from the caller rather than from the request identity, and puts a
        /// space before the suffix.
        /// </summary>
        public static void WUsrInfo(String prefix, String soffix, System.Web.HttpContext HttpCon, String SessionUserName)
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\LOGOUTDIR";
            if (mainCfg.Load(null, "LogEnabled", "") == "TRUE")
            {
                WriteLnX(prefix + " [" + HttpCon.Request.UserHostAddress + "] [" + SessionUserName + "] " + soffix,
                         sTracePath, C_FILESOFIX);
            }
        }

        public static void DeleteOldFiles()
        {
            GMainWsdmsConfig mainCfg = new GMainWsdmsConfig();
            String sTracePath = mainCfg.Load(null, "TracePath", "") + "\\LOGOUTDIR";
            if (mainCfg.Load(null, "LogDelOld", "") == "TRUE")
            {
                DeleteOldFilesX(sTracePath, 400);
            }
        }


        #endregion
    }
}
