/*
 * Publishes the WsDMS operations as an ASP.NET ASMX SOAP service in which every web method is a
 * single call into the static GWsDmsProcessor. The class has no fields, so anything that must
 * outlive one request can live only in one of three places: the Application state shared by all
 * requests, the request Context handed on with each call, or GWsDmsProcessor itself. Such state
 * includes sessions, tickets and transfers in progress. Most methods take a ticket string, and the
 * connect methods hand tickets out through out parameters. ASMX serializes each out parameter as
 * an extra element of the SOAP response beside the return value.
 */
using System;
using System.Data;
using System.Web.Services;
using Telvovio.WsDms.Engine;

namespace Telvovio.WsDms.Server
{
    #region WsDms
    /// <summary>
    /// Webova sluzba WsDMS : kazda metoda preda volani GWsDmsProcessor se stavem aplikace a kontextem pozadavku
    /// </summary>
    public class WsDms : WebService
    {
        /// <summary>
        /// The only method that passes neither Application nor Context, so the processor gets no
        /// request or application state from this call.
        /// </summary>
        [WebMethod]
        public string WsHello()
        {
            return GWsDmsProcessor.WsHello();
        }

        /// <summary>
        /// Passes the shared Application state but not the request Context, and takes no ticket;
        /// the user name goes on exactly as the caller sent it.
        /// </summary>
        [WebMethod]
        public string WsHelloSession(string UserName)
        {
            return GWsDmsProcessor.WsHelloSession(Application, UserName);
        }

        /// <summary>
        /// Login data goes in as one string; the ticket and the error text come back through out
        /// parameters beside the bool result.
        /// </summary>
        [WebMethod]
        public bool WsConnectSession(string sLoginData, out string CriptedTicket, out string ErrText)
        {
            return GWsDmsProcessor.WsConnectSession(Application, Context, sLoginData, out CriptedTicket, out ErrText);
        }

        /// <summary>
        /// Same inputs as WsConnectSession, with UserName added as a third out parameter.
        /// </summary>
        [WebMethod]
        public bool WsConnectSessionGetUser(string sLoginData, out string CriptedTicket, out string UserName, out string ErrText)
        {
            return GWsDmsProcessor.WsConnectSessionGetUser(Application, Context, sLoginData, out CriptedTicket, out UserName, out ErrText);
        }

        /// <summary>
        /// Takes a device ID instead of login data, and the ticket comes back in PlainTicket
        /// instead of CriptedTicket; Context is passed on, so the processor can read the request
        /// itself.
        /// </summary>
        [WebMethod]
        public bool WsConnectSessionSSL(string sDeviceID, out string PlainTicket, out string ErrText)
        {
            return GWsDmsProcessor.WsConnectSessionSSL(Application, Context, sDeviceID, out PlainTicket, out ErrText);
        }

        /// <summary>
        /// Login and password travel as two separate plain string parameters inside the SOAP
        /// message.
        /// </summary>
        [WebMethod]
        public bool WsConnectPlain(string sLogin, string sPass, out string Ticket, out string ErrText)
        {
            return GWsDmsProcessor.WsConnectPlain(Application, Context, sLogin, sPass, out Ticket, out ErrText);
        }

        /// <summary>
        /// Adds sSmsT as a third input next to the plain login and password.
        /// </summary>
        [WebMethod]
        public bool WsConnectPlainSmsTicket(string sLogin, string sPass, string sSmsT, out string Ticket, out string ErrText)
        {
            return GWsDmsProcessor.WsConnectPlainSmsTicket(Application, Context, sLogin, sPass, sSmsT, out Ticket, out ErrText);
        }

        /// <summary>
        /// Takes the same login and password as WsConnectPlain but returns no ticket, only the
        /// success flag and the error text.
        /// </summary>
        [WebMethod]
        public bool WsCreateSmsTicket(string sLogin, string sPass, out string ErrText)
        {
            return GWsDmsProcessor.WsCreateSmsTicket(Application, Context, sLogin, sPass, out ErrText);
        }

        /// <summary>
        /// Returns void, so the client gets neither a success flag nor an error text back.
        /// </summary>
        [WebMethod]
        public void WsDisconnect(string ticket)
        {
            GWsDmsProcessor.WsDisconnect(Application, Context, ticket);
        }

        /// <summary>
        /// Takes no ticket; ASMX writes the returned DataTable into the response together with its
        /// schema.
        /// </summary>
        [WebMethod]
        public DataTable WsGetStatus()
        {
            return GWsDmsProcessor.WsGetStatus(Application, Context);
        }

        /// <summary>
        /// Returns a bare string and has no error out parameter.
        /// </summary>
        [WebMethod]
        public string WsPublisherAdr(string ticket)
        {
            return GWsDmsProcessor.WsPublisherAdr(Application, Context, ticket);
        }

        /// <summary>
        /// Rights come back as a DataTable, with any error in ErrorText.
        /// </summary>
        [WebMethod]
        public DataTable WsGetCurrentUserRights(string ticket, out string ErrorText)
        {
            return GWsDmsProcessor.WsGetCurrentUserRights(Application, Context, ticket, out ErrorText);
        }

        /// <summary>
        /// FileSize is a long, so sizes beyond the int range can be announced.
        /// </summary>
        [WebMethod]
        public bool WsUploadStart(string ticket, string aPathName, string FileName, long FileSize, bool CanOverWrite, out string ErrorText)
        {
            return GWsDmsProcessor.WsUploadStart(Application, Context, ticket, aPathName, FileName, FileSize, CanOverWrite, out ErrorText);
        }

        /// <summary>
        /// Passes only the request Context: no ticket and no Application state.
        /// </summary>
        [WebMethod]
        public string LoggedUserName()
        {
            return GWsDmsProcessor.LoggedUserName(Context);
        }

        /// <summary>
        /// The chunk arrives as byte[], which ASMX carries as base64 text, about a third larger
        /// than the raw bytes.
        /// </summary>
        [WebMethod]
        public bool WsUploadNext(string ticket, byte[] data, out string ErrorText)
        {
            return GWsDmsProcessor.WsUploadNext(Application, Context, ticket, data, out ErrorText);
        }

        /// <summary>
        /// CreatedTime and ModifiedTime are passed on exactly as the client sent them.
        /// </summary>
        [WebMethod]
        public bool WsUploadFinish(string ticket, DateTime CreatedTime, DateTime ModifiedTime, out string ErrorText)
        {
            return GWsDmsProcessor.WsUploadFinish(Application, Context, ticket, CreatedTime, ModifiedTime, out ErrorText);
        }

        /// <summary>
        /// Same inputs as WsUploadFinish, with crcstr returned as an extra out parameter.
        /// </summary>
        [WebMethod]
        public bool WsUploadFinishCRC(string ticket, DateTime CreatedTime, DateTime ModifiedTime, out string crcstr, out string ErrorText)
        {
            return GWsDmsProcessor.WsUploadFinishCRC(Application, Context, ticket, CreatedTime, ModifiedTime, out crcstr, out ErrorText);
        }

        /// <summary>
        /// Carries in one call the inputs of WsUploadStart, one WsUploadNext chunk and
        /// WsUploadFinishCRC, so the whole file travels in a single data array and a single SOAP
        /// message.
        /// </summary>
        [WebMethod]
        public bool WsCompleteUploadCRC(string ticket, string PathName, string FileName, long FileSize, bool CanOverWrite, DateTime CreatedTime, DateTime ModifiedTime, byte[] data, out string CRC, out string ErrorText)
        {
            return GWsDmsProcessor.WsCompleteUploadCRC(Application, Context, ticket, PathName, FileName, FileSize, CanOverWrite, CreatedTime, ModifiedTime, data, out CRC, out ErrorText);
        }

        /// <summary>
        /// Size is an out parameter here and is returned before any data is sent.
        /// </summary>
        [WebMethod]
        public bool WsAppendDataInit(string ticket, string PathName, string FileName, out long Size, out string ErrorText)
        {
            return GWsDmsProcessor.WsAppendDataInit(Application, Context, ticket, PathName, FileName, out Size, out ErrorText);
        }

        [WebMethod]
        public bool WsAppendDataNext(string ticket, byte[] data, out long Size, out string ErrorText)
        {
            return GWsDmsProcessor.WsAppendDataNext(Application, Context, ticket, data, out Size, out ErrorText);
        }

        /// <summary>
        /// The client sends its own localSize and gets serverSize and strCRC back in the same
        /// response.
        /// </summary>
        [WebMethod]
        public bool WsAppendDataNextCRC(string ticket, byte[] data, long localSize, out long serverSize, out string strCRC, out string ErrorText)
        {
            return GWsDmsProcessor.WsAppendDataNextCRC(Application, Context, ticket, data, localSize, out serverSize, out strCRC, out ErrorText);
        }

        [WebMethod]
        public bool WsGetDataInit(string ticket, string PathName, string FileName, out long Size, out string ErrorText)
        {
            return GWsDmsProcessor.WsGetDataInit(Application, Context, ticket, PathName, FileName, out Size, out ErrorText);
        }

        /// <summary>
        /// The client names the read position on every call, unlike WsDownloadNext, which takes no
        /// position.
        /// </summary>
        [WebMethod]
        public bool WsGetDataNext(string ticket, long position, out byte[] data, out string ErrorText)
        {
            return GWsDmsProcessor.WsGetDataNext(Application, Context, ticket, position, out data, out ErrorText);
        }

        [WebMethod]
        public bool WsDownloadStart(string ticket, string PathName, string FileName, out string ErrorText)
        {
            return GWsDmsProcessor.WsDownloadStart(Application, Context, ticket, PathName, FileName, out ErrorText);
        }

        /// <summary>
        /// Takes no position; LastData comes back beside each data chunk.
        /// </summary>
        [WebMethod]
        public bool WsDownloadNext(string ticket, out byte[] data, out bool LastData, out string ErrorText)
        {
            return GWsDmsProcessor.WsDownloadNext(Application, Context, ticket, out data, out LastData, out ErrorText);
        }

        /// <summary>
        /// Returns the whole file in one byte array, so its size is bounded by what one SOAP
        /// response can carry.
        /// </summary>
        [WebMethod]
        public bool WsDownloadFull(string ticket, out byte[] data, out string ErrorText)
        {
            return GWsDmsProcessor.WsDownloadFull(Application, Context, ticket, out data, out ErrorText);
        }

        [WebMethod]
        public bool WsDeleteFile(string ticket, string PathName, string FileName, out string ErrorText)
        {
            return GWsDmsProcessor.WsDeleteFile(Application, Context, ticket, PathName, FileName, out ErrorText);
        }

        [WebMethod]
        public bool WsRenameFile(string ticket, string PathName, string FileName, string NewFileName, out string ErrorText)
        {
            return GWsDmsProcessor.WsRenameFile(Application, Context, ticket, PathName, FileName, NewFileName, out ErrorText);
        }

        [WebMethod]
        public bool WsCopyFile(string ticket, string SrcPathName, string SrcFileName, string DestPathName, string DestFileName, bool CanOverWrite, bool DeleteSource, out string ErrorText)
        {
            return GWsDmsProcessor.WsCopyFile(Application, Context, ticket, SrcPathName, SrcFileName, DestPathName, DestFileName, CanOverWrite, DeleteSource, out ErrorText);
        }

        [WebMethod]
        public bool WsDirList(string ticket, string PathName, out string[] Dirs, out string ErrorText)
        {
            return GWsDmsProcessor.WsDirList(Application, Context, ticket, PathName, out Dirs, out ErrorText);
        }

        [WebMethod]
        public bool WsDirTree(string ticket, string PathName, out string[] Dirs, out string ErrorText)
        {
            return GWsDmsProcessor.WsDirTree(Application, Context, ticket, PathName, out Dirs, out ErrorText);
        }

        [WebMethod]
        public bool WsFilesList(string ticket, string PathName, out string[] Files, out string ErrorText)
        {
            return GWsDmsProcessor.WsFilesList(Application, Context, ticket, PathName, out Files, out ErrorText);
        }

        /// <summary>
        /// query is an array of strings; matching files and folders come back in two separate
        /// arrays.
        /// </summary>
        [WebMethod]
        public bool WsFilesFindByMeta(string ticket, string PathName, string[] query, out string[] Files, out string[] Folders, out string ErrorText)
        {
            return GWsDmsProcessor.WsFilesFindByMeta(Application, Context, ticket, PathName, query, out Files, out Folders, out ErrorText);
        }

        /// <summary>
        /// Results come back in four separate out arrays rather than in one record type.
        /// </summary>
        [WebMethod]
        public bool WsFilesListInfo(string ticket, string PathName, out string[] Files, out long[] Sizes, out DateTime[] Created, out DateTime[] LastModif, out string ErrorText)
        {
            return GWsDmsProcessor.WsFilesListInfo(Application, Context, ticket, PathName, out Files, out Sizes, out Created, out LastModif, out ErrorText);
        }

        [WebMethod]
        public bool WsFileExists(string ticket, string PathName, string FileName, out string ErrorText)
        {
            return GWsDmsProcessor.WsFileExists(Application, Context, ticket, PathName, FileName, out ErrorText);
        }

        [WebMethod]
        public bool WsSetTrace(string ticket, bool TraceStatus, out string ErrorText)
        {
            return GWsDmsProcessor.WsSetTrace(Application, Context, ticket, TraceStatus, out ErrorText);
        }

        [WebMethod]
        public bool WsGetTracesList(string ticket, out string[] TraceFiles, out string ErrorText)
        {
            return GWsDmsProcessor.WsGetTracesList(Application, Context, ticket, out TraceFiles, out ErrorText);
        }

        [WebMethod]
        public bool WsDownloadTraceStart(string ticket, string FileName, out string ErrorText)
        {
            return GWsDmsProcessor.WsDownloadTraceStart(Application, Context, ticket, FileName, out ErrorText);
        }

        [WebMethod]
        public bool WsDownloadTraceNext(string ticket, out byte[] data, out bool LastData, out string ErrorText)
        {
            return GWsDmsProcessor.WsDownloadTraceNext(Application, Context, ticket, out data, out LastData, out ErrorText);
        }

        [WebMethod]
        public bool WsFileInfo(string ticket, string PathName, string FileName, out long Size, out DateTime CreatedDate, out DateTime LastModifDate, out string GorCrc, out string ErrorText)
        {
            return GWsDmsProcessor.WsFileInfo(Application, Context, ticket, PathName, FileName, out Size, out CreatedDate, out LastModifDate, out GorCrc, out ErrorText);
        }

        /// <summary>
        /// Unlike the bool-returning methods, the content itself is the return value, and the error
        /// goes through ErrorText.
        /// </summary>
        [WebMethod]
        public byte[] WsFileContent(string ticket, string PathName, string FileName, out string ErrorText)
        {
            return GWsDmsProcessor.WsFileContent(Application, Context, ticket, PathName, FileName, out ErrorText);
        }

        /// <summary>
        /// Takes an extra FilesFilter string compared with WsFilesListInfo and adds a GorCrc array
        /// to the results.
        /// </summary>
        [WebMethod]
        public bool WsFilesInfoList(string ticket, string PathName, string FilesFilter, out string[] Files, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc, out string ErrorText)
        {
            return GWsDmsProcessor.WsFilesInfoList(Application, Context, ticket, PathName, FilesFilter, out Files, out Size, out CreatedDate, out LastModifDate, out GorCrc, out ErrorText);
        }

        /// <summary>
        /// CanRecursiveDelete is passed on as given.
        /// </summary>
        [WebMethod]
        public bool WsDirDelete(string ticket, string PathName, bool CanRecursiveDelete, out string ErrorText)
        {
            return GWsDmsProcessor.WsDirDelete(Application, Context, ticket, PathName, CanRecursiveDelete, out ErrorText);
        }

        [WebMethod]
        public bool WsDirMove(string ticket, string SrcPathName, string DestPathName, out string ErrorText)
        {
            return GWsDmsProcessor.WsDirMove(Application, Context, ticket, SrcPathName, DestPathName, out ErrorText);
        }

        [WebMethod]
        public bool WsGetAllFilesInfo(string ticket, string PathName, bool Recursive, out string[] Files, out string[] Dirs, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc, out string ErrorText)
        {
            return GWsDmsProcessor.WsGetAllFilesInfo(Application, Context, ticket, PathName, Recursive, out Files, out Dirs, out Size, out CreatedDate, out LastModifDate, out GorCrc, out ErrorText);
        }

        [WebMethod]
        public bool WsDirMake(string ticket, string PathName, out string ErrorText)
        {
            return GWsDmsProcessor.WsDirMake(Application, Context, ticket, PathName, out ErrorText);
        }

        /// <summary>
        /// Words go in as an array, unlike WsFullTextExpressionSearch, which takes a single
        /// expression string; both return a DataTable.
        /// </summary>
        [WebMethod]
        public DataTable WsFullTextSearch(string ticket, string PathName, string[] WordsContents, out string ErrorText)
        {
            return GWsDmsProcessor.WsFullTextSearch(Application, Context, ticket, PathName, WordsContents, out ErrorText);
        }

        [WebMethod]
        public DataTable WsFullTextExpressionSearch(string ticket, string PathName, string Expression, out string ErrorText)
        {
            return GWsDmsProcessor.WsFullTextExpressionSearch(Application, Context, ticket, PathName, Expression, out ErrorText);
        }

        /// <summary>
        /// System and custom metadata go in as two separate strings.
        /// </summary>
        [WebMethod]
        public bool WsSetMetadata(string ticket, string PathName, string Filename, string SystemMetadata, string CustomMetadata, out string ErrorText)
        {
            return GWsDmsProcessor.WsSetMetadata(Application, Context, ticket, PathName, Filename, SystemMetadata, CustomMetadata, out ErrorText);
        }

        /// <summary>
        /// Mirror of WsSetMetadata: the same two strings come back through out parameters.
        /// </summary>
        [WebMethod]
        public bool WsGetMetadata(string ticket, string PathName, string Filename, out string SystemMetadata, out string CustomMetadata, out string ErrorText)
        {
            return GWsDmsProcessor.WsGetMetadata(Application, Context, ticket, PathName, Filename, out SystemMetadata, out CustomMetadata, out ErrorText);
        }
    }
    #endregion
}
