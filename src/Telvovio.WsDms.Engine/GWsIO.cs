/*
 * Performs the file-system work of the wsdms service. Each public method builds its paths from a
 * GWsSessionData (UserRootPath, PathName, FileName, NewPathName, NewFileName) and mostly reports
 * the ordinary not-found or already-exists cases as a false bool with out values. Uploads take one
 * of three routes. The first fills a temp file chunk by chunk: CreateTempFolder, then
 * CreateTempFile, then AddSegmentToFile, then TempFileToDestiny. The second appends straight into
 * the target: AppendDataToFileInit, then AppendDataToFileNext. The third is DataToDestFile, which
 * writes in one step. Downloads use GetDataInit/GetDataNext, GetFileSegment or GetFileAll. Each
 * data file may have a companion "<name>.metadata.xml" in a parallel tree under MetadataPath,
 * which delete, rename, copy and directory moves carry along. All joining goes through AddBSlash
 * with backslash separators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Telvovio.General;
using Telvovio.WsDms.Common;


namespace Telvovio.WsDms.Engine
{
    /// <summary>
    /// trido ktera obsluhuje IO operace wsdms
    /// </summary>
    public class GWsIO
    {
        /// <summary>
        /// vraci cestu s pripojenym zakoncovacim lomitkem. Zaroven funguje jako normalizace cesty. To je taky vsechno lomitka vymeni na backslashe
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AddBSlash(string s)
        {

            // Null or whitespace-only input gives the empty string, so an empty PathName adds no
            // separator: AddBSlash(root) + AddBSlash("") + name joins as root\name.
            if (s == null || s.Trim().Length == 0)
            {
                return "";
            }
            else
            {

                // Only leading backslashes are stripped, so a relative part such as "\docs" can
                // follow an already terminated root without doubling the separator; forward
                // slashes and surrounding spaces are left exactly as given.
                string t = s.TrimStart('\\');

                // Exactly one trailing backslash is ensured: "data\x" becomes "data\x\", while
                // "data\x\" comes back unchanged.
                if (t.EndsWith("\\"))
                {
                    return t;
                }
                else
                {
                    return t + "\\";
                }
            }

        }

        /// <summary>
        /// creates a temporary folder for uploading data to
        /// </summary>
        /// <returns></returns>
        public static string CreateTempFolder()
        {
            // The system temp path normally ends with a separator; this check covers the case
            // where it does not, so the folder name below is never glued onto the last segment.
            string temppath = System.IO.Path.GetTempPath();

            if (!temppath.EndsWith("\\"))
            {
                temppath = temppath + "\\";
            }

            // The folder name is fixed, so every session shares this one folder; different uploads
            // are told apart only by the file names built in CreateTempFile.
            temppath = temppath + "Telvovio_WsDms_Temp";

            // The folder is created only when missing, so repeated calls just return the same path
            // and never fail because it already exists.
            if (!System.IO.Directory.Exists(temppath))
            {

                System.IO.Directory.CreateDirectory(temppath);
            }

            return temppath;

        }

        /// <summary>
        /// vraci cesty souboru temporary s koncovkou ".tme"
        /// </summary>
        /// <returns></returns>
        public static string CreateTempFile(string sTempFolder, string ticket)
        {

            // ticket might contain '/' - that causes wrong filenames sometimes
            string ticket_filename = ticket.Replace('/', '#');

            // The name pieces handed to GTempFiles.CreateTempFile are the prefix "wsdms_", the
            // ticket value with '/' replaced by '#', a trailing underscore and the extension
            // "tme"; the final path and any file creation are decided by that call.
            return GTempFiles.CreateTempFile(sTempFolder, "wsdms_" + ticket_filename + "_", "tme");

        }

        /// <summary>
        /// add a new chunk to the temporary file
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool AddSegmentToFile(GWsSessionData SessionData, byte[] data)
        {

            // Chunks are accepted only while the session is in the Upload command; any other state
            // returns false without touching the disk.
            if (SessionData.CurrentCommandType == GWsSessionData.CommandType.Upload)
            {

                // The temp file must already exist at SessionData.TeporaryFile; a missing file or
                // a null chunk returns false rather than creating anything.
                if (System.IO.File.Exists(SessionData.TeporaryFile) && data != null)
                {
                    // Each call opens the file in Append mode and closes it again, so chunks land
                    // in the order the calls arrive and nothing stays open between requests; a
                    // zero-length array appends nothing and still returns true.
                    using (System.IO.FileStream sw = new System.IO.FileStream(SessionData.TeporaryFile, System.IO.FileMode.Append, System.IO.FileAccess.Write))
                    {
                        sw.Write(data, 0, data.Length);
                    }

                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

        }

        /// <param name="SessionData"></param>
        /// <param name="data"></param>
        /// <param name="FileToAppend"></param>
        /// <param name="Size">velikost cilioveho souboru. pozor je nutne sledovat kanonicke nazvy nazvu souboru vcetne velikosti pisma</param>
        /// <returns></returns>
        public static bool AppendDataToFileNext(GWsSessionData SessionData, byte[] data,out string FileToAppend,out long Size)
        {
            // On every false return Size is -1; FileToAppend is empty for a wrong command or null
            // data, but already holds the composed path when the target is missing.
            Size = -1;
            FileToAppend = "";
            // Direct appends belong to the UploadData command, not Upload, so the temp-file route
            // and the direct route cannot be mixed within one command.
            if (SessionData.CurrentCommandType == GWsSessionData.CommandType.UploadData)
            {
                if (data != null)
                {
                    // The target is the real destination file, not a temp file, so appended data
                    // is visible there at once; AppendDataToFileInit must run first because this
                    // method never creates the file.
                    FileToAppend = GWsIO.AddBSlash(SessionData.UserRootPath) + GWsIO.AddBSlash(SessionData.PathName) + SessionData.FileName;

                    if (File.Exists(FileToAppend))
                    {

                        // Append mode always writes after the current end and no offset is passed
                        // or compared, so the client must send chunks strictly in order and must
                        // not resend one.
                        using (System.IO.FileStream sw = new System.IO.FileStream(FileToAppend, System.IO.FileMode.Append, System.IO.FileAccess.Write))
                        {
                            sw.Write(data, 0, data.Length);
                        }

                        // Size reports the length after this append, letting the caller confirm
                        // progress: a 1,000-byte file plus a 500-byte chunk returns 1,500.
                        if (File.Exists(FileToAppend))
                        {
                            FileInfo f = new FileInfo(FileToAppend);
                            Size = f.Length;
                            return true;
                        }
                        else
                        {
                            return false;
                        }


                    }
                    else
                    {
                        return false;
                    }

                }

                return false;
           
            }
            else
            {
                return false;
            }

        }

        public static bool AppendDataToFileInit(GWsSessionData SessionData,out long Size)
        {
            // Size stays -1 only when the command type does not match; the matching branch always
            // sets it to the current length or 0.
            Size = -1;
            if (SessionData.CurrentCommandType == GWsSessionData.CommandType.UploadData)
            {
                // The path is composed exactly as in AppendDataToFileNext, so both calls address
                // the same file as long as the session fields stay unchanged between them.
                string filepath2append = GWsIO.AddBSlash(SessionData.UserRootPath) + GWsIO.AddBSlash(SessionData.PathName) + SessionData.FileName;

                // An existing file is kept as it is and its length returned, so the caller learns
                // how many bytes are already there; nothing is truncated here.
                if (File.Exists(filepath2append))
                {
                    FileInfo f = new FileInfo(filepath2append);
                    Size = f.Length;
                }
                else
                {
                    // A missing target is created empty, the using block only closing the new
                    // handle, and Size is 0; a missing directory makes File.Create throw
                    // DirectoryNotFoundException instead of returning false.
                    using (FileStream fs = File.Create(filepath2append))
                    { }

                    Size = 0;

                }
            
                return true;
            }
            else
            {
                return false;
            }
        
        }

        public static bool GetDataInit(GWsSessionData SessionData, out long Size)
        {

            // Size is -1 for a wrong command type but 0 for a missing file, so the caller can tell
            // the two false results apart.
            Size = -1;
            if (SessionData.CurrentCommandType == GWsSessionData.CommandType.GetData)
            {
                // GetDataInit and GetDataNext compose the path identically; this call only reports
                // the length, which the caller uses to decide which positions to request.
                string filepath2get = GWsIO.AddBSlash(SessionData.UserRootPath) + GWsIO.AddBSlash(SessionData.PathName) + SessionData.FileName;

                if (File.Exists(filepath2get))
                {
                    FileInfo f = new FileInfo(filepath2get);
                    Size = f.Length;
                    return true;
                }
                else
                {
                    Size = 0;
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Reads one buffer at a caller-chosen byte offset; consecutive calls must advance position
        /// by the length of each returned array, as nothing here remembers where the previous call
        /// stopped.
        /// </summary>
        public static bool GetDataNext(GWsSessionData SessionData, long position,int buffersize, out byte[]data)
        {

            BinaryReader reader = null;
            FileStream f = null;

            data = null;

            // Reading happens only under the GetData command; otherwise data stays null and false
            // is returned.
            if (SessionData.CurrentCommandType == GWsSessionData.CommandType.GetData)
            {

                // The file is reopened on every call with FileShare.Read, which lets other readers
                // in but not writers; a file that has vanished since GetDataInit makes FileStream
                // throw FileNotFoundException rather than return false.
                using (f = new FileStream(GWsIO.AddBSlash(SessionData.UserRootPath) + GWsIO.AddBSlash(SessionData.PathName) + SessionData.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    // A position at or past the end leaves data null, which is how the caller sees
                    // the end: for a 10-byte file, position 10 returns false.
                    if (f.Length > position)
                    {
                        f.Seek(position, System.IO.SeekOrigin.Begin);
                        reader = new BinaryReader(f);
                        // ReadBytes may return fewer than buffersize bytes near the end: a 10-byte
                        // file read at position 8 with buffersize 4 yields 2 bytes and true.
                        data = reader.ReadBytes(buffersize);              
                    }

                }

            }

            // Success only means an array was produced; its length, not buffersize, tells the
            // caller how far to advance.
            return (data != null);

        }

        /// <summary>
        /// prochazi finalni soubor odchytavajici situaci, kdy je na vstupu zadany adresar a nenastavene canoverwrite
        /// pri upravach je treba kontrolovat, ze nemuze pri takove situaci dojit k chybe
        /// </summary>
        /// <param name="SessionData"></param>
        /// <param name="CreatedTime"></param>
        /// <param name="ModifiedTime"></param>
        /// <param name="makecrc"></param>
        /// <param name="filesize"></param>
        /// <param name="filecrc"></param>
        /// <param name="destinyFileName"></param>
        /// <returns></returns>
        public static bool TempFileToDestiny(GWsSessionData SessionData,DateTime CreatedTime,DateTime ModifiedTime,bool makecrc,out long filesize,out string filecrc, out string destinyFileName)
        {
            
            // The outputs are reset first, so every false path returns size 0, an empty hash and
            // an empty destination name.
            filesize = 0;
            filecrc = "";
            long filesize_before = 0;
            destinyFileName = "";
     
            // Finalising is allowed only in Upload, the command whose chunks AddSegmentToFile
            // wrote into TeporaryFile.
            if (SessionData.CurrentCommandType == GWsSessionData.CommandType.Upload)
            {
                if (File.Exists(SessionData.TeporaryFile))
                {

                    string destiny_name = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;

                    if (File.Exists(destiny_name))
                    {
                        // Without CanOverWrite an existing target is left alone and false is
                        // returned; the temp file is not deleted on this path, so it stays in the
                        // temp folder.
                        if (SessionData.CanOverWrite)
                        {
                            // The old length is captured before deletion because on overwrite
                            // filesize is a difference: replacing a 300-byte file with 500 bytes
                            // yields 200, and with 100 bytes yields -200.
                            FileInfo finfo = new FileInfo(destiny_name);
                            filesize_before = finfo.Length;

                            // File.Copy without the overwrite flag throws if the target exists, so
                            // the old file is removed first; until the copy finishes no file
                            // exists at the target name.
                            File.Delete(destiny_name);
                            
                            // Copy followed by delete takes the upload out of the temp folder;
                            // from here on the temp path is gone whether or not the later checks
                            // succeed.
                            File.Copy(SessionData.TeporaryFile, destiny_name);
                            File.Delete(SessionData.TeporaryFile);


                            if (File.Exists(destiny_name))
                            {
                                // Timestamps are set after the copy, because the copy gives the
                                // target its own times; the caller-supplied creation and write
                                // times replace them.
                                File.SetCreationTime(destiny_name, CreatedTime);
                                File.SetLastWriteTime(destiny_name, ModifiedTime);
                                destinyFileName = destiny_name;

                                // Hashing reads the whole file once more, so makecrc costs an
                                // extra full pass; the string comes from GWsdmsCommon.FileSHA1.
                                if (makecrc)
                                {
                                    filecrc = GWsdmsCommon.FileSHA1(destiny_name);
                                }

                                FileInfo finfo1 = new FileInfo(destiny_name);
                                filesize = finfo1.Length - filesize_before;

                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A new target reports its full length as filesize, unlike the overwrite
                        // branch, which reports only the change.
                        File.Copy(SessionData.TeporaryFile, destiny_name);
                        File.Delete(SessionData.TeporaryFile);

                        if (File.Exists(destiny_name))
                        {
                            File.SetCreationTime(destiny_name, CreatedTime);
                            File.SetLastWriteTime(destiny_name, ModifiedTime);

                            if (makecrc)
                            {
                                filecrc = GWsdmsCommon.FileSHA1(destiny_name);
                            }

                            destinyFileName = destiny_name;

                            FileInfo finfo = new FileInfo(destiny_name);
                            filesize = finfo.Length;


                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
          

                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Writes the whole upload in one step under its final name, then applies the given
        /// timestamps and an optional SHA-1 string; unlike the chunked routes, it proceeds whatever
        /// CurrentCommandType holds.
        /// </summary>
        public static bool DataToDestFile(GWsSessionData SessionData, DateTime CreatedTime, DateTime ModifiedTime, bool makecrc, byte[] data, out string filecrc, out string destinyFileName)
        {

            filecrc = "";
            destinyFileName = "";

            string destiny_name = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;

            if (File.Exists(destiny_name))
            {
                if (SessionData.CanOverWrite)
                {

                    // DataToFile opens with FileMode.CreateNew, which throws if the file exists,
                    // so the old file must be deleted before the write.
                    File.Delete(destiny_name);

                    if(DataToFile(destiny_name, data))
                    {


                        // Timestamps are applied only after the write has closed the stream;
                        // setting them earlier would be overwritten by the write itself.
                        File.SetCreationTime(destiny_name, CreatedTime);
                        File.SetLastWriteTime(destiny_name, ModifiedTime);
                        if (makecrc)
                        {
                            filecrc = GWsdmsCommon.FileSHA1(destiny_name);
                        }

                        destinyFileName = destiny_name;

                        return true;
                   
                    }
                    else
                    {
                        return false;
                    }
                
                   

                }
                else
                {
                    return false;
                }
            }
            else
            {

                // For a new target the same write, timestamp and hash steps run as in the
                // overwrite branch, just without the delete.
                if (DataToFile(destiny_name, data))
                {
                    File.SetCreationTime(destiny_name, CreatedTime);
                    File.SetLastWriteTime(destiny_name, ModifiedTime);

                    if (makecrc)
                    {
                        filecrc = GWsdmsCommon.FileSHA1(destiny_name);
                    }

                    destinyFileName = destiny_name;

                    return true;
                }
                else
                {
                    return false;
                }

            }

        }

        /// <summary>
        /// Writes the array to a file that must not yet exist, since CreateNew raises IOException
        /// otherwise; the result is just an existence check made after the stream has been closed.
        /// </summary>
        private static bool DataToFile(string filename, byte[] data)
        {

            using (System.IO.FileStream sw = new System.IO.FileStream(filename, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write))
            {
                sw.Write(data, 0, data.Length);
            }

            return File.Exists(filename);
        }



        /// <summary>
        /// get a file segment for download
        /// </summary>
        /// <param name="SessionData"></param>
        /// <param name="data"></param>
        /// <param name="LastData">prizak ze je posledni</param>
        /// <param name="SourceFileName"></param>
        /// <returns></returns>
        public static bool GetFileSegment(ref GWsSessionData SessionData, out byte[] data, out bool LastData, out string SourceFileName)
        {

            // ChunkDownloadSize is read as megabytes, and only 1 to 20 is accepted: 5 gives 5 *
            // 1024 * 1024 = 5,242,880 bytes, while 0, negatives or 21 and up all fall back to
            // 2,097,152 bytes, which is 2 MiB.
            int cs = SessionData.CurrentConfig.ChunkDownloadSize;


            if (cs > 0 && cs < 21)
            {
                cs = cs * 1024 * 1024;
            }
            else
            { // 2MB
                cs = 2097152;
            }

            bool ok = true;
            FileStream fs;

            // LastData starts true, so a wrong command or a missing file returns false with
            // LastData true, while a segment past the end returns false with LastData false.
            LastData = true;
            data = null;
            SourceFileName = "";

            // compose file name
            string FileToRead = "";

            // An empty PathName joins root and file name directly, giving root\name; otherwise the
            // result is root\path\name.
            if (SessionData.PathName.Trim().Length == 0)
            {
                FileToRead = AddBSlash(SessionData.UserRootPath) + SessionData.FileName;
            }
            else
            {
                FileToRead = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;
            }


            // SourceFileName is set before any check, so it names the intended file even when the
            // call fails.
            SourceFileName = FileToRead;

            if (ok)
            {
                ok = SessionData.CurrentCommandType == GWsSessionData.CommandType.Download;
            }

            if (ok)
            {
                ok = File.Exists(FileToRead);
            }

            if (ok)
            {
                using (fs = new FileStream(FileToRead, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    // Segments are numbered from zero; segment n covers bytes n*cs up to, but not
                    // including, (n+1)*cs.
                    long position = SessionData.DownloadSegment * cs;
                    long positionend = (SessionData.DownloadSegment + 1) * cs;

                    ok = fs.Length > position;

                    // With cs = 5,242,880 and a 12,000,000-byte file, segments 0 and 1 are full.
                    // Segment 2 starts at 10,485,760 and its end, 15,728,640, lies past the file,
                    // so LastData is true and 1,514,240 bytes come back. Segment 3 starts past the
                    // end, so ok is false. A file of exactly 2*cs makes segment 1 the last one.
                    LastData = (position < fs.Length && positionend >= fs.Length);

                    if (ok)
                    {
                        fs.Seek(position, SeekOrigin.Begin);

                        if (!LastData)
                        {
                            // A non-last segment is always cs bytes long, because LastData is
                            // false only when the file extends past this segment's end.
                            data = new byte[cs];
                            fs.Read(data, 0, cs);
                        }
                        else
                        {
                            // Since LastData means position < length <= positionend, the remainder
                            // lies between 1 and cs, so the int range test passes here.
                            long last_bytes = fs.Length - position;
                            if (last_bytes > 0 && last_bytes <= int.MaxValue)
                            {
                                int li = (int)last_bytes;
                                data = new byte[li];
                                fs.Read(data, 0, li);
                            }
                            else
                            {
                                ok = false;
                            }
                        }
                    }

                }
            }

            return ok;



        }

        /// <summary>
        /// Reads the whole file into one array under the Download command, with the same path rules
        /// and checks as GetFileSegment but without any chunking.
        /// </summary>
        public static bool GetFileAll(ref GWsSessionData SessionData, out byte[] data, out string SourceFileName)
        {


            bool ok = true;
            FileStream fs;

            data = null;
            SourceFileName = "";

            // compose file name
            string FileToRead = "";

            if (SessionData.PathName.Trim().Length == 0)
            {
                FileToRead = AddBSlash(SessionData.UserRootPath) + SessionData.FileName;
            }
            else
            {
                FileToRead = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;
            }


            SourceFileName = FileToRead;

            if (ok)
            {
                ok = SessionData.CurrentCommandType == GWsSessionData.CommandType.Download;
            }

            if (ok)
            {
                ok = File.Exists(FileToRead);
            }

            if (ok)
            {
                using (fs = new FileStream(FileToRead, FileMode.Open, FileAccess.Read, FileShare.Read))
                {


                    // The whole file is held in memory at once, with the array sized from the
                    // stream length.
                    data = new byte[fs.Length];
                    fs.Read(data, 0, (int)fs.Length);
                }
            }

            return ok;



        }


        /// <summary>
        /// Serves files below CurrentConfig.MainTracePath under the DownloadTrace command in fixed
        /// 2,000,000-byte segments, a decimal figure unlike the 2 MiB default of GetFileSegment;
        /// FileName is appended after the trace root as given.
        /// </summary>
        public static bool GetTraceFileSegment(ref GWsSessionData SessionData, out byte[] data, out bool LastData)
        {


            bool ok = true;
            FileStream fs;
            int cs = 2000000;
            LastData = true;
            data = null;

            string FileToRead = AddBSlash(SessionData.CurrentConfig.MainTracePath) + SessionData.FileName;

            if (ok)
            {
                ok = SessionData.CurrentCommandType == GWsSessionData.CommandType.DownloadTrace;
            }

            if (ok)
            {
                ok = File.Exists(FileToRead);
            }

            if (ok)
            {
                using (fs = new FileStream(FileToRead, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ok = fs.Length > SessionData.DownloadSegment * cs;

                    // The segment arithmetic matches GetFileSegment: for a 4,500,000-byte file,
                    // segments 0 and 1 return 2,000,000 bytes each, and segment 2 returns the last
                    // 500,000 with LastData true.
                    LastData = (SessionData.DownloadSegment * cs < fs.Length && (SessionData.DownloadSegment + 1) * cs >= fs.Length);

                    if (ok)
                    {
                        fs.Seek(SessionData.DownloadSegment * cs, System.IO.SeekOrigin.Begin);

                        if (!LastData)
                        {
                            data = new byte[cs];
                            fs.Read(data, 0, cs);
                        }
                        else
                        {
                            // The last piece is the file length minus the segment start, so its
                            // size varies with the file.
                            data = new byte[fs.Length - cs * SessionData.DownloadSegment];
                            fs.Read(data, 0, (int)(fs.Length - cs * SessionData.DownloadSegment));
                        }
                    }
                }
            }

            return ok;



        }


        /// <summary>
        /// mazani souboru na vstupnim jmene
        /// </summary>
        /// <param name="SessionData"></param>
        /// <param name="filesize"></param>
        /// <returns></returns>
        public static bool DeleteFile(ref GWsSessionData SessionData, out long filesize)
        {
            // filesize is the length of the deleted file, read before deletion so it can still be
            // reported once the file is gone; it stays 0 when the file is missing.
            filesize = 0;
            string actulFileName = "";
            if (SessionData.PathName.Trim().Length == 0)
            {
                actulFileName = AddBSlash(SessionData.UserRootPath) + SessionData.FileName;

            }
            else
            {
                actulFileName = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;
            }


            // A missing data file returns false and leaves any metadata file untouched.
            bool ok = File.Exists(actulFileName);

            if (ok)
            {
                FileInfo finfo = new FileInfo(actulFileName);
                filesize = finfo.Length;

                File.Delete(actulFileName);

                // Success is judged by checking existence again; File.Delete itself throws for
                // files that are read-only or in use.
                ok = !File.Exists(actulFileName);
            }

            // smaz i metadata soubor
            if (ok)
            {

                // The companion file lives in the parallel tree under MetadataPath. Its absence is
                // fine, but one that survives deletion turns the whole call into false, even
                // though the data file is already gone.
                string metadatafilename = GetMetadataFullFileName(SessionData);

                if (File.Exists(metadatafilename))
                {
                    File.Delete(metadatafilename);
                }
                ok = !File.Exists(metadatafilename);

            }

            return ok;
        }

        /// <summary>
        /// Renames within one folder: both names use PathName and only FileName changes to
        /// NewFileName. An existing target data file makes the call fail rather than being
        /// replaced.
        /// </summary>
        public static bool RenameFile(ref GWsSessionData SessionData)
        {

            string sourcename = "";
            string destname = "";

            if (SessionData.PathName.Trim().Length == 0)
            {
                sourcename = AddBSlash(SessionData.UserRootPath) + SessionData.FileName;
            }
            else
            {
                sourcename = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;
            }

            if (SessionData.PathName.Trim().Length == 0)
            {
                destname = AddBSlash(SessionData.UserRootPath) + SessionData.NewFileName;
            }
            else
            {
                destname = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.NewFileName;
            }

            bool ok = File.Exists(sourcename);

            if (ok)
            {
                ok = !File.Exists(destname);
            }

            if (ok)
            {
                // Success needs both sides confirmed: the old name gone and the new one present.
                File.Move(sourcename, destname);

                ok = (!File.Exists(sourcename) && File.Exists(destname));

            }

            // prejmenuj i metadata soubor

            if (ok)
            {


                // chceme aby slo kopirovat mezi adreari

                string sourceMetaDataName = GetMetadataFullFileName(SessionData, SessionData.PathName, SessionData.FileName);
                // Metadata follows the data file. An existing target metadata file is deleted
                // first because File.Move will not overwrite, and a missing source metadata file
                // leaves ok true.
                string destMetaDataName = GetMetadataFullFileName(SessionData, SessionData.PathName, SessionData.NewFileName);

                if (File.Exists(sourceMetaDataName))
                {

                    if (File.Exists(destMetaDataName))
                    {
                        File.Delete(destMetaDataName);
                    }

                    File.Move(sourceMetaDataName, destMetaDataName);
                    ok = File.Exists(destMetaDataName);
                }

            }


            return ok;

        }

        /// <summary>
        /// Decides whether a path may be used. Without UpOnly, any path whose upper-cased form
        /// contains GWsdmsCommon.C_SYSTEMDIR is refused. With UpOnly and a non-empty UpOnlyDir, the
        /// path must end with that folder, both sides upper-cased, and the system-folder test is
        /// skipped: for UpOnlyDir "in", "docs\IN" passes and "in\docs" fails. With UpOnly and no
        /// UpOnlyDir, the system-folder test alone decides.
        /// </summary>
        public static bool CheckPathName(string pathname, bool UpOnly, string UpOnlyDir)
        {


            if (UpOnly)
            {
                if (UpOnlyDir == null || UpOnlyDir.Trim().Length == 0)
                {
                    if (pathname.ToUpper().Contains(GWsdmsCommon.C_SYSTEMDIR))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return pathname.ToUpper().EndsWith(UpOnlyDir.ToUpper());
                }

            }
            else
            {
                if (pathname.ToUpper().Contains(GWsdmsCommon.C_SYSTEMDIR))
                {
                    return false;
                }
                return true;
            }


        }

        /// <summary>
        /// A DataLimitGB of 0 means no limit. Otherwise the limit is in decimal gigabytes and the
        /// check passes only while usage is strictly below it: with a limit of 5, 4,999,999,999
        /// bytes passes and 5,000,000,000 fails. Only the stored CurrentDataLen is compared; the
        /// size of incoming data is not added.
        /// </summary>
        public static bool CheckDataLimit(GWsSessionData SessionData)
        {

            if (SessionData.CurrentConfig.CurrentUser.DataLimitGB == 0)
            {
                return true;
            }

            return (SessionData.CurrentConfig.CurrentUser.DataLimitGB * 1000000000) > SessionData.CurrentConfig.CurrentUser.CurrentDataLen;        

        }

        /// <summary>
        /// Copies a file between folders under one user root, or moves it when DeleteSourceFile is
        /// set. Unlike RenameFile, the target folder comes from NewPathName, and filesize is the
        /// source length, read before copying.
        /// </summary>
        public static bool CopyFile(ref GWsSessionData SessionData, out long filesize)
        {
            filesize = 0;

            string sourcename = "";
            string destname = "";

            // 12:35 15.7.2022 change || zpetna kompatibilita bez pathu - :O)
            if (SessionData.PathName.Trim().Length == 0)
            {
                sourcename = AddBSlash(SessionData.UserRootPath) + SessionData.FileName;
            }
            else
            {
                sourcename = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.PathName) + SessionData.FileName;
            }

            if (SessionData.NewPathName.Trim().Length == 0)
            {
                destname = AddBSlash(SessionData.UserRootPath) + SessionData.NewFileName;
            }
            else
            {
                destname = AddBSlash(SessionData.UserRootPath) + AddBSlash(SessionData.NewPathName) + SessionData.NewFileName;
            }

            bool ok = File.Exists(sourcename);

            if (ok)
            {
                FileInfo finfo = new FileInfo(sourcename);
                filesize = finfo.Length;
            }

            if (ok)
            {

                if (File.Exists(destname))
                {

                    // An existing target is replaced only with CanOverWrite; otherwise ok turns
                    // false and none of the later steps run, so the source and its metadata stay
                    // where they are.
                    if (SessionData.CanOverWrite)
                    {
                        File.Delete(destname);
                        File.Copy(sourcename, destname);
                        ok = File.Exists(destname);
                    }
                    else
                    {
                        ok = false;
                    }
                }
                else
                {
                    File.Copy(sourcename, destname);
                    ok = File.Exists(destname);
                }

            }

            // The source is removed only after the copy has been confirmed, so a failed copy never
            // loses the original.
            if (ok && SessionData.DeleteSourceFile)
            {
                File.Delete(sourcename);
                ok = !File.Exists(sourcename);
            }



            // prejmenuj i metadata soubor

            if (ok)
            {


                // chceme aby slo kopirovat mezi adreari

                string sourceMetaDataName = GetMetadataFullFileName(SessionData, SessionData.PathName, SessionData.FileName);
                string destMetaDataName = GetMetadataFullFileName(SessionData, SessionData.NewPathName, SessionData.NewFileName);

                // metapath is the target's metadata folder; it is created below when missing,
                // since the target data folder may not yet have a metadata counterpart.
                string metapath = GetMetadataPath(SessionData, SessionData.NewPathName);


                // neni to kriticke, kdyz metastuff nebude, tak by se vse melo vytvorit pri processmetadta

                if (!File.Exists(sourceMetaDataName))
                {
                    // Returning here reports success even with DeleteSourceFile set, because the
                    // data part is complete and there is no metadata to carry.
                    return true;
                }

                if (!Directory.Exists(metapath))
                {
                    Directory.CreateDirectory(metapath);
                }

                if (File.Exists(destMetaDataName))
                {
                    File.Delete(destMetaDataName);
                }

                // The metadata takes the same action as the data file: it is moved for a move and
                // copied for a copy.
                if (SessionData.DeleteSourceFile)
                {
                    File.Move(sourceMetaDataName, destMetaDataName);
                    ok = (!File.Exists(sourceMetaDataName) && File.Exists(destMetaDataName));

                }
                else
                {
                    File.Copy(sourceMetaDataName, destMetaDataName);
                    ok = File.Exists(sourceMetaDataName) && File.Exists(destMetaDataName);

                }

            }

            return ok;

        }

        /// <summary>
        /// Lists the immediate subfolders of root or root\PathName as names relative to that
        /// folder. An existing folder with no subfolders returns false with an empty array, just
        /// like a missing folder, so false alone does not signal an error. Hidden folders and names
        /// containing the system-folder constant are skipped; if every entry is skipped, the result
        /// is still true with an empty array.
        /// </summary>
        public static bool DirList(ref GWsSessionData SessionData, out string[] outDirs)
        {

            string[] dirs = null;
            outDirs = new string[0];

            string pathname = "";
            if (SessionData.PathName.Trim().Length == 0)
            {
                pathname = SessionData.UserRootPath;
            }
            else
            {
                pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }



            bool ok = Directory.Exists(pathname);

            if (ok)
            {

                dirs = Directory.GetDirectories(pathname);
                ok = dirs.Length != 0;

                if (ok)
                {

                    string prefix = AddBSlash(pathname);
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        string fulldiername = dirs[i];

                        DirectoryInfo dri = new DirectoryInfo(fulldiername);
                        if ((dri.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            // GetDirectories returns paths that start with the searched folder, so
                            // cutting prefix.Length characters leaves the name: with pathname
                            // "D:\r\docs", "D:\r\docs\a" becomes "a".
                            string dirname = fulldiername.Substring(prefix.Length);

                            if (!dirname.ToUpper().Contains(GWsdmsCommon.C_SYSTEMDIR))
                            { // tohle nechceme zobrazovat
                                // The array grows by one for each accepted entry, and Array.Resize
                                // copies it every time.
                                Array.Resize(ref outDirs, outDirs.Length + 1);
                                outDirs[outDirs.Length - 1] = dirname;
                            }
                        }
                    }

                }

            }

            return ok;
        }

        /// <summary>
        /// Applies the same filters and result rules as DirList but searches every level, so names
        /// come back as relative paths such as "a\b". The system-folder test sees the whole
        /// relative path, so anything below a system folder is dropped as well.
        /// </summary>
        public static bool DirTree(ref GWsSessionData SessionData, out string[] outDirs)
        {

            string[] dirs = null;
            outDirs = new string[0];

            string pathname = "";

            // 12:35 15.7.2022 change || zpetna kompatibita bez pathname - :O)

            
            if (SessionData.PathName.Trim().Length == 0)
            {
                pathname = SessionData.UserRootPath;
            }
            else
            {
                pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }

            bool ok = Directory.Exists(pathname);

            if (ok)
            {

                dirs = Directory.GetDirectories(pathname, "*.*", SearchOption.AllDirectories);
                ok = dirs.Length != 0;

                if (ok)
                {

                    string prefix = AddBSlash(pathname);
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        string fulldiername = dirs[i];

                        DirectoryInfo dri = new DirectoryInfo(fulldiername);
                        if ((dri.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            string dirname = fulldiername.Substring(prefix.Length);

                            if (!dirname.ToUpper().Contains(GWsdmsCommon.C_SYSTEMDIR))
                            { // tohle nechceme zobrazovat
                                Array.Resize(ref outDirs, outDirs.Length + 1);
                                outDirs[outDirs.Length - 1] = dirname;
                            }
                        }
                    }

                }

            }

            return ok;
        }

        /// <summary>
        /// Returns the names of the files directly in root or root\PathName, relative to that
        /// folder. An existing but empty folder returns false with a zero-length array; a missing
        /// folder returns false with null.
        /// </summary>
        public static bool FilesList(ref GWsSessionData SessionData, out string[] Files)
        {

            Files = null;

            string pathname = "";

            // 12:35 15.7.2022 change | zpetna kompatibilita bez path name..just raw no care

            if (SessionData.PathName.Trim().Length == 0)
            {
                pathname = SessionData.UserRootPath;
            }
            else
            {
                pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }

            bool ok = Directory.Exists(pathname);

            if (ok)
            {
                Files = Directory.GetFiles(pathname);
                ok = Files.Length != 0;

                if (ok)
                {

                    string prefix = AddBSlash(pathname);
                    for (int i = 0; i < Files.Length; i++)
                    {

                        Files[i] = Files[i].Substring(prefix.Length);
                    }

                }

            }

            return ok;

        }

        /// <summary>
        /// Builds index-aligned arrays of names, sizes and local creation and write times for the
        /// files directly in the folder; ErrorText is returned empty on every path.
        /// </summary>
        public static bool FilesListInfo(ref GWsSessionData SessionData, out string[] Files, out long[] Sizes, out DateTime[] Created, out DateTime[] LastModif,out string ErrorText)
        {

            ErrorText = string.Empty;
            Files = null;
            Sizes = null;
            Created = null;
            LastModif = null;

            string pathname = "";

            // 12:35 15.7.2022 change || zpetna kompatibilita bez pathname - :O)

            if (SessionData.PathName.Trim().Length == 0)
            {
                pathname = SessionData.UserRootPath;
            }
            else
            {
                pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }

            bool ok = Directory.Exists(pathname);

            if (ok)
            {
                Files = Directory.GetFiles(pathname);
                ok = Files.Length != 0;

                if (ok)
                {

                    // informace o souborech

                    Sizes = new long[Files.Length];
                    Created = new DateTime[Files.Length];
                    LastModif = new DateTime[Files.Length];


                    // Details are read while Files still holds full paths, because FileInfo needs
                    // them; the names are shortened only afterwards.
                    for (int i = 0; i < Files.Length; i++)
                    {
                        FileInfo fi = new FileInfo(Files[i]);

                        Sizes[i] = fi.Length;
                        Created[i] = fi.CreationTime;
                        LastModif[i] = fi.LastWriteTime;
                    }

                    // zkracene jmena souboru

                    string prefix = AddBSlash(pathname);
                    for (int i = 0; i < Files.Length; i++)
                    {

                        Files[i] = Files[i].Substring(prefix.Length);
                    
                    }

                }

            }
            return ok;
        }

        /// <summary>
        /// Joins folder and name with an explicit backslash rather than AddBSlash; FileName may
        /// itself contain a subpath, which passes through unchanged.
        /// </summary>
        public static bool FileExists(ref GWsSessionData SessionData)
        {

            string sFolder = "";

            if (SessionData.PathName.Trim().Length == 0)
            {
                sFolder = SessionData.UserRootPath;
            }
            else
            {
                sFolder = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }


            string fullName = sFolder + "\\" + SessionData.FileName;

            return File.Exists(fullName);

        }

        /// <summary>
        /// Reports size, local creation and write times, and the GorCrc string from GetFileCrc for
        /// one file. All outputs keep their defaults (0, DateTime.MinValue, empty) when the file is
        /// missing.
        /// </summary>
        public static bool Fileinfo(ref GWsSessionData SessionData, out long Size, out DateTime CreatedDate, out DateTime LastModifDate, out string GorCrc)
        {

            Size = 0;
            CreatedDate = DateTime.MinValue;
            LastModifDate = DateTime.MinValue;
            GorCrc = string.Empty;



            string pathname = "";

            // 12:35 15.7.2022 change zpetna kompatibilita bez pathname- :O)
            if (SessionData.PathName.Trim().Length == 0)
            {
                pathname = SessionData.UserRootPath;
            }
            else
            {
                pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }

            string fpathname = pathname + "\\" + SessionData.FileName;

            if (File.Exists(fpathname))
            {

                FileInfo fi = new FileInfo(fpathname);

                Size = fi.Length;
                LastModifDate = fi.LastWriteTime;
                CreatedDate = fi.CreationTime;
                GorCrc = GetFileCrc(fpathname);
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <param name="SessionData"></param>
        /// <returns></returns>
        public static byte[] FileContent(ref GWsSessionData SessionData)
        {
           
            // Returns the whole file or an empty array. A missing file, a zero-length file and any
            // exception all give the same empty result, so callers cannot tell them apart.
            byte[] fileContent = new byte[0];
            
            try
            {

                string pathname = "";
                if (SessionData.PathName.Trim().Length == 0)
                {
                    pathname = SessionData.UserRootPath;
                }
                else
                {
                    pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
                }

                string fpathname = pathname + "\\" + SessionData.FileName;

                if (File.Exists(fpathname))
                {

                    FileInfo fi = new FileInfo(fpathname);

                    long sizef = fi.Length;
                    if (sizef > 0)
                    {
                        
                        fileContent = new byte[sizef];
                        fileContent = File.ReadAllBytes(fpathname);

                    }
                 }

            }
            catch
            {
                fileContent = new byte[0];
            }
            
            return fileContent;

        }

        /// <summary>
        /// Lists the files matching SessionData.FilesFilter, a ';'-separated pattern list handled
        /// by GetFilesOfFolder, with index-aligned sizes, times and GorCrc values. The result only
        /// says whether the folder exists: an empty folder or no matches still returns true with
        /// zero-length arrays. When UserRootPath is not null it is passed as sRootfolder, so every
        /// entry is reduced to its bare file name.
        /// </summary>
        public static bool FilesInfoList(ref GWsSessionData SessionData, out string[] Files, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc)
        {



            Files = null;
            Size = null;
            CreatedDate = null;
            LastModifDate = null;
            GorCrc = null;

            string pathname = "";
            if (SessionData.PathName.Trim().Length == 0)
            {
                pathname = SessionData.UserRootPath;
            }
            else
            {
                pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
            }



            bool ok = Directory.Exists(pathname);

            if (ok)
            {
                GetInfoListForFolder(pathname, SessionData.UserRootPath, SessionData.FilesFilter, out Files, out Size, out CreatedDate, out LastModifDate, out GorCrc);
            }

            return ok;
        }

        private static string GetFileCrc(string a_file_name)
        {
            return "0";
        }

        /// <summary>
        /// poradi retezecu je sice zavisle pro FileSystemInfo.GetFiles, ale neni pravidlem, ze se poradi nezmeni na dalsi verzi, nebo
        /// na jine platforme.
        /// </summary>
        /// <param name="sFolder"></param>
        /// <param name="sFilter"></param>
        /// <returns></returns>
        private static string[] GetFilesOfFolder(string sFolder, string sFilter)
        {

            // Chooses one of three search modes: an empty filter lists every file, a single
            // pattern goes straight to Directory.GetFiles, and several patterns such as
            // "*.pdf;*.docx" are merged by GetFilesOfFolderByFilters. A missing folder returns
            // null, which GetInfoListForFolder turns into null arrays.
            string[] names = null;

            if (System.IO.Directory.Exists(sFolder))
            {

                char[] separ = { ';' };

                if (sFilter.Length > 0)
                {
                    string[] filters = sFilter.Split(separ);
                    if (filters.Length == 1)
                    {
                        names = System.IO.Directory.GetFiles(sFolder, sFilter,SearchOption.TopDirectoryOnly);
                    }
                    else
                    {
                        names = GetFilesOfFolderByFilters(sFolder, filters);
                    }
                }
                else
                {
                    names = System.IO.Directory.GetFiles(sFolder);
                }
            }

            return names;
        }

        /// <summary>
        /// Runs one top-level search per pattern and keeps each full path once, in first-found
        /// order: with "*.txt; a*", a file a.txt found by the first pattern is not added again by
        /// the second. Patterns are trimmed before use.
        /// </summary>
        private static string[] GetFilesOfFolderByFilters(string sFolder, string[] sFilter)
        {
            List<string> res_list = new List<string>(); // only unique files - in case of any overlapping

            string[] fres;
            foreach (string f in sFilter)
            {
                fres = System.IO.Directory.GetFiles(sFolder, f.Trim(), SearchOption.TopDirectoryOnly);
                foreach (string r in fres)
                {
                    if (!res_list.Contains(r))
                    {
                        res_list.Add(r);
                    }
                }
            }

            return res_list.ToArray();
        }

        /// <summary>
        /// Concatenates appendix after destin and hands the new array back through ref. When either
        /// array is null or appendix is empty, destin is left exactly as it was.
        /// </summary>
        private static void AddStrings(ref string[] destin, string[] appendix)
        {

            if (appendix != null && destin != null)
            {
                if (appendix.Length > 0)
                {
                    int Alllength = appendix.Length + destin.Length;
                    int Position = 0;

                    string[] AllData = new string[Alllength];

                    for (int i = 0; i < destin.Length; i++)
                    {
                        AllData[Position] = destin[i];
                        Position++;
                    }

                
                    for (int i = 0; i < appendix.Length; i++)
                    {
                        AllData[Position] = appendix[i];
                        Position++;
                    }

                    destin = AllData;
                }
            }

        }

        /// <summary>
        /// Does the same concatenation as AddStrings for DateTime arrays; destin-then-appendix
        /// order keeps these entries aligned with the parallel name arrays.
        /// </summary>
        private static void AddDateTime(ref DateTime[] destin, DateTime[] appendix) 
        {

            if (appendix != null && destin != null)
            {
                if (appendix.Length > 0)
                {
                    int Alllength = appendix.Length + destin.Length;
                    int Position = 0;

                    DateTime[] AllData = new DateTime[Alllength];

                    for (int i = 0; i < destin.Length; i++)
                    {
                        AllData[Position] = destin[i];
                        Position++;
                    }


                    for (int i = 0; i < appendix.Length; i++)
                    {
                        AllData[Position] = appendix[i];
                        Position++;
                    }

                    destin = AllData;
                }
            }

        }

        /// <summary>
        /// Does the same concatenation as AddStrings for long arrays, again destin first, so sizes
        /// stay on the same index as their file names.
        /// </summary>
        private static void AddLong(ref long[] destin, long[] appendix)
        {
            if (appendix != null && destin != null)
            {
                if (appendix.Length > 0)
                {
                    int Alllength = appendix.Length + destin.Length;
                    int Position = 0;

                    long[] AllData = new long[Alllength];

                    for (int i = 0; i < destin.Length; i++)
                    {
                        AllData[Position] = destin[i];
                        Position++;
                    }


                    for (int i = 0; i < appendix.Length; i++)
                    {
                        AllData[Position] = appendix[i];
                        Position++;
                    }

                    destin = AllData;
                }
            }
        
        }

        /// <summary>
        /// plni listy se soubory a informacemi v dane slozce pro vstupni filter
        /// </summary>
        /// <param name="sFolder"></param>
        /// <param name="Files"></param>
        /// <param name="Size"></param>
        /// <param name="CreatedDate"></param>
        /// <param name="LastModifDate"></param>
        /// <param name="GorCrc"></param>
        private static void GetInfoListForFolder(string sFolder, string sRootfolder,string sFilter, out string[] Files, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc)
        {
            // Fills four arrays parallel to Files, with the entries for one file at the same
            // index. When sRootfolder is not null, each name is shortened to the bare file name;
            // only whether it is null matters, as its value is never read. A missing folder leaves
            // every output null.
            Size = null;
            CreatedDate = null;
            LastModifDate = null;
            GorCrc = null;
            FileInfo fi = null;

        
             Files =  GetFilesOfFolder(sFolder,sFilter);

            if (Files != null)
            {
 
                int count = Files.Length;
                if (count >= 0) // i prazdna slozka dostane pole, jinak by AddLong/AddDateTime/AddStrings pri rekurzi nic nepridaly
                {
                    

                    Size = new long[count];
                    CreatedDate = new DateTime[count];
                    LastModifDate = new DateTime[count];
                    GorCrc = new string[count];

                    for (int i = 0; i < Files.Length; i++)
                    {
                        fi = new FileInfo(Files[i]);
                        Size[i] = fi.Length;
                        LastModifDate[i] = fi.LastWriteTime;
                        CreatedDate[i] = fi.CreationTime; // ptamam se vud bylo jak vypada tahle funkce na ruznych platformach, ale nemam k dispozici
                        GorCrc[i] = GetFileCrc(Files[i]);

                        if (sRootfolder != null) Files[i] = fi.Name; // fi.Name je jen samotne jmeno souboru, prefix slozky se nevraci; bez korenove slozky (GetAllFilesInfo) cela cesta
                    }

                }

            }


        
        }

        /// <summary>
        /// rekurzivni prochazeni adresarem
        /// </summary>
        /// <param name="SessionData"></param>
        /// <param name="Recursive"></param>
        /// <param name="Files"></param>
        /// <param name="Dirs"></param>
        /// <param name="Size"></param>
        /// <param name="CreatedDate"></param>
        /// <param name="LastModifDate"></param>
        /// <param name="GorCrc"></param>
        public static bool GetAllFilesInfo(ref GWsSessionData SessionData, bool Recursive,out string[] Files, out string[] Dirs, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc)
        {

            // Walks root\PathName, recursively when asked, then makes every file and folder path
            // relative to UserRootPath by cutting UserRootPath.Length + 1 characters, the extra
            // one being the separator: with root "D:\r", "D:\r\docs\a.pdf" becomes "docs\a.pdf".
            // The result is true on every path; without Recursive, Dirs stays null and a missing
            // folder shows up as null arrays.
            Files = null;
            Dirs = null;
            Size = null;
            CreatedDate = null;
            LastModifDate = null;
            GorCrc = null;
            // An empty PathName needs no special case here, as AddBSlash(root) + "" still names
            // the root folder.
            string pathname = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;

            GetAllFilesInformation(pathname, Recursive, out Files, out Dirs, out Size, out CreatedDate, out LastModifDate, out GorCrc);

            // odrovna prefix

            if (Files != null)
            {
                for (int i = 0; i < Files.Length; i++)
                {
                    Files[i] = Files[i].Substring(SessionData.UserRootPath.Length+1);
                }
            }

            if (Dirs != null)
            {
                for (int i = 0; i < Dirs.Length; i++)
                {
                    Dirs[i] = Dirs[i].Substring(SessionData.UserRootPath.Length + 1);
                }
            }

            return true;
        }

        /// <summary>
        /// Collects this folder's files with full paths, because sRootfolder is null. With
        /// Recursive, it then lists the direct subfolders and appends each one's files, folders and
        /// details depth-first. Dirs ends as the whole subtree: the direct children first, then the
        /// descendants gathered under each child in turn.
        /// </summary>
        private static void GetAllFilesInformation(string path, bool Recursive, out string[] Files, out string[] Dirs, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc)
        {
            Files = null;
            Dirs = null;
            Size = null;
            CreatedDate = null;
            LastModifDate = null;
            GorCrc = null;


            GetInfoListForFolder(path, null, "", out Files, out Size, out CreatedDate, out LastModifDate, out GorCrc);


            if (Recursive)
            {

                string[] sdFiles = null;
                string[] sdDirs = null;
                long[] nSize = null;
                DateTime[] dCreatedDate = null;
                DateTime[] dLastModifDate = null;
                string[] sGorCrc = null;

                Dirs = Directory.GetDirectories(path);

                // foreach evaluates Dirs once, so the loop still walks the original direct
                // subfolders while AddStrings replaces Dirs with longer arrays.
                foreach (string dir in Dirs)
                {


                    GetAllFilesInformation(dir, Recursive, out sdFiles,out sdDirs, out nSize, out dCreatedDate, out dLastModifDate, out sGorCrc);

                    // All six arrays are extended in the same step, which keeps index i of Files,
                    // Size, CreatedDate, LastModifDate and GorCrc on the same file.
                    AddStrings(ref Files, sdFiles);
                    AddStrings(ref Dirs, sdDirs);
                    AddLong(ref Size, nSize);
                    AddDateTime(ref CreatedDate, dCreatedDate);
                    AddDateTime(ref LastModifDate, dLastModifDate);
                    AddStrings(ref GorCrc, sGorCrc);


                }



            }



        }


        /// <summary>
        /// Deletes root\PathName and its metadata folder. An empty PathName is refused, so the user
        /// root itself cannot be removed here. fsize is the byte total of the files the folder
        /// held.
        /// </summary>
        public static bool DirDelete(ref GWsSessionData SessionData, out long fsize)
        {

            fsize = 0;
           
            if (SessionData.PathName.Trim().Length > 0)
            {
                string actulDirName = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
                bool recursive = SessionData.RecursiveDelete;

                if (Directory.Exists(actulDirName))
                {
                    // Sizes must be summed before Directory.Delete. With recursive false, only
                    // top-level files are counted, and Directory.Delete then throws IOException if
                    // the folder still has content.
                    fsize = DeleteDirAndGetFilesSize(actulDirName, recursive);
                
                    Directory.Delete(actulDirName, recursive);

                    if (!Directory.Exists(actulDirName))
                    {
                        string metasourdirname = GetMetadataPath(SessionData);
                        if (Directory.Exists(metasourdirname))
                        {
                            // The metadata folder is removed with the same recursive flag as the
                            // data folder.
                            Directory.Delete(metasourdirname, recursive);

                            return !Directory.Exists(metasourdirname);
                        }

                        // With no metadata folder, the data deletion alone decides the result.
                        return true; // jen kdyz metadata k dispozici nejsou, tam se da ta chyba zanedbat

                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Only sums file lengths, either top level or the whole subtree according to recursive;
        /// the actual removal is done by the caller, DirDelete.
        /// </summary>
        private static long DeleteDirAndGetFilesSize(string dirpath, bool recursive)
        {
            
            long Size=0;

            // Get a list of all the file paths
            var files = Directory.GetFiles(dirpath, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

            foreach (var file in files)
            {
                // Get the FileInfo

                FileInfo fInfo = new FileInfo(file);

                // Add the length of the file to the current amount (in bytes)
                Size += fInfo.Length;
            }

            return Size;
        }


        /// <summary>
        /// Moves or renames root\PathName to root\NewPathName. The source must exist and the target
        /// must not, since Directory.Move does not merge into an existing folder; an empty PathName
        /// is refused.
        /// </summary>
        public static bool DirMove(ref GWsSessionData SessionData)
        {

            if (SessionData.PathName.Trim().Length > 0)
            {


                string sourcename = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;
                string destname = "";

                if (SessionData.NewPathName.Trim().Length == 0)
                {
                    destname = SessionData.UserRootPath;
                }
                else
                {
                    destname = AddBSlash(SessionData.UserRootPath) + SessionData.NewPathName;
                }

                
                bool ok = true;

                if (ok)
                {
                    ok = Directory.Exists(sourcename) && !Directory.Exists(destname);
                }

                if (ok)
                {
                    Directory.Move(sourcename, destname);
                }

                if (ok)
                {
                    ok = (Directory.Exists(destname) && !Directory.Exists(sourcename));
                }


                // prejmenuj i metadata soubor

                if (ok)
                {


                    // The metadata folder moves only when it exists and its target does not;
                    // otherwise ok stays true and the data move alone counts as success.
                    string sourceMetaDataName = GetMetadataPath(SessionData,SessionData.PathName);

                    string destMetaDataName = GetMetadataPath(SessionData,SessionData.NewPathName);

                    if (Directory.Exists(sourceMetaDataName) && !Directory.Exists(destMetaDataName))
                    {

                        Directory.Move(sourceMetaDataName, destMetaDataName);
                        ok = (Directory.Exists(destMetaDataName) && !Directory.Exists(sourceMetaDataName));

                    }

                }

                return ok;

            }
            else
            {
                
                return false;

            }




        }

        /// <summary>
        /// vytvori adresar
        /// </summary>
        /// <param name="SessionData"></param>
        /// <returns></returns>
        public static bool DirMake(ref GWsSessionData SessionData)
        {
            // 12:35 15.7.2022 change || zpetna kompatibilita bez path name - :O)

            if (SessionData.PathName.Trim().Length > 0)
            {
                // Creates root\PathName, including any missing parents, because CreateDirectory
                // builds the whole chain; an existing folder or an empty PathName returns false.
                string actulDirName = AddBSlash(SessionData.UserRootPath) + SessionData.PathName;

                if (!Directory.Exists(actulDirName))
                {
                    Directory.CreateDirectory(actulDirName);

                    return Directory.Exists(actulDirName);

                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Reads the "TracePath" setting through a new GMainWsdmsConfig and lists every file under
        /// it, in all subfolders. Names are relative to that folder, and the result is null when
        /// the folder does not exist.
        /// </summary>
        public static string[] GetTraceFiles()
        {

            string[] filenames = null;

            GMainWsdmsConfig conf = new GMainWsdmsConfig();
            string TraceFile = conf.Load(null, "TracePath", "");

            if (Directory.Exists(TraceFile))
            {
                // soubory GTrace a GLog jsou v podslozkach, jmena relativne k TracePath jako u GetTraceFileSegment
                filenames = System.IO.Directory.GetFiles(TraceFile, "*", SearchOption.AllDirectories);
                // For example, TracePath "D:\trace" and the file "D:\trace\log\x.txt" give
                // "log\x.txt".
                for (int i = 0; i < filenames.Length; i++) filenames[i] = filenames[i].Substring(AddBSlash(TraceFile).Length);

            }

            return filenames;

        }

        /// <summary>
        /// cesta k metadata souboru na nejnizsi urovni
        /// </summary>
        /// <param name="SessionData"></param>
        /// <returns></returns>
        private static string GetMetadataFullFileName(GWsSessionData SessionData)
        {
            // The one-argument form addresses the current session file; the three-argument form
            // lets rename and copy compute the name for another folder or file name.
            return GetMetadataFullFileName(SessionData, SessionData.PathName, SessionData.FileName);
        }

        private static string GetMetadataFullFileName(GWsSessionData SessionData, string PathName, string FileName)
        {

            string metadatadir = SessionData.UserRootPath.Substring(SessionData.WsdmsRootPath.Length);
            metadatadir = metadatadir.Trim('\\');


            return AddBSlash(SessionData.MetadataPath) + AddBSlash(metadatadir) + AddBSlash(PathName) + FileName + ".metadata.xml";
        }

        private static string GetMetadataPath(GWsSessionData SessionData)
        {
            return GetMetadataPath(SessionData, SessionData.PathName);


        }
        private static string GetMetadataPath(GWsSessionData SessionData,string PathName)
        {


            string metadatadir = SessionData.UserRootPath.Substring(SessionData.WsdmsRootPath.Length);
            metadatadir = metadatadir.Trim('\\');


            return AddBSlash(SessionData.MetadataPath) + AddBSlash(metadatadir) + PathName.TrimStart('\\');
        }


        /// <summary>
        /// Writes the session's SystemMetadata and CustomMetadata, turned into text by
        /// GMetadataXmlFile.GenerateXmlContent, to the mirrored metadata file. The parent folder is
        /// created first, since the metadata tree only gains folders as files are written.
        /// </summary>
        public static bool SetMetadata(ref GWsSessionData SessionData)
        {

            string fullPath = GetMetadataFullFileName(SessionData);

            FileInfo fInfo = new FileInfo(fullPath);
            string fullmetadirpath = fInfo.DirectoryName;

            if (!Directory.Exists(fullmetadirpath))
            {
                Directory.CreateDirectory(fullmetadirpath);
            }

            // Any previous metadata file is removed, so the file always holds only the content
            // generated now.
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }


            string metadatacontent = GMetadataXmlFile.GenerateXmlContent(SessionData.SystemMetadata, SessionData.CustomMetadata);
            // StreamWriter opened on a path writes UTF-8; the result is judged only by whether the
            // file exists afterwards.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(fullPath))
            {
                file.Write(metadatacontent);
                file.Flush();
            }


            return File.Exists(fullPath);
        }


        /// <summary>
        /// Loads both metadata strings back into the session. false means either no metadata file
        /// or a failure reported by GMetadataXmlFile.GetXmlData, and in both cases the session
        /// values are left unchanged.
        /// </summary>
        public static bool GetMetadata(ref GWsSessionData SessionData)
        {

            string systemmetadata = "";
            string custommetadata = "";

            string fullPath = GetMetadataFullFileName(SessionData);
            if (File.Exists(fullPath))
            {
               
                if (GMetadataXmlFile.GetXmlData(fullPath, ref systemmetadata, ref custommetadata))
                {

                    // 2.1.2024 change
                    if (systemmetadata != null && systemmetadata.Contains(@"&#x30A;"))
                    {
                        // Only the exact text "&#x30A;" is replaced by "°", and the string is
                        // trimmed only when that replacement happens.
                        systemmetadata = systemmetadata.Replace("&#x30A;", "°");
                        systemmetadata = systemmetadata.Trim();
                    }


                    SessionData.SystemMetadata = systemmetadata;
                    SessionData.CustomMetadata = custommetadata;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

            
        
        }

        /// <summary>
        /// check ticket
        /// </summary>
        /// <param name="datafile"></param>
        /// <param name="metadatafile"></param>
        /// <param name="ticket"></param>
        /// <param name="errstr"></param>
        /// <returns></returns>
        public static bool CheckDirectDownload(string datafile, string metadatafile,string ticket,out string errstr)
        {


            // Grants a download without a session when the given ticket equals the
            // publishingticket stored in the file's metadata and publishingto still lies ahead of
            // the local clock. The checks run in a fixed order, and the first failure sets errstr:
            // empty ticket, missing data file, missing metadata file, then wrong ticket or expiry.
            errstr = "";
            

            if (ticket == null || ticket.Trim().Length == 0)
            {
                errstr = "No ticket";
                return false;
            }
            if (!File.Exists(datafile))
            {
                errstr = "Data file not found";
                return false;
            }

            if (!File.Exists(metadatafile))
            {
                errstr = "Metadata file not found";
                return false;
            }

            XmlDocument meta = new XmlDocument();
            // A null XmlResolver keeps XmlDocument from fetching external resources referenced by
            // the metadata file; malformed XML makes Load throw instead of returning an errstr.
            meta.XmlResolver = null;
            meta.Load(metadatafile);

            XmlNode systemmeta = meta.DocumentElement.SelectSingleNode("SystemMetadata");

            string publishingTicket = GMetadataXmlFile.ReadNodeValue(systemmeta, "publishingticket");
            DateTime publishingTo = GMetadataXmlFile.ReadNodeValueDate(systemmeta, "publishingto");

            // The comparison is exact and case-sensitive. publishingTo must be strictly later than
            // DateTime.Now, so a value equal to now counts as expired.
            if (publishingTicket == ticket)
            {
                if (publishingTo > DateTime.Now)
                {
                    return true;
                }
                else
                {
                    errstr = "expired";
                    return false;
                }
            }
            else
            {
                errstr = "Wrong ticket";
                return false;
            }
        }

        /// <summary>
        /// get file name for direct download - tail after the last slash removed
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public static string GetFileNameForDirectDownload(string Filename, string Username, string configfilename)
        {
            // Maps a user-relative name to an absolute path under the user root, taken from a
            // GCurrentConfig built for Username and configfilename on each call.
            string justfilename = "";
            string justpath = "";

            GCurrentConfig config = GCurrentConfig.Create(Username, configfilename);

            // slasah muze byt z php nebo i co to vi odkud
            Filename = Filename.Replace('/', '\\');

            // Filename is split at its last backslash. "docs/sub/a.pdf" becomes "docs\sub\a.pdf",
            // with path part "docs\sub" and name "a.pdf", giving root\docs\sub\a.pdf. "/a.pdf"
            // splits at index 0 into an empty path, and AddBSlash("") adds nothing.
            int laststope = Filename.LastIndexOf("\\");

            if(laststope < 0)
            {
                justfilename = Filename;
                justpath = "";
            }
            else
            {
                // Substring(laststope) still begins with the separator, which the Replace removes.
                justfilename = Filename.Substring(laststope);
                justfilename = justfilename.Replace("\\", "");

                justpath = Filename.Substring(0, laststope);
            }


            return AddBSlash(config.CurrentUser.UserRootPath) + AddBSlash(justpath) + justfilename;

        }

        /// <summary>
        /// Builds the metadata path for the same input, mirroring GetMetadataFullFileName with
        /// config.MainRootPath and config.MainMetadataRoot in place of the session's root and
        /// metadata paths. Filename is split exactly as in GetFileNameForDirectDownload, so the
        /// data and metadata names correspond.
        /// </summary>
        public static string GetMetaFileNameForDirectDownload(string Filename, string Username, string configfilename)
        {
            string justfilename = "";
            string justpath = "";

            GCurrentConfig config = GCurrentConfig.Create(Username, configfilename);

            // slasah muze byt z php nebo i co to vi odkud
            Filename = Filename.Replace('/', '\\');

            int laststope = Filename.LastIndexOf("\\");

            if (laststope < 0)
            {
                justfilename = Filename;
                justpath = "";
            }
            else
            {
                justfilename = Filename.Substring(laststope);
                justfilename = justfilename.Replace("\\", "");

                justpath = Filename.Substring(0, laststope);
            }

            // As in GetMetadataFullFileName, UserRootPath must begin with MainRootPath, because
            // only that many characters are cut off before the rest is used as the subfolder.
            string metadatadir = config.CurrentUser.UserRootPath.Substring(config.MainRootPath.Length);
            metadatadir = metadatadir.Trim('\\');

            return AddBSlash(config.MainMetadataRoot) + AddBSlash(metadatadir)+ AddBSlash(justpath) + justfilename + ".metadata.xml";

        }

    }
}
