/*
 * Exposes the document service's operations as static methods that take the ASP.NET application
 * state, the request context and usually a ticket string. The connect methods create a session
 * through GWsSession and hand back a ticket. Nearly all later calls write trace lines, run
 * GWsSession.ClearOldSessions, look the ticket up with GetSession, check the user's rights flags
 * and the folder path, store the request's parameters on the session object, hand the work to
 * GWsIO or GWsFsSearch and then write the session back with UpdateSession. Multi-step transfers
 * depend on call order, because a start or init call leaves path, name and temporary file on the
 * session for the next and finish calls. Successful changes are usually logged through GLog and
 * announced through GMsgQueue, and refusals come back as false, null or empty results with an out
 * error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Xml.XPath;


using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Telvovio.WsDms.Common;
using Telvovio.Security.Service;
using Telvovio.General;

namespace Telvovio.WsDms.Engine
{
	/// <summary>
	/// implementace web services 
	/// </summary>
	public class GWsDmsProcessor
	{
		
		#region base services

		//Hello service / OK
		public static string WsHello()
		{
			// Needs no ticket and touches no session, so a client can call it before connecting.
			// The reply is a fixed prefix followed by GCurrentConfig.C_VERSION.
			return "Hello-Telvovio.WsDms.Server-" + GCurrentConfig.C_VERSION;
		}

		//Hello service
		public static string WsHelloSession(System.Web.HttpApplicationState Application,string UserName)
		{
			// The text that ClearOldSessions reports is collected here and then dropped, so a
			// problem during that step never reaches the caller.
			string ErrText="";
			GWsSession.ClearOldSessions(Application, out ErrText, false);
			// The string that CreateHelloObject builds for UserName goes back to the caller
			// unchanged.
			return GWsSession.CreateHelloObject(Application, UserName);
		}
		/// <summary>
		/// Builds a session from the client's login data through CreateSessionFromHello and returns
		/// the encrypted ticket as CriptedTicket. sLoginData must not be null, because its Length
		/// is read for the trace before anything else runs. The plain ticket stays local and only
		/// appears in the trace through MaskTicket.
		/// </summary>
		public static bool WsConnectSession(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string sLoginData,out string CriptedTicket, out string ErrText)
		{
			// Each connect call, and WsCreateSmsTicket, opens a new trace block with a separator
			// line and runs DeleteOldFiles on both GTrace and GLog. The per-request methods
			// further down do not call them, so trace and log housekeeping happens only at login
			// time.
			GTrace.WL("------------------------------------------------------------");
			GTrace.WUsrInfo(GTrace.Date + " [WsConnectSession]", "login data len : " + sLoginData.Length.ToString(), Context);
			GTrace.DeleteOldFiles();
			GLog.DeleteOldFiles();
			// The outs get empty values first, so the caller sees defined strings on the failure
			// path too.
			CriptedTicket = string.Empty;
			string Ticket = string.Empty;
			ErrText = string.Empty;
			string sDs;
			string sButext;
			GWsSession.ClearOldSessions(Application, out sButext, false);
			// CreateSessionFromHello's fifth out lands in the local sDs here.
			// WsConnectSessionGetUser passes its UserName out in that same slot and returns it.
			if (GWsSession.CreateSessionFromHello(Application, Context, sLoginData, out CriptedTicket, out Ticket, out sDs,out ErrText))
			{
				GTrace.WL("[WsConnectSession] CONNECTED [" + GTrace.MaskTicket(Ticket) + "]");
				return true;
			}
			else
			{
				GTrace.WL("[WsConnectSession] ERROR " + ErrText);
				return false;
			}
		}
		/// <summary>
		/// Runs the same flow as WsConnectSession and differs only in returning the value from
		/// CreateSessionFromHello's fifth out as UserName. Its trace lines keep the
		/// WsConnectSession label, so the two calls look the same in the trace file.
		/// </summary>
		public static bool WsConnectSessionGetUser(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string sLoginData, out string CriptedTicket, out string UserName ,out string ErrText)
		{
			GTrace.WL("------------------------------------------------------------");
			GTrace.WUsrInfo(GTrace.Date + " [WsConnectSession]", "login data len : " + sLoginData.Length.ToString(), Context);
			GTrace.DeleteOldFiles();
			GLog.DeleteOldFiles();
			CriptedTicket = string.Empty;
			string Ticket = string.Empty;
			ErrText = string.Empty;
			string sBuText;
			GWsSession.ClearOldSessions(Application, out sBuText, false);
			if (GWsSession.CreateSessionFromHello(Application, Context, sLoginData, out CriptedTicket, out Ticket, out UserName, out ErrText))
			{
				GTrace.WL("[WsConnectSession] CONNECTED [" + GTrace.MaskTicket(Ticket) + "]");
				return true;
			}
			else
			{
				GTrace.WL("[WsConnectSession] ERROR " + ErrText);
				return false;
			}
		}
		//connect withresult in SSL
		public static bool WsConnectSessionSSL(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string sDeviceID,out string PlainTicket, out string ErrText)
		{
			// Connects with a device ID alone through CreateSSLSession. The ticket comes back as
			// PlainTicket, with no encrypted form. The device ID goes into the trace in full,
			// while WsConnectSession traces only the length of its login data.
			GTrace.WL("------------------------------------------------------------");
			GTrace.WUsrInfo(GTrace.Date + " [WsConnectSessionSSL]", "login data : " + sDeviceID, Context);
			GTrace.DeleteOldFiles();
			GLog.DeleteOldFiles();
			PlainTicket = string.Empty;
			ErrText = string.Empty;
			string sBuText="";
			GWsSession.ClearOldSessions(Application, out sBuText, false);
			if (GWsSession.CreateSSLSession(Application, Context, sDeviceID, out PlainTicket,out ErrText))
			{
				GTrace.WL("[WsConnectSessionSSL] CONNECTED [" + GTrace.MaskTicket(PlainTicket) + "]");
				return true;
			}
			else
			{
				GTrace.WL("[WsConnectSessionSSL] ERROR " + ErrText);
				return false;
			}
		}

		// login withresult
		public static bool WsConnectPlain(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string sLogin, string sPass, out string Ticket, out string ErrText)
		{
			// Logs in with a name and password through CreateSessionPlain and returns the ticket
			// that CreateSessionPlain produces. ClearOldSessions runs first, and the text it
			// returns is written to the trace.
			GTrace.WL("------------------------------------------------------------");
			GTrace.WUsrInfo(GTrace.Date + "[WsConnectPlain]", "login name : " + sLogin, Context);
			GTrace.DeleteOldFiles();
			GLog.DeleteOldFiles();
			Ticket = string.Empty;
			ErrText = string.Empty;
			GTrace.WL(GTrace.Time + "     - GWsSession.ClearOldSessions");
			string sBuText;
			GWsSession.ClearOldSessions(Application, out sBuText, false);
			GTrace.WL(GTrace.Time + "     - " + sBuText);
			// The password is never traced. Only the length after Trim is written, or <NULL> when
			// it is null, so a password of " abc " shows as Pass.Len.=3. A null login is shown as
			// <NULL>.
			GTrace.WL(GTrace.Time + "     - GWsSession.CreateSessionPlain Login=" + (sLogin==null ? "<NULL>" : sLogin)  + 
				", Pass.Len.=" + (sPass==null ? "<NULL>" : sPass.Trim().Length.ToString()) + ")");
			if (GWsSession.CreateSessionPlain(Application, Context, sLogin, sPass, out Ticket, out ErrText))
			{
				GTrace.WL(GTrace.Time + "\tCONNECT SUCCESS ticket : " + GTrace.MaskTicket(Ticket));
				return true;
			}
			else
			{
				GTrace.WL(GTrace.Time + "\tCONNECT ERROR " + ErrText);
				return false;
			}
		}

		public static bool WsConnectPlainSmsTicket(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string sLogin, string sPass, string sSmsT, out string Ticket, out string ErrText)
		{
			// Works like WsConnectPlain, but the extra sSmsT value goes to
			// CreateSessionPlainSMSTicket together with the login and password. On success or
			// failure it writes its own trace line, without the timestamp prefix that
			// WsConnectPlain uses.
			GTrace.WL("------------------------------------------------------------");
			GTrace.WUsrInfo(GTrace.Date + "[WsConnectPlainSmsTicket]", "login name : " + sLogin, Context);
			GTrace.DeleteOldFiles();
			GLog.DeleteOldFiles();
			Ticket = string.Empty;
			ErrText = string.Empty;
			string sBuText;
			GWsSession.ClearOldSessions(Application, out sBuText, false);

			if (GWsSession.CreateSessionPlainSMSTicket(Application, Context, sLogin, sPass,sSmsT, out Ticket, out ErrText))
			{
				GTrace.WL("\tCONNECT SUCCESS ticket : " + GTrace.MaskTicket(Ticket));
				return true;
			}
			else
			{
				GTrace.WL("\tCONNECT ERROR " + ErrText);
				return false;
			}
		}
		// create sms ticket with result
		public static bool WsCreateSmsTicket(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string sLogin, string sPass, out string ErrText)
		{
			// Calls CreateSMSTicket with the login and password. The ticket it produces is kept in
			// the local sSmsTicket and not returned, so the caller learns only success or failure
			// and the error text.
			GTrace.WL("------------------------------------------------------------");
			GTrace.WUsrInfo(GTrace.Date + "[WsCreateSmsTicket]", "login name : " + sLogin, Context);
			GTrace.DeleteOldFiles();
			GLog.DeleteOldFiles();
			string sBuText;
			GWsSession.ClearOldSessions(Application, out sBuText, false);
			string sSmsTicket;
			ErrText = string.Empty;
			if (GWsSession.CreateSMSTicket(Application, Context, sLogin, sPass, out sSmsTicket, out ErrText))
			{
				GTrace.WL("\tSMS TICKET CREATED AND SENDED");
				return true;
			}
			else
			{
				GTrace.WL("\tSMS TICKET CREATED ERROR " + ErrText);
				return false;
			}
		}
		public static void WsDisconnect(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket)
		{
			// Ends the session for the given ticket with EndSession after ClearOldSessions has
			// run. It returns nothing, so the caller gets no sign of whether the ticket matched a
			// session.
			GTrace.WUsrInfo(GTrace.Date + "[WsDisconnect]", GTrace.MaskTicket(ticket), Context);
			GTrace.WL(GTrace.Time + "         - GWsSession.ClearOldSessions");
			string sBuText;
			GWsSession.ClearOldSessions(Application, out sBuText, false);
			GTrace.WL(GTrace.Time + "         - " + sBuText);
			GTrace.WL(GTrace.Time + "         - GWsSession.EndSession");
			GWsSession.EndSession(Application, ticket);
			GTrace.WL(GTrace.Time + "         - END -");
		}
		public static DataTable WsGetStatus(System.Web.HttpApplicationState Application, System.Web.HttpContext Context)
		{
			// Takes no ticket and returns the table from GetSessionsInfo as it is.
			GTrace.WUsrInfo(GTrace.Date + "[WsGetStatus]", "", Context);
			return GWsSession.GetSessionsInfo(Application);
		}
		public static string WsPublisherAdr(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket)
		{
			// Looks the session up without running ClearOldSessions first, unlike the file methods
			// below. An unknown ticket gives an empty string and no error text. Otherwise the
			// result is MainPublicateService from the session's configuration.
			GTrace.WUsrInfo(GTrace.Date + "[WsPublisherAdr]", "", Context);
			GTrace.WL(GTrace.Time + "    - GWsSession.GetSession");
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			GTrace.WL(GTrace.Time + "    CHECK - SessionData != null");
			if (SessionData != null)
			{
				return SessionData.CurrentConfig.MainPublicateService;
			}
			return "";
		}
		#endregion

		#region files services Pipe methodes

		public static DataTable WsGetCurrentUserRights(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, out string ErrorText)
		{
			// Returns a three-column table with key, caption and value, holding one row per UR_
			// flag of the current user plus that user's UploadOnly flag. It returns null with
			// ErrorText set when the ticket is unknown or the session is upload-only.
			GTrace.WUsrInfo(GTrace.Date + "[WsGetCurrentUserRights]", GTrace.MaskTicket(ticket), Context);
			ErrorText = string.Empty;
			DataTable res = null;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                // This gate reads SessionData.UploadOnly, while the last row of the table reads
                // CurrentConfig.CurrentUser.UploadOnly. These are two separate properties.
                if (!SessionData.UploadOnly)
                {
                    // Row order below is the order the caller receives. ColumnVal is typed bool,
                    // so each row's third value must be a bool flag.
                    res = new DataTable("UsrRyghts");
                    res.Columns.Add("ColumnKey", typeof(string));
                    res.Columns.Add("ColumnCaption", typeof(string));
                    res.Columns.Add("ColumnVal", typeof(bool));
                    res.Rows.Add("Can_DirCreate", "Vytváření adresářů", SessionData.CurrentConfig.CurrentUser.UR_DirCreate);
                    res.Rows.Add("Can_DirDelete", "Mazání adresářů", SessionData.CurrentConfig.CurrentUser.UR_DirDelete);
                    res.Rows.Add("Can_DirMove", "Přesun adresářů", SessionData.CurrentConfig.CurrentUser.UR_DirMove);
                    res.Rows.Add("Can_FileDelete", "Mazání souborů", SessionData.CurrentConfig.CurrentUser.UR_FileDelete);
                    res.Rows.Add("Can_FileDownload", "Stahování souborů", SessionData.CurrentConfig.CurrentUser.UR_FileDownload);
                    res.Rows.Add("Can_FileMove", "Přesun souborů", SessionData.CurrentConfig.CurrentUser.UR_FileMove);
                    res.Rows.Add("Can_FileUpload", "Ukládání souborů", SessionData.CurrentConfig.CurrentUser.UR_FileUpload);
                    res.Rows.Add("UploadOnly", "Povoleno pouze ukládání souborů", SessionData.CurrentConfig.CurrentUser.UploadOnly);
                }
                else
                    ErrorText = "Uživatel nemá oprávnění";
            }
            else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return res;
		}

		// upload start
		public static bool WsUploadStart(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket,string aPathName, string FileName, long FileSize, bool CanOverWrite, out string ErrorText)
		{
            // Holds the folder that is actually used. The branch below sets it either to aPathName
            // or to the user's configured upload directory.
            string PathName = "";

			GTrace.WUsrInfo(GTrace.Date + "[WsUploadStart]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName, "FileSize=" + FileSize.ToString(), "CanOverWrite=" + CanOverWrite.ToString());
			GTrace.WL(GTrace.Time + "    - GWsSession.ClearOldSessions");
			ErrorText = string.Empty;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GTrace.WL(GTrace.Time + "    - " + ErrorText1);
			GTrace.WL(GTrace.Time + "    - GWsSession.GetSession");
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			GTrace.WL(GTrace.Time + "    CHECK - SessionData != null");
			if(SessionData != null)
			{
				GTrace.WL(GTrace.Time + "    - check rights = (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled)");
				// A normal upload needs both the user's UR_FileUpload right and the session's
				// ActiveOperationEnabled flag.
				bool RightsIsOK = (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled);
				GTrace.WL(GTrace.Time + "                   rights = " + RightsIsOK.ToString());
                GTrace.WL(GTrace.Time + "    - check def.upload dir = (SessionData.CurrentConfig.CurrentUser.UploadOnly)&&((SessionData.CurrentConfig.CurrentUser.UploadOnlyDir==null ? false : SessionData.CurrentConfig.CurrentUser.UploadOnlyDir.Trim().Length>0))");
                // Holds only for an UploadOnly user whose UploadOnlyDir is not null and not blank.
                // For example, UploadOnly=true with UploadOnlyDir="  " gives false, because Trim
                // leaves a length of 0.
                bool CheckDefDir = (SessionData.CurrentConfig.CurrentUser.UploadOnly)&&((SessionData.CurrentConfig.CurrentUser.UploadOnlyDir==null ? false : SessionData.CurrentConfig.CurrentUser.UploadOnlyDir.Trim().Length>0));
                GTrace.WL(GTrace.Time + "                   def.d = " + CheckDefDir.ToString());
                if(CheckDefDir)
                {
                    // The literal placeholder @UploadOnlyDir@ is replaced by the user's directory
                    // only when CheckDefDir holds. In every other case, including the placeholder
                    // sent by a user without such a directory, aPathName is used exactly as given.
                    if (aPathName == "@UploadOnlyDir@")
                    {
                        PathName = SessionData.CurrentConfig.CurrentUser.UploadOnlyDir;
                    }
                    else
                    {
                        PathName = aPathName;
                    }
                }
                else
                {
                    PathName = aPathName;
                }
                GTrace.WL(GTrace.Time + "    - if(RightsIsOK || CheckDefDir)");
                // Either the normal upload rights or an upload-only directory lets the request
                // through. An upload-only user with a configured directory can therefore start an
                // upload even when RightsIsOK is false.
                if ((RightsIsOK) || (CheckDefDir))
				{
					GTrace.WL(GTrace.Time + "    - GWsIO.CheckPathName(PathName)");
					// This check, like those in WsCompleteUploadCRC and WsAppendDataInit, passes
					// the user's UploadOnly flag and UploadOnlyDir to CheckPathName. The read,
					// list and delete methods pass false and an empty string.
					if (GWsIO.CheckPathName(PathName, SessionData.CurrentConfig.CurrentUser.UploadOnly, SessionData.CurrentConfig.CurrentUser.UploadOnlyDir))
					{
						GTrace.WL(GTrace.Time + "    - GWsIO.CheckDataLimit(SessionData)");
						// The quota check comes before CreateTempFolder and CreateTempFile are
						// called, so a refused upload never reaches them.
						if (GWsIO.CheckDataLimit(SessionData))
						{
							// CurrentCommandType, the temporary folder and file, the target path
							// and name, the declared size and the overwrite flag are stored here
							// for WsUploadNext and WsUploadFinish. Those calls receive no path or
							// name and read them from the session. UpdateSession then writes the
							// object back under the ticket.
							SessionData.CurrentCommandType = GWsSessionData.CommandType.Upload;
							SessionData.TeporaryFolder = GWsIO.CreateTempFolder();
							// The ticket is passed to CreateTempFile along with the folder it just
							// received.
							SessionData.TeporaryFile = GWsIO.CreateTempFile(SessionData.TeporaryFolder, ticket);
							SessionData.PathName = PathName;
							SessionData.FileName = FileName;
							SessionData.FileSize = FileSize;
							SessionData.CanOverWrite = CanOverWrite;
							GTrace.WL(GTrace.Time + "    - GWsSession.UpdateSession");
							GWsSession.UpdateSession(Application, ticket, SessionData);
							return true;
						}
						else
						{
							GTrace.WL(GTrace.Time + "    - datový limit uživatele by byl překročen");
							ErrorText = "Nelze pokračovat - datový limit uživatele by byl překročen";
							return false;
						}
					}
					else
					{
						GTrace.WL(GTrace.Time + "    - Nepovolený adresář");
						ErrorText = "Nepovolený adresář";
						return false;
					}

				}
				else
				{
					GTrace.WL(GTrace.Time + "    - Operace není povolena");
					ErrorText = "Operace není povolena";
					return false;
				}
			}
			else
			{
				GTrace.WL(GTrace.Time + "    - Není aktivní spojení pro vstupenku");
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
				return false;
			}
		}
		public static string LoggedUserName(System.Web.HttpContext Context)
		{
			// Returns the name of the request's logon identity only when the request is
			// authenticated and LogonUserIdentity is not null, and an empty string otherwise.
			// Context must not be null.
			string sResult = "";
			if ((Context.Request.IsAuthenticated) && (Context.Request.LogonUserIdentity != null))
			{
				sResult = Context.Request.LogonUserIdentity.Name;
			}
			return sResult;
		}

		//upload next
		public static bool WsUploadNext(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket, byte[] data, out string ErrorText)
		{
			// Adds one chunk to the upload that WsUploadStart began. data must not be null,
			// because its Length is traced first. The RightsIsOK and CheckDefDir rule from
			// WsUploadStart is worked out again for every chunk.
			GTrace.WUsrInfo(GTrace.Date + "[WsUploadNext]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("data.Length=" + data.Length.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			GTrace.WL(GTrace.Time + "      - GWsSession.ClearOldSessions");
			string sBuText;
			GWsSession.ClearOldSessions(Application, out sBuText, false);
			GTrace.WL(GTrace.Time + "      - " + sBuText);
			GTrace.WL(GTrace.Time + "      - GWsSession.GetSession");
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			GTrace.WL(GTrace.Time + "      - CHECK (SessionData != null)");
			if (SessionData != null)
			{
                GTrace.WL(GTrace.Time + "    - check rights = (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled)");
                bool RightsIsOK = (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled);
				GTrace.WL(GTrace.Time + "                   rights = " + RightsIsOK.ToString());
                GTrace.WL(GTrace.Time + "    - check def.upload dir = (SessionData.CurrentConfig.CurrentUser.UploadOnly)&&((SessionData.CurrentConfig.CurrentUser.UploadOnlyDir==null ? false : SessionData.CurrentConfig.CurrentUser.UploadOnlyDir.Trim().Length>0))");
                bool CheckDefDir = (SessionData.CurrentConfig.CurrentUser.UploadOnly)&&((SessionData.CurrentConfig.CurrentUser.UploadOnlyDir==null ? false : SessionData.CurrentConfig.CurrentUser.UploadOnlyDir.Trim().Length>0));
                GTrace.WL(GTrace.Time + "                   def.d = " + CheckDefDir.ToString());
                GTrace.WL(GTrace.Time + "    - if(RightsIsOK || CheckDefDir)");
                if ((RightsIsOK)||(CheckDefDir))
				{
					GTrace.WL(GTrace.Time + "      - GWsIO.AddSegmentToFile");
					// The result of AddSegmentToFile becomes the return value. When it is false,
					// ErrorText stays empty, so the caller gets false with no message.
					bResult = GWsIO.AddSegmentToFile(SessionData, data);
					GTrace.WL(GTrace.Time + "      - GWsSession.UpdateSession");
					// The session is written back whether the append worked or not, so any state
					// AddSegmentToFile changed on it is kept under the ticket.
					GWsSession.UpdateSession(Application, ticket, SessionData);
				}
				else
				{
					GTrace.WL(GTrace.Time + "      - Operace není povolena");
					ErrorText = "Operace není povolena";
					bResult = false;
				}
			}
			else
			{
				GTrace.WL(GTrace.Time + "      - Není aktivní spojení pro vstupenku");
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		
		//upload finish
		public static bool WsUploadFinish(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, DateTime CreatedTime, DateTime ModifiedTime, out string ErrorText)
		{
			// Finishes the chunked upload by passing false as the fourth argument to
			// TempFileToDestiny. The same rights rule as WsUploadStart applies. The CRC and folder
			// size that TempFileToDestiny produces stay local.
			GTrace.WUsrInfo(GTrace.Date + "[WsUploadFinish]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("CreatedTime=" + CreatedTime.ToString(), "ModifiedTime=" + ModifiedTime.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			string CRC = "";
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				GTrace.WL(GTrace.Time + "    - check rights = (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled)");
				bool RightsIsOK = (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled);
				GTrace.WL(GTrace.Time + "                   rights = " + RightsIsOK.ToString());
                GTrace.WL(GTrace.Time + "    - check def.upload dir = (SessionData.CurrentConfig.CurrentUser.UploadOnly)&&((SessionData.CurrentConfig.CurrentUser.UploadOnlyDir==null ? false : SessionData.CurrentConfig.CurrentUser.UploadOnlyDir.Trim().Length>0))");
                bool CheckDefDir = (SessionData.CurrentConfig.CurrentUser.UploadOnly)&&((SessionData.CurrentConfig.CurrentUser.UploadOnlyDir==null ? false : SessionData.CurrentConfig.CurrentUser.UploadOnlyDir.Trim().Length>0));
                GTrace.WL(GTrace.Time + "                   def.d = " + CheckDefDir.ToString());
                GTrace.WL(GTrace.Time + "    - if(RightsIsOK || CheckDefDir)");
                if ((RightsIsOK) || (CheckDefDir))
				{
					long _folderSize = 0;
					string _destFileName="";
					// The fourth argument is false here. WsUploadFinishCRC makes the same call
					// with true and returns the CRC string to its caller.
					bResult = GWsIO.TempFileToDestiny(SessionData, CreatedTime, ModifiedTime, false, out _folderSize, out CRC,out _destFileName);
					// The log entry is written whether or not the move succeeded, and it uses the
					// destination name that TempFileToDestiny reported.
					GLog.WUsrInfo("UPLOAD FILE [" + _destFileName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
					if(bResult)
					{
						// The UPLOAD message takes user, path and file name from the session,
						// meaning the values stored by WsUploadStart, and not values passed to
						// this call.
						GMsgQueue.Send(SessionData.CurrentConfig, "UPLOAD", new GMessageParam[] {
							new GMessageParam("UserName", SessionData.UserName),
							new GMessageParam("PathName", SessionData.PathName),
							new GMessageParam("FileName", SessionData.FileName) });
					}
					GWsSession.UpdateSession(Application, ticket, SessionData);
				}
				else
				{
					ErrorText = "Operace není povolena";
					bResult = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}

		//upload finish CRC
		public static bool WsUploadFinishCRC(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, DateTime CreatedTime, DateTime ModifiedTime, out string crcstr, out string ErrorText)
		{
			// Finishes a chunked upload like WsUploadFinish, but passes true to TempFileToDestiny
			// and returns the resulting CRC string as crcstr. crcstr starts empty, so refused
			// calls return an empty string. The gate here is UR_FileUpload together with
			// ActiveOperationEnabled.
			GTrace.WUsrInfo(GTrace.Date + "[WsUploadFinishCRC]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("CreatedTime=" + CreatedTime.ToString(), "ModifiedTime=" + ModifiedTime.ToString());
			crcstr = string.Empty;
			ErrorText = string.Empty;
			bool bResult = false;
			GTrace.WL(GTrace.Time + "     - GWsSession.ClearOldSessions");
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GTrace.WL(GTrace.Time + "     - " + ErrorText1);
			GTrace.WL(GTrace.Time + "     - GWsSession.GetSession");
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			GTrace.WL(GTrace.Time + "     - CHECK (SessionData != null)");
			if (SessionData != null)
			{
                GTrace.WL(GTrace.Time + "     - (SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled)");
                if ((SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled))
                {
					long _folderSize = 0;
					string _destFileName="";
					GTrace.WL(GTrace.Time + "     - GWsIO.TempFileToDestiny");
					// crcstr is filled directly by TempFileToDestiny, so whatever that call leaves
					// in it on failure reaches the caller.
					bResult = GWsIO.TempFileToDestiny(SessionData, CreatedTime, ModifiedTime, true, out _folderSize, out crcstr,out _destFileName);
					if (!bResult) GTrace.WL(GTrace.Time + "     - bResult = false");
					GLog.WUsrInfo("UPLOAD FILE CRC [" + _destFileName+ "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
					if(bResult)
					{
						GTrace.WL(GTrace.Time + "     - GMsgQueue.Send " + SessionData.CurrentConfig.MainMessagingEnabled.ToString());
						GMsgQueue.Send(SessionData.CurrentConfig, "UPLOAD", new GMessageParam[] {
							new GMessageParam("UserName", SessionData.UserName),
							new GMessageParam("PathName", SessionData.PathName),
							new GMessageParam("FileName", SessionData.FileName) });
					}
					else
					{
						GTrace.WL(GTrace.Time + "     - GWsSession.UpdateSession");
						GWsSession.UpdateSession(Application, ticket, SessionData);
					}

				}
				else
				{
					GTrace.WL(GTrace.Time + "     - Operace není povolena");
					ErrorText = "Operace není povolena";
					bResult = false;
				}
			}
			else
			{
				GTrace.WL(GTrace.Time + "     - Není aktivní spojení pro vstupenku");
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}

		public static bool WsCompleteUploadCRC(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, long FileSize, bool CanOverWrite, DateTime CreatedTime, DateTime ModifiedTime, byte[] data, out string CRC, out string ErrorText)
		{
			// Uploads a whole file in one call. The full content arrives in data and goes to
			// DataToDestFile, with no temporary file and no start, next or finish sequence. The
			// path is checked with the user's UploadOnly flag and directory, but the
			// @UploadOnlyDir@ placeholder is not replaced here.
			bool bResult = false;
			GTrace.WUsrInfo(GTrace.Date + "[WsCompleteUploadCRC]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName, "FileSize=" + FileSize.ToString(), "CanOverWrite=" + CanOverWrite.ToString());
			CRC = string.Empty;
			ErrorText = string.Empty;
			string _destFileName="";
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if ((SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled))
				{
					if (GWsIO.CheckPathName(PathName, SessionData.CurrentConfig.CurrentUser.UploadOnly, SessionData.CurrentConfig.CurrentUser.UploadOnlyDir))
					{
						if (GWsIO.CheckDataLimit(SessionData))
						{
							// Path, name and overwrite flag are put on the session before the
							// write, because DataToDestFile receives only the session, the
							// timestamps, a flag and the data.
							SessionData.PathName = PathName;
							SessionData.FileName = FileName;
							SessionData.CanOverWrite = CanOverWrite;
							// The fourth argument is true, as in WsUploadFinishCRC's call to
							// TempFileToDestiny. The CRC comes back through the CRC out, and the
							// destination name is kept only locally.
							bResult = GWsIO.DataToDestFile(SessionData, CreatedTime, ModifiedTime, true, data, out CRC, out _destFileName);
							if(bResult)
							{
								GMsgQueue.Send(SessionData.CurrentConfig, "UPLOAD", new GMessageParam[] {
									new GMessageParam("UserName", SessionData.UserName),
									new GMessageParam("PathName", SessionData.PathName),
									new GMessageParam("FileName", SessionData.FileName) });
							}
							GWsSession.UpdateSession(Application, ticket, SessionData);
						}
						else
						{
							// A quota refusal returns at once and skips UpdateSession. The other
							// refusals fall through to the common return at the end.
							ErrorText = "Nelze pokračovat - datový limit uživatele by byl překročen";
							return false;
						}
					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						bResult = false;
					}

				}
				else
				{
					ErrorText = "Operace není povolena";
					bResult = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
        #endregion
        #region append methods
        // WsAppendDataInit
        public static bool WsAppendDataInit(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, out long Size, out string ErrorText)
        {
            
            // Prepares appending to a file on the server after the same rights, path and quota
            // gates as an upload. Size stays -1 whenever AppendDataToFileInit is not reached.
            // Otherwise it holds the size that AppendDataToFileInit reports.
            GTrace.WUsrInfo(GTrace.Date + "[WsAppendDataInit]", GTrace.MaskTicket(ticket), Context);
            GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
            ErrorText = string.Empty;
            Size = -1;
            bool _result = false;
            string ErrorText1 = "";
            GWsSession.ClearOldSessions(Application, out ErrorText1, false);
            GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
            if (SessionData != null)
            {
                if ((SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled))
                {
                    if (GWsIO.CheckPathName(PathName, SessionData.CurrentConfig.CurrentUser.UploadOnly, SessionData.CurrentConfig.CurrentUser.UploadOnlyDir))
                    {
                        if (GWsIO.CheckDataLimit(SessionData))
                        {
                            // CommandType.UploadData and the path and name stored here are the
                            // context used later by WsAppendDataNext and WsAppendDataNextCRC.
                            // Those calls pass only the session and the chunk to
                            // AppendDataToFileNext.
                            SessionData.CurrentCommandType = GWsSessionData.CommandType.UploadData;
                            SessionData.PathName = PathName;
                            SessionData.FileName = FileName;
                            _result = GWsIO.AppendDataToFileInit(SessionData, out Size);
                            // The log entry is written even when AppendDataToFileInit returns
                            // false.
                            GLog.WUsrInfo("APPEND DATA TO FILE [" + PathName + "] [" + FileName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                            GWsSession.UpdateSession(Application, ticket, SessionData);
                        }
                        else
                        {
                            ErrorText = "Nelze pokračovat - datový limit uživatele by byl překročen";
                            return false;
                        }
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        _result = false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    _result = false;
                }
            }
            else
            {
                ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
            }
            return _result;
        }
        // WsAppendDataNext
        public static bool WsAppendDataNext(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, byte[] data, out long Size, out string ErrorText)
        {
            
            // Appends one chunk to the file chosen by WsAppendDataInit. The target comes from the
            // session, because no path is passed in. The quota is checked before every chunk. Size
            // returns the server-side size that AppendDataToFileNext reports, or -1 if that call
            // is never reached.
            GTrace.WUsrInfo(GTrace.Date + "[WsAppendDataNext]", GTrace.MaskTicket(ticket), Context);
            GTrace.WLPrm("data.Length=" + data.Length.ToString());
            ErrorText = string.Empty;
            Size = -1;
            string destfile;
            bool _result = false;
            string ErrorText1 = "";
            GWsSession.ClearOldSessions(Application, out ErrorText1, false);
            GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
            if (SessionData != null)
            {
                if ((SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled))
                {
                    if (GWsIO.CheckDataLimit(SessionData))
                    {
                        // The destination path that AppendDataToFileNext returns through destfile
                        // is not needed by this variant.
                        _result = GWsIO.AppendDataToFileNext(SessionData, data, out destfile, out Size);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nelze pokračovat - datový limit uživatele by byl překročen";
                        return false;
                    }
                    
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    _result = false;
                }
            }
            else
            {
                ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
            }
            return _result;
        }
        // WsAppendDataNextCRC
        public static bool WsAppendDataNextCRC(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, byte[] data, long localSize, out long serverSize, out string strCRC, out string ErrorText)
        {
            
            // Works like WsAppendDataNext, but the caller also passes localSize. Once the server
            // size reported after this chunk reaches localSize, strCRC returns FileSHA1 of the
            // destination file. Before that, strCRC stays empty.
            GTrace.WUsrInfo(GTrace.Date + "[WsAppendDataNextCRC]", GTrace.MaskTicket(ticket), Context);
            GTrace.WLPrm("data.Length=" + data.Length.ToString());
            ErrorText = string.Empty;
            serverSize = -1;
            strCRC = "";
            string ErrorText1 = "";
            string destfile;
            bool _result = false;
            GWsSession.ClearOldSessions(Application, out ErrorText1, false);
            GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
            if (SessionData != null)
            {
                if ((SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled))
                {
                    if (GWsIO.CheckDataLimit(SessionData))
                    {
                        _result = GWsIO.AppendDataToFileNext(SessionData, data, out destfile, out serverSize);
                        // Example: with localSize 10000000, a call that leaves serverSize at
                        // 8000000 returns an empty strCRC. The call that brings it to 10000000
                        // returns the hash, so the client can compare it with its own copy.
                        if(serverSize >= localSize)
                            strCRC =  GWsdmsCommon.FileSHA1(destfile);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nelze pokračovat - datový limit uživatele by byl překročen";
                        return false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    _result = false;
                }
            }
            else
            {
                ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
            }
            return _result;
        }
        #endregion
        #region download methodes

        //download start
        public static bool WsGetDataInit(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, out long Size, out string ErrorText)
		{
			// Prepares reads by position. CheckPathName runs before the upload-only test, so a bad
			// path reports the folder error even for an upload-only session. After the path and
			// name are stored, GetDataInit reports Size, which stays -1 on every refusal.
			GTrace.WUsrInfo(GTrace.Date + "[WsGetDataInit]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
			ErrorText = string.Empty;
			Size = -1;
			bool _result = false;
			string ErrorText1="";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if(GWsIO.CheckPathName(PathName,false,""))
				{
                    if (!SessionData.UploadOnly)
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.GetData;
                        SessionData.PathName = PathName;
                        SessionData.FileName = FileName;
                        _result = GWsIO.GetDataInit(SessionData, out Size);
                        // The log entry is written even when GetDataInit returns false.
                        GLog.WUsrInfo("GET DATA FROM FILE [" + PathName + "] [" + FileName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolená operace";
                        _result = false;
                    }
				}
				else
				{
					ErrorText = "Nepovolený adeeář";
					_result = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return _result;
		}

		//download NEXT
		public static bool WsGetDataNext(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, long position, out byte[] data, out string ErrorText)
		{
			// Returns one chunk read from position, where position comes from the caller each
			// time. This method's trace line has no date prefix, unlike the other entry points.
			GTrace.WUsrInfo("[WsGetDataNext]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("position=" + position.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			data = null;
			string ErrorText1="";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    // ChunkDownloadSize counts in megabytes only from 1 to 20. Any other value,
                    // including 0, negative values or 21 and above, gives 2097152 bytes. For
                    // example, a setting of 5 gives 5*1024*1024 = 5242880 bytes.
                    int _nChunk = SessionData.CurrentConfig.ChunkDownloadSize;
                    if ((_nChunk > 0) && (_nChunk < 21))
                    {
                        _nChunk = _nChunk * 1024 * 1024;
                    }
                    else
                        _nChunk = 2097152;

                    bResult = GWsIO.GetDataNext(SessionData, position, _nChunk, out data);
                    GWsSession.UpdateSession(Application, ticket, SessionData);
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                }
            }
            else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}

		public static bool WsDownloadStart(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, out string ErrorText)
		{
			// Starts a sequential download. It stores path, name, a new temporary folder and file,
			// and resets DownloadSegment to 0. Nothing is read here. WsDownloadNext and
			// WsDownloadFull receive no path or name and work from what is stored here.
			bool bResult = false;
			GTrace.WUsrInfo(GTrace.Date + "[WsDownloadStart]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
			ErrorText = string.Empty;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.Download;
                        SessionData.TeporaryFolder = GWsIO.CreateTempFolder();
                        SessionData.TeporaryFile = GWsIO.CreateTempFile(SessionData.TeporaryFolder, ticket);
                        SessionData.PathName = PathName;
                        SessionData.FileName = FileName;
                        SessionData.DownloadSegment = 0;
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                        bResult = true;
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    bResult = false;
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
				bResult = false;
			}
			return bResult;
		}
		public static bool WsDownloadNext(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, out byte[] data, out bool LastData, out string ErrorText)
		{
			// Reads the next segment through GetFileSegment, which receives the session by ref and
			// can change it. LastData starts true, so a refused call reports the last segment and
			// a client loop that waits for LastData stops.
			GTrace.WUsrInfo(GTrace.Date + "[WsDownloadNext]", GTrace.MaskTicket(ticket), Context);
			ErrorText = string.Empty;
			data = null;
			LastData = true;
			bool bResult = false;
			string BuErrorText="";
			GWsSession.ClearOldSessions(Application, out BuErrorText, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {

                    string _f;
                    bResult = GWsIO.GetFileSegment(ref SessionData, out data, out LastData, out _f);
                    if (bResult)
                    {
                        // DownloadSegment goes up only after a successful read, so a failed read
                        // leaves the counter where it was.
                        SessionData.DownloadSegment++;
                    }
                    if (LastData)
                    {
                        // The download is logged once, when the last segment is reported, with the
                        // file name that GetFileSegment returned.
                        GLog.WUsrInfo("DOWNLOAD FILE [" + _f + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                    }
                    GWsSession.UpdateSession(Application, ticket, SessionData);
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                }
            }
            else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		
		//download full file
		public static bool WsDownloadFull(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, out byte[] data, out string ErrorText)
		{
			// Returns the whole file in one array through GetFileAll. It uses the PathName and
			// FileName already on the session, such as those stored by WsDownloadStart. It also
			// raises DownloadSegment on success. The log line is written on every call that
			// reaches GetFileAll, including failed ones.
			GTrace.WUsrInfo(GTrace.Date + "[WsDownloadFull]", GTrace.MaskTicket(ticket), Context);
			ErrorText = string.Empty;
			data = null;
			bool bResult = false;
			string BuErrorText="";
			GWsSession.ClearOldSessions(Application, out BuErrorText, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    string _f;
                    bResult = GWsIO.GetFileAll(ref SessionData, out data,out _f);
                    if (bResult)
                    {
                        SessionData.DownloadSegment++;
                    }
                    GLog.WUsrInfo("DOWNLOAD FILE ALL [" + _f + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                    GWsSession.UpdateSession(Application, ticket, SessionData);
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		#endregion

		#region command methodes

		public static bool WsDeleteFile(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, out string ErrorText)
		{
			// Needs UR_FileDelete, ActiveOperationEnabled and a session that is not upload-only,
			// and each of these has its own error text. The folder goes through CheckPathName, and
			// the session carries path and name into GWsIO.DeleteFile.
			GTrace.WUsrInfo(GTrace.Date + "[WsDeleteFile]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (SessionData.CurrentConfig.CurrentUser.UR_FileDelete && SessionData.ActiveOperationEnabled)
                {
                    if (!SessionData.UploadOnly)
                    {
                        if (GWsIO.CheckPathName(PathName, false, ""))
                        {
                            SessionData.CurrentCommandType = GWsSessionData.CommandType.FileDelete;
                            SessionData.PathName = PathName;
                            SessionData.FileName = FileName;
                            long _folderSize = 0;
                            bResult = GWsIO.DeleteFile(ref SessionData, out _folderSize);
                            if (bResult)
                            {
                                GLog.WUsrInfo("DELETE FILE [" + PathName + "] [" + FileName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                            }
                            if (bResult)
                            {
                                // DELETE messages use the keys Path and Filename, while UPLOAD
                                // messages use PathName and FileName. Queue consumers must match
                                // these exact keys.
                                GMsgQueue.Send(SessionData.CurrentConfig, "DELETE", new GMessageParam[] {
                                    new GMessageParam("UserName", SessionData.UserName),
                                    new GMessageParam("Path", PathName),
                                    new GMessageParam("Filename", FileName) });

                            }
                            GWsSession.UpdateSession(Application, ticket, SessionData);
                        }
                        else
                        {
                            ErrorText = "Nepovolený adeeář";
                            bResult = false;
                        }
                    }
                    else
                    {
                        ErrorText = "Nepovolená operace";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    bResult = false;
                }
				
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsRenameFile(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, string NewFileName, out string ErrorText)
		{
			// Renames a file inside one folder. Only the new file name is given, and it is stored
			// as NewFileName, while PathName and FileName describe the current file. The gate is
			// UR_FileMove with ActiveOperationEnabled and a session that is not upload-only.
			GTrace.WUsrInfo(GTrace.Date + "[WsRenameFile]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName, "NewFileName=" + NewFileName);
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (SessionData.CurrentConfig.CurrentUser.UR_FileMove && SessionData.ActiveOperationEnabled && !SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.FileRename;
                        SessionData.PathName = PathName;
                        SessionData.FileName = FileName;
                        SessionData.NewFileName = NewFileName;
                        bResult = GWsIO.RenameFile(ref SessionData);
                        if (bResult)
                        {
                            // The log line joins path and old name with a backslash before showing
                            // the new name.
                            GLog.WUsrInfo("RENAME FILE [" + PathName + "\\" + FileName + "] [" + NewFileName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                        }
                        if (bResult)
                        {
                            GMsgQueue.Send(SessionData.CurrentConfig, "RENAME", new GMessageParam[] {
                                new GMessageParam("UserName", SessionData.UserName),
                                new GMessageParam("Path", PathName),
                                new GMessageParam("Filename", FileName),
                                new GMessageParam("NewFilename", NewFileName) });
                        }
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    bResult = false;
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsCopyFile(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string SrcPathName, string SrcFileName, string DestPathName, string DestFileName, bool CanOverWrite, bool DeleteSource, out string ErrorText)
		{
			// Copies a file from one folder to another. When DeleteSource is true, the flag is
			// stored as DeleteSourceFile for CopyFile. Both folders must pass CheckPathName, and
			// the quota is checked before copying. The rights gate here is UR_DirMove with
			// ActiveOperationEnabled and a session that is not upload-only.
			GTrace.WUsrInfo(GTrace.Date + "[WsCopyFile]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("SrcPathName=" + SrcPathName, "SrcFileName=" + SrcFileName, "DestPathName=" + DestPathName, "DestFileName=" + DestFileName, "CanOverWrite=" + CanOverWrite.ToString(), "DeleteSource=" + DeleteSource.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (SessionData.CurrentConfig.CurrentUser.UR_DirMove && SessionData.ActiveOperationEnabled && !SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(SrcPathName, false, "") && GWsIO.CheckPathName(DestPathName, false, ""))
                    {
                        if (GWsIO.CheckDataLimit(SessionData))
                        {
                            SessionData.CurrentCommandType = GWsSessionData.CommandType.FileCopy;
                            SessionData.PathName = SrcPathName;
                            SessionData.FileName = SrcFileName;
                            SessionData.NewPathName = DestPathName;
                            SessionData.NewFileName = DestFileName;
                            SessionData.CanOverWrite = CanOverWrite;
                            SessionData.DeleteSourceFile = DeleteSource;
                            long _folderSize = 0;
                            bResult = GWsIO.CopyFile(ref SessionData, out _folderSize);
                            if (bResult)
                            {
                                GLog.WUsrInfo("COPY FILE [" + SrcPathName + "\\" + SrcFileName + "] [" + DestPathName + "\\" + DestFileName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                            }
                            if (bResult)
                            {
                                // DeleteSource goes into the COPY message as the text
                                // bool.ToString produces, "True" or "False".
                                GMsgQueue.Send(SessionData.CurrentConfig, "COPY", new GMessageParam[] {
                                new GMessageParam("UserName", SessionData.UserName),
                                new GMessageParam("SrcPath", SrcPathName),
                                new GMessageParam("SrcFilename", SrcFileName),
                                new GMessageParam("DestPathName", DestPathName),
                                new GMessageParam("DestFilename", DestFileName),
                                new GMessageParam("DeleteSource", DeleteSource.ToString()) });
                            }
                            GWsSession.UpdateSession(Application, ticket, SessionData);
                        }
                        else
                        {
                            ErrorText = "Nelze pokračovat - datový limit uživatele by byl překročen";
                            return false;
                        }
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    bResult = false;
                }
				
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
        #endregion

        #region List methodes

        public static bool WsDirList(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, out string[] Dirs, out string ErrorText)
		{
			// Lists the folders under PathName through GWsIO.DirList. Dirs stays null when the
			// ticket is unknown, the session is upload-only or the path is refused.
			GTrace.WUsrInfo(GTrace.Date + "[WsDirList]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			ErrorText = string.Empty;
			Dirs = null;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.DirList;
                        SessionData.PathName = PathName;
                        bResult = GWsIO.DirList(ref SessionData, out Dirs);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    bResult = false;
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsDirTree(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, out string[] Dirs, out string ErrorText)
		{
			// Returns the folder tree under PathName through GWsIO.DirTree. WsFilesFindByMeta uses
			// the same call and treats each returned entry as a path relative to PathName.
			GTrace.WUsrInfo(GTrace.Date + "[WsDirTree]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			ErrorText = string.Empty;
			Dirs = null;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.DirTree;
                        SessionData.PathName = PathName;
                        bResult = GWsIO.DirTree(ref SessionData, out Dirs);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    bResult = false;
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsFilesList(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, out string[] Files, out string ErrorText)
		{
			// Lists the file names in PathName through GWsIO.FilesList, which reads the folder
			// from SessionData.PathName. Files stays null on every refusal.
			GTrace.WUsrInfo(GTrace.Date + "[WsFilesList]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			ErrorText = string.Empty;
			Files = null;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.FilesList;
                        SessionData.PathName = PathName;
                        bResult = GWsIO.FilesList(ref SessionData, out Files);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    bResult = false;
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}


        public static bool WsFilesFindByMeta(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string[] query, out string[] Files, out string[] Folders, out string ErrorText)
        {
            // Searches PathName and every folder that DirTree returns beneath it for files whose
            // metadata satisfies all query clauses. Matches come back as paired arrays, so
            // Folders[i] is the folder of Files[i]. The return value only says whether PathName
            // exists under the user's root folder, not whether anything matched.
            GTrace.WUsrInfo(GTrace.Date + "[WsFilesFindByMeta]", GTrace.MaskTicket(ticket), Context);
            GTrace.WLPrm("PathName=" + PathName);
            GTrace.WLPrm("query=" + (query == null ? null : query.ToString()));
            // Both arrays start empty, not null, so a refused call still hands the caller
            // zero-length arrays.
            Files = new string[0];
            Folders = new string[0];
            ErrorText = string.Empty;
            bool bResult = false;
            string ErrorText1 = "";
            GWsSession.ClearOldSessions(Application, out ErrorText1, false);
            GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
            if (SessionData != null)
            {
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.FileSearchByMeta;
                        SessionData.PathName = PathName;
                        string[] _allDir;
                        GWsIO.DirTree(ref SessionData, out _allDir);
                        // Existence is tested on the user's root path, passed through AddBSlash,
                        // followed by PathName.
                        bResult = Directory.Exists(GWsIO.AddBSlash(SessionData.UserRootPath) + PathName);
                        string[] _fls;
                        // Putting an empty string in front of the DirTree entries makes the loop
                        // visit PathName itself first and then each folder below it.
                        foreach (string onedir in new string[] { "" }.Concat(_allDir)) // slozka PathName sama i vsechny pod ni
                        {
                            // With a blank PathName or an empty entry the two parts are joined
                            // directly. Otherwise AddBSlash is applied to PathName first. For
                            // example, PathName "Docs" with entry "" gives "Docs", PathName ""
                            // with entry "A" gives "A", and PathName "Docs" with entry "Sub" gives
                            // AddBSlash("Docs")+"Sub".
                            string onepath = (PathName.Trim().Length == 0 || onedir.Length == 0) ? PathName + onedir : GWsIO.AddBSlash(PathName) + onedir; // od korene uzivatele
                            // FilesList takes its folder from the session, so PathName is
                            // overwritten on every pass. After the loop it holds the last folder
                            // visited, and that is the value UpdateSession stores.
                            SessionData.PathName = onepath;
                            GWsIO.FilesList(ref SessionData, out _fls);
                            // A folder for which FilesList returns null adds nothing.
                            foreach (string onefile in _fls ?? new string[0]) // chybejici slozka PathName nema seznam
                            {
                                // Each file's check goes through WsGetMetadata, which runs its own
                                // session lookup and rights check per file. A user without
                                // UR_FileDownload therefore gets no match for any non-empty query,
                                // while a null or empty query matches every file without reading
                                // metadata.
                                if (EvaluateQueryMeta(Application, Context, ticket, onepath, onefile, query))
                                {
                                    // Both arrays grow by one on each match, which keeps Folders
                                    // and Files paired index by index.
                                    Array.Resize(ref Folders, Folders.Length + 1);
                                    Array.Resize(ref Files, Files.Length + 1);
                                    Folders[Folders.Length - 1] = onepath;
                                    Files[Files.Length - 1] = onefile;
                                }
                            }
                        }
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    bResult = false;
                }
            }
            else
            {
                ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
            }
            return bResult;
        }

        private static bool EvaluateOneQueryMeta(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string onepath, string onefile, string query)
        {
            // Evaluates one clause of the form "<field> <condition>", split at the first space.
            // For example, "title @IS=Report" has field title and condition "@IS=Report". An empty
            // or blank clause, a field that is not listed below, or a failed metadata read all
            // give false.
            string name = "";
            string category = "";
            string title = "";
            string dmstitle = "";
            string sharedfor = "";
            DateTime created = DateTime.MinValue;
            DateTime modified = DateTime.MinValue;
            string cripted = "";
            string publishingticket = "";
            DateTime publishingto = DateTime.MinValue;
            Dictionary<string, string> custom = new Dictionary<string, string>();
            string errtext = "";
            bool bResult = false;

            if (string.IsNullOrEmpty(query) || (query.Trim().Length == 0))
            {
                bResult = false;
            }
            else
            {
                string sfld = "";
                string sfunct = "";
                int p = query.IndexOf(" ");
                // p > 0 rules out both a clause with no space (-1) and a clause that starts with a
                // space (0), and both of those leave bResult false.
                if (p > 0)
                {
                    sfld = query.Substring(0, p);
                    sfunct = query.Substring(p + 1);
                }
                // Because && short-circuits, the metadata is read only once the clause has both a
                // field and a condition.
                if ((sfld.Length > 0) && (sfunct.Length > 0) && (WsGetMetadata(Application, Context, ticket, onepath, onefile, out name, out category, out title, out dmstitle, out sharedfor, out created, out modified, out cripted, out publishingticket, out publishingto, out custom, out errtext)))
                {
                    // Field names are compared after ToLower, so "Title" and "TITLE" both select
                    // the title field. String fields go to EvalString, and created, modified and
                    // publishingto go to EvalDate.
                    if (sfld.ToLower() == "name")
                    {
                        bResult = EvalString(name, sfunct);
                    }
                    else if (sfld.ToLower() == "category")
                    {
                        bResult = EvalString(category, sfunct);
                    }
                    else if (sfld.ToLower() == "title")
                    {
                        bResult = EvalString(title, sfunct);
                    }
                    else if (sfld.ToLower() == "dmstitle")
                    {
                        bResult = EvalString(dmstitle, sfunct);
                    }
                    else if (sfld.ToLower() == "sharedfor")
                    {
                        bResult = EvalString(sharedfor, sfunct);
                    }
                    else if (sfld.ToLower() == "created")
                    {
                        bResult = EvalDate(created, sfunct);
                    }
                    else if (sfld.ToLower() == "modified")
                    {
                        bResult = EvalDate(modified, sfunct);
                    }
                    else if (sfld.ToLower() == "cripted")
                    {
                        bResult = EvalString(cripted, sfunct);
                    }
                    else if (sfld.ToLower() == "publishingticket")
                    {
                        bResult = EvalString(publishingticket, sfunct);
                    }
                    else if (sfld.ToLower() == "publishingto")
                    {
                        bResult = EvalDate(publishingto, sfunct);
                    }
                }

            }
            return bResult;
        }

        private static bool EvalString(string str, string query)
        {
            // Keywords are matched case-insensitively, but the value after @IS= or @ISNOT= is
            // compared with the field exactly, with case and spaces kept. For example, a field
            // "Report" with "@is=Report" gives true, and with "@IS=report" gives false. query must
            // not be null, and an unknown keyword gives false.
            if (query.ToUpper() == "@ISEMPTY")
            {
                return (string.IsNullOrEmpty(str) || (str.Trim().Length == 0));
            }
            else if (query.ToUpper() == "@ISNOTEMPTY")
            {
                return (!string.IsNullOrEmpty(str) && (str.Trim().Length > 0));
            }
            else if (query.ToUpper().StartsWith("@IS="))
            {
                string strv = query.Substring("@IS=".Length);
                // A blank value makes the condition false, so "@IS=" never matches, not even an
                // empty field. @ISEMPTY is the condition that tests for an empty field.
                if ((string.IsNullOrEmpty(strv)) || (strv.Trim().Length == 0))
                {
                    return false;
                }
                else
                {
                    return (str == strv);
                }
            }
            else if (query.ToUpper().StartsWith("@ISNOT="))
            {
                string strv = query.Substring("@ISNOT=".Length);
                if ((string.IsNullOrEmpty(strv)) || (strv.Trim().Length == 0))
                {
                    return false;
                }
                else
                {
                    return (str != strv);
                }
            }
            return false;
        }
        private static bool EvalDate(DateTime dat, string query)
        {
            try
            {

                // DateTime.MinValue counts as empty. That is the value WsGetMetadata sets before
                // parsing, so a date absent from the metadata is treated as empty here.
                if (query.ToUpper() == "@ISEMPTY")
                {
                    return (dat == DateTime.MinValue);
                }
                else if (query.ToUpper() == "@ISNOTEMPTY")
                {
                    return (dat > DateTime.MinValue);
                }
                else if (query.ToUpper().StartsWith("@IS="))
                {
                    string strv = query.Substring("@IS=".Length);
                    if ((string.IsNullOrEmpty(strv)) || (strv.Trim().Length == 0))
                    {
                        return false;
                    }
                    else
                    {
                        // Convert.ToDateTime parses with the current culture. @IS= compares only
                        // the calendar date parts, so any time of day on the same day matches.
                        DateTime _d1 = Convert.ToDateTime(strv);
                        return (_d1.Date.CompareTo(dat.Date) == 0);
                    }
                }
                else if (query.ToUpper().StartsWith("@ISEARLIER="))
                {
                    string strv = query.Substring("@ISEARLIER=".Length);
                    if ((string.IsNullOrEmpty(strv)) || (strv.Trim().Length == 0))
                    {
                        return false;
                    }
                    else
                    {
                        // Strict comparison of full timestamps. The clause holds when the given
                        // value is later than the field, which means the field is earlier. A field
                        // at 10:00 against a value of 12:00 on the same day gives true, and the
                        // same instant gives false.
                        DateTime _d1 = Convert.ToDateTime(strv);
                        return (_d1.CompareTo(dat) > 0);
                    }
                }
                else if (query.ToUpper().StartsWith("@ISLATER="))
                {
                    string strv = query.Substring("@ISLATER=".Length);
                    if ((string.IsNullOrEmpty(strv)) || (strv.Trim().Length == 0))
                    {
                        return false;
                    }
                    else
                    {
                        // This is the mirror of @ISEARLIER=, holding when the field is strictly
                        // later than the parsed value.
                        DateTime _d1 = Convert.ToDateTime(strv);
                        return (_d1.CompareTo(dat) < 0);
                    }
                }
            }
            catch(Exception)
            {
                // A value that cannot be parsed throws inside the try and turns into false here,
                // so the clause simply fails to match.
                return false;
            }
            return false;
        }
        private static bool EvaluateQueryMeta(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string onepath, string onefile, string[] query)
        {
            // Combines all clauses with AND and starts from true, so a null or empty query array
            // matches.
            bool bResult = true;

            foreach (string oneq in query ?? new string[0]) // bez dotazu vyhovuje kazdy soubor
            {
                bool _r = EvaluateOneQueryMeta(Application, Context, ticket, onepath, onefile, oneq);
                // The non-short-circuit & means every clause is still evaluated, each with its own
                // metadata read, even after an earlier clause has failed.
                bResult =  bResult & _r;
            }

            return bResult;
        }

        //files list info
        public static bool WsFilesListInfo(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, out string[] Files, out long[] Sizes, out DateTime[] Created, out DateTime[] LastModif, out string ErrorText)
		{
			// Returns four paired arrays for the files in PathName, filled by GWsIO.FilesListInfo,
			// which can also set ErrorText itself. It reuses CommandType.FilesList, the same value
			// as WsFilesList and WsFilesInfoList.
			GTrace.WUsrInfo(GTrace.Date + "[WsFilesListInfo]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			ErrorText = string.Empty;
			Files = null;
			Sizes = null;
			Created = null;
			LastModif = null;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if (!SessionData.UploadOnly)
				{
					if(GWsIO.CheckPathName(PathName,false,""))
					{
						SessionData.CurrentCommandType = GWsSessionData.CommandType.FilesList;
						SessionData.PathName = PathName;
						bResult = GWsIO.FilesListInfo(ref SessionData, out Files, out Sizes, out Created, out LastModif, out ErrorText);
						GWsSession.UpdateSession(Application, ticket, SessionData);
					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						bResult = false;
					}
				}
				else
				{
					ErrorText = "Nepovolená operace";
					bResult = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}

        #endregion

        //files exists
        public static bool WsFileExists(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FileName, out string ErrorText)
		{
			// Returns the answer from GWsIO.FileExists. false also comes back for an unknown
			// ticket, an upload-only session or a refused path, but only those cases set
			// ErrorText. An empty ErrorText with false therefore means the file was reported
			// missing.
			GTrace.WUsrInfo(GTrace.Date + "[WsFileExists]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.FileExists;
                        SessionData.PathName = PathName;
                        SessionData.FileName = FileName;
                        bResult = GWsIO.FileExists(ref SessionData);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    bResult = false;
                }
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;

		}

		//traces
		public static bool WsSetTrace(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, bool TraceStatus, out string ErrorText)
		{
			// Any session that is not upload-only may switch tracing.
			// GCurrentConfig.SetTraceOutputEnable is called without any session argument, and the
			// same flag is also stored as MainTraceOut on this session's configuration.
			GTrace.WUsrInfo(GTrace.Date + "[WsSetTrace]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("TraceStatus=" + TraceStatus.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    GCurrentConfig.SetTraceOutputEnable(TraceStatus);
                    SessionData.CurrentConfig.MainTraceOut = TraceStatus;
                    GWsSession.UpdateSession(Application, ticket, SessionData);
                    bResult = true;
                }
                else
				{
					ErrorText = "Nepovolená operace";
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;	
		}
		public static bool WsGetTracesList(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, out string[] TraceFiles, out string ErrorText)
		{
			// Returns the names from GWsIO.GetTraceFiles. No path is involved, so no CheckPathName
			// call is made.
			GTrace.WUsrInfo(GTrace.Date + "[WsGetTracesList]", GTrace.MaskTicket(ticket), Context);
			TraceFiles = null;
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    TraceFiles = GWsIO.GetTraceFiles();
                    GWsSession.UpdateSession(Application, ticket, SessionData);
                    bResult = true;
                }
                else
				{
					ErrorText = "Nepovolená operace";
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;	
		}
		public static bool WsDownloadTraceStart(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket,string FileName, out string ErrorText)
		{
			// Prepares a trace-file download the same way WsDownloadStart does, but with
			// CommandType.DownloadTrace and only a FileName. Like WsDownloadStart, it resets
			// DownloadSegment to 0 for the next calls.
			GTrace.WUsrInfo(GTrace.Date + "[WsDownloadTraceStart]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("FileName=" + FileName);
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    SessionData.CurrentCommandType = GWsSessionData.CommandType.DownloadTrace;
                    SessionData.TeporaryFolder = GWsIO.CreateTempFolder();
                    SessionData.TeporaryFile = GWsIO.CreateTempFile(SessionData.TeporaryFolder, ticket);
                    SessionData.FileName = FileName;
                    SessionData.DownloadSegment = 0;
                    GWsSession.UpdateSession(Application, ticket, SessionData);
                    bResult = true;
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                }
            }
            else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsDownloadTraceNext(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, out byte[] data, out bool LastData, out string ErrorText)
		{
			// Reads the next trace-file segment through GetTraceFileSegment. DownloadSegment goes
			// up on success only, LastData starts true for the refusal paths, and no GLog entry is
			// written, unlike WsDownloadNext.
			GTrace.WUsrInfo(GTrace.Date + "[WsDownloadTraceNext]", GTrace.MaskTicket(ticket), Context);
			ErrorText = string.Empty;
			data = null;
			LastData = true;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (!SessionData.UploadOnly)
                {
                    bResult = GWsIO.GetTraceFileSegment(ref SessionData, out data, out LastData);
                    if (bResult)
                    {
                        SessionData.DownloadSegment++;
                    }
                    GWsSession.UpdateSession(Application, ticket, SessionData);
               
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                }

            }
            else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}

		public static bool WsFileInfo(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket,string PathName,string FileName, out long Size, out DateTime CreatedDate, out DateTime LastModifDate,out string GorCrc, out string ErrorText)
		{
			// Returns size, creation and modification times and the GorCrc string from
			// GWsIO.Fileinfo. On refusal the outs keep their defaults: Size 0, both dates
			// DateTime.MinValue and an empty GorCrc.
			GTrace.WUsrInfo(GTrace.Date + "[WsFileInfo]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
			ErrorText = string.Empty;
			Size = 0;
			CreatedDate = DateTime.MinValue;
			LastModifDate = DateTime.MinValue;
			GorCrc = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if(!SessionData.UploadOnly)
				{
					if (GWsIO.CheckPathName(PathName,false,""))
					{
						SessionData.CurrentCommandType = GWsSessionData.CommandType.Fileinfo;
						SessionData.PathName = PathName;
						SessionData.FileName = FileName;
						bResult = GWsIO.Fileinfo(ref SessionData, out Size, out CreatedDate, out LastModifDate, out GorCrc);
						GWsSession.UpdateSession(Application, ticket, SessionData);

					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						bResult = false;
					}
				}
				else
				{
					ErrorText = "Nepovolená operace";
					bResult = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static byte[]  WsFileContent(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket,string PathName,string FileName, out string ErrorText)
		{
			GTrace.WUsrInfo(GTrace.Date + "[WsFileContent]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FileName=" + FileName);
			// Starts as an empty array, so a refused call returns an empty array rather than null.
			// A caller tells an empty file from a refusal by ErrorText.
			byte[] res = new byte[0];
			ErrorText = string.Empty;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if (!SessionData.UploadOnly)
				{
					if (GWsIO.CheckPathName(PathName,false,""))
					{
						SessionData.CurrentCommandType = GWsSessionData.CommandType.FileContent;
						SessionData.PathName = PathName;
						SessionData.FileName = FileName;
						res = GWsIO.FileContent(ref SessionData);
						GWsSession.UpdateSession(Application, ticket, SessionData);
					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						res = new byte[0];
					}
				}
				else
				{
					ErrorText = "Nepovolená operace";
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return res;
		}
		public static bool WsFilesInfoList(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string FilesFilter, out string[] Files, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc, out string ErrorText)
		{
			// FilesFilter is stored on the session, because FilesInfoList receives only the
			// session and its five outs. The five arrays are paired by index and stay null on
			// refusal.
			GTrace.WUsrInfo(GTrace.Date + "[WsFilesInfoList]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "FilesFilter=" + FilesFilter);
			ErrorText = string.Empty;
			Files = null;
			Size = null;
			CreatedDate = null;
			LastModifDate = null;
			GorCrc = null;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if (!SessionData.UploadOnly)
				{
					if (GWsIO.CheckPathName(PathName,false,""))
					{
						SessionData.CurrentCommandType = GWsSessionData.CommandType.FilesList;
						SessionData.PathName = PathName;
						SessionData.FilesFilter = FilesFilter;
						bResult = GWsIO.FilesInfoList(ref SessionData, out Files, out Size, out CreatedDate, out LastModifDate, out GorCrc);
						GWsSession.UpdateSession(Application, ticket, SessionData);
					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						bResult = false;
					}
				}
				else
				{
					ErrorText = "Nepovolená operace";
					bResult = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsDirDelete(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket,string PathName, bool CanRecursiveDelete,out string ErrorText)
		{
			// Deletes a folder when the user has UR_DirDelete, ActiveOperationEnabled is set and
			// the session is not upload-only. The recursion choice is stored as RecursiveDelete
			// for DirDelete to read from the session.
			GTrace.WUsrInfo(GTrace.Date + "[WsDirDelete]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "CanRecursiveDelete=" + CanRecursiveDelete.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (SessionData.CurrentConfig.CurrentUser.UR_DirDelete && SessionData.ActiveOperationEnabled && !SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.DirDelete;
                        SessionData.PathName = PathName;
                        SessionData.RecursiveDelete = CanRecursiveDelete;
                        long _folderSize = 0;
                        bResult = GWsIO.DirDelete(ref SessionData, out _folderSize);
                        if (bResult)
                        {
                            GLog.WUsrInfo("DELETE DIR [" + PathName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                        }
                        if (bResult)
						{
							// CanRecursiveDelete is sent as "True" or "False", the text
							// bool.ToString produces.
							GMsgQueue.Send(SessionData.CurrentConfig, "DIRDELETE", new GMessageParam[] {
								new GMessageParam("UserName", SessionData.UserName),
								new GMessageParam("PathName", PathName),
								new GMessageParam("CanRecursiveDelete", CanRecursiveDelete.ToString()) });
						}
						GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    bResult = false;
                }
				
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsDirMove(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string SrcPathName,string DestPathName, out string ErrorText)
		{
			// Moves a folder. Both the source and destination paths must pass CheckPathName, they
			// are stored as PathName and NewPathName for DirMove, and the gate is UR_DirMove with
			// ActiveOperationEnabled and a session that is not upload-only.
			GTrace.WUsrInfo(GTrace.Date + "[WsDirMove]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("SrcPathName=" + SrcPathName, "DestPathName=" + DestPathName);
			ErrorText = string.Empty;
			bool bResult = false;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if (SessionData.CurrentConfig.CurrentUser.UR_DirMove && SessionData.ActiveOperationEnabled && !SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(SrcPathName, false, "") && GWsIO.CheckPathName(DestPathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.DirMove;
                        SessionData.PathName = SrcPathName;
                        SessionData.NewPathName = DestPathName;
                        bResult = GWsIO.DirMove(ref SessionData);
                        if (bResult)
                        {
                            GLog.WUsrInfo("MOVE DIR [" + SrcPathName + "] [" + DestPathName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
                        }
                        if (bResult)
						{
							GMsgQueue.Send(SessionData.CurrentConfig, "DIRMOVE", new GMessageParam[] {
								new GMessageParam("UserName", SessionData.UserName),
								new GMessageParam("SrcPathName", SrcPathName),
								new GMessageParam("DestPathName", DestPathName) });
						}
						GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        bResult = false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena";
                    bResult = false;
                }

            }
            else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsGetAllFilesInfo(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, bool Recursive, out string[] Files, out string[] Dirs, out long[] Size, out DateTime[] CreatedDate, out DateTime[] LastModifDate, out string[] GorCrc, out string ErrorText)
		{
			// Recursive goes straight to GetAllFilesInfo as an argument rather than on the
			// session. The six arrays it fills stay null on every refusal.
			GTrace.WUsrInfo(GTrace.Date + "[WsGetAllFilesInfo]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName, "Recursive=" + Recursive.ToString());
			ErrorText = string.Empty;
			bool bResult = false;
			Files = null;
			Dirs = null;
			Size = null;
			CreatedDate = null;
			LastModifDate = null;
			GorCrc = null;
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if (!SessionData.UploadOnly)
				{
					if (GWsIO.CheckPathName(PathName,false,""))
					{
						SessionData.CurrentCommandType = GWsSessionData.CommandType.GetAllFilesInfo;
						SessionData.PathName = PathName;
						bResult = GWsIO.GetAllFilesInfo(ref SessionData, Recursive, out Files, out Dirs, out Size, out CreatedDate, out LastModifDate, out GorCrc);
						GWsSession.UpdateSession(Application, ticket, SessionData);
					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						bResult = false;
					}

				}
				else
				{
					ErrorText = "Nepovolená operace";
					bResult = false;
				}
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static bool WsDirMake(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket,string PathName, out string ErrorText)
		{
			// Creates a folder when the user has UR_DirCreate, ActiveOperationEnabled is set and
			// the session is not upload-only. A false result from DirMake is traced as an existing
			// folder and returns false with an empty ErrorText.
			GTrace.WUsrInfo(GTrace.Date + "[WsDirMake]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			ErrorText = string.Empty;
			bool bResult = false;
			GTrace.WL(GTrace.Time + "     - GWsSession.ClearOldSessions");
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GTrace.WL(GTrace.Time + "     - GWsSession.GetSession");
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				GTrace.WL(GTrace.Time + "     - session found (SessionData.CurrentConfig.CurrentUser.UR_DirCreate) && (SessionData.ActiveOperationEnabled)");
				if ((SessionData.CurrentConfig.CurrentUser.UR_DirCreate)&&(SessionData.ActiveOperationEnabled)&&(!SessionData.UploadOnly))
				{
					GTrace.WL(GTrace.Time + "     - GWsIO.CheckPathName");
					if (GWsIO.CheckPathName(PathName,false,""))
					{
						SessionData.CurrentCommandType = GWsSessionData.CommandType.DirMake;
						SessionData.PathName = PathName;
						GTrace.WL(GTrace.Time + "     - GWsIO.DirMake");
						bResult = GWsIO.DirMake(ref SessionData);
						if(bResult)
						{
							GTrace.WL(GTrace.Time + "     - DIR CREATED[" + PathName + "]");
							GLog.WUsrInfo("DIR CREATED [" + PathName + "]", GTrace.MaskTicket(ticket), Context, SessionData.UserName);
						}
						else
						{
							GTrace.WL(GTrace.Time + "     - DIR exists");
						}
						if (bResult)
						{
							GTrace.WL(GTrace.Time + "     - GMsgQueue.Send - " + SessionData.CurrentConfig.MainMessagingEnabled.ToString());
							// NEWDIR is sent only after DirMake succeeded, with user and path.
							GMsgQueue.Send(SessionData.CurrentConfig, "NEWDIR", new GMessageParam[] {
								new GMessageParam("UserName", SessionData.UserName),
								new GMessageParam("PathName", PathName) });
						}
						GTrace.WL(GTrace.Time + "     - GWsSession.UpdateSession");
						GWsSession.UpdateSession(Application, ticket, SessionData);

					}
					else
					{
						GTrace.WL(GTrace.Time + "     - Nepovolený adeeář");
						ErrorText = "Nepovolený adeeář";
						bResult = false;
					}
				}
				else
				{
					GTrace.WL(GTrace.Time + "     - Operace není povolena");
					ErrorText = "Operace není povolena";
					bResult = false;
				}

			}
			else
			{
				GTrace.WL(GTrace.Time + "     - Není aktivní spojení pro vstupenku");
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
			}
			return bResult;
		}
		public static System.Data.DataTable WsFullTextSearch(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket, string PathName, string[] WordsContents, out string ErrorText)
		{
            // The whole body is wrapped, so any exception, including one from DoSearch, is first
            // traced and then passed on to the caller.
            try
            {

                GTrace.WUsrInfo(GTrace.Date + "[WsFullTextSearch]", GTrace.MaskTicket(ticket), Context);
                GTrace.WLPrm("PathName=" + PathName);
                ErrorText = string.Empty;
                System.Data.DataTable res = null;
                string ErrorText1 = "";
                GWsSession.ClearOldSessions(Application, out ErrorText1, false);
                GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
                if (SessionData != null)
                {
                    if (!SessionData.UploadOnly)
                    {
                        if (GWsIO.CheckPathName(PathName, false, ""))
                        {
                            SessionData.CurrentCommandType = GWsSessionData.CommandType.FsSearch;
                            SessionData.PathName = PathName;
                            // The user's own catalog wins, and only an exactly empty string falls
                            // back to MainCatalog. A catalog made only of spaces is passed on
                            // unchanged.
                            string SearchCatalog = SessionData.CurrentConfig.CurrentUser.SearchCatalog;
                            if (SearchCatalog == string.Empty)
                            {
                                SearchCatalog = SessionData.CurrentConfig.MainCatalog;
                            }
                            GTrace.WL("     Call - DoSearch(ref SessionData, SearchCatalog, WordsContents)");
                            res = GWsFsSearch.DoSearch(ref SessionData, SearchCatalog, WordsContents);
                            GWsSession.UpdateSession(Application, ticket, SessionData);
                        }
                        else
                        {
                            ErrorText = "Nepovolený adeeář";
                            res = null;
                        }
                    }
                    else
                    {
                        ErrorText = "Nepovolená operace";
                        res = null;
                    }
                }
                else
                {
                    ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
                }
                return res;
            }
            catch (Exception ex)
            {
                GTrace.WEx("WsFullTextSearch",ex);
                // throw; without an argument rethrows the same exception and keeps its original
                // stack trace.
                throw;
            }
        }


        public static System.Data.DataTable WsFullTextExpressionSearch(System.Web.HttpApplicationState Application, System.Web.HttpContext Context, string ticket, string PathName, string Expression, out string ErrorText)
        {
            // Uses the same catalog choice as WsFullTextSearch but hands one expression string to
            // DoSearchExpression. This method has no try/catch, so exceptions reach the caller
            // without a GTrace.WEx entry.
            GTrace.WUsrInfo(GTrace.Date + "[WsFullTextExpressionSearch]", GTrace.MaskTicket(ticket), Context);
            GTrace.WLPrm("PathName=" + PathName);
            ErrorText = string.Empty;
            System.Data.DataTable res = null;
            string ErrorText1 = "";
            GWsSession.ClearOldSessions(Application, out ErrorText1, false);
            GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
            if (SessionData != null)
            {
                if (!SessionData.UploadOnly)
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.FsSearch;
                        SessionData.PathName = PathName;
                        string SearchCatalog = SessionData.CurrentConfig.CurrentUser.SearchCatalog;
                        if (SearchCatalog == string.Empty)
                        {
                            SearchCatalog = SessionData.CurrentConfig.MainCatalog;
                        }
                        GTrace.WL("     Call - DoSearch(ref SessionData, SearchCatalog, WordsContents)");
                        res = GWsFsSearch.DoSearchExpression(ref SessionData, SearchCatalog, Expression);
                        GWsSession.UpdateSession(Application, ticket, SessionData);
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        res = null;
                    }
                }
                else
                {
                    ErrorText = "Nepovolená operace";
                    res = null;
                }
            }
            else
            {
                ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
            }
            return res;
        }


        public static bool WsSetMetadata(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket, string PathName, string Filename, string SystemMetadata, string CustomMetadata, out string ErrorText)
		{
			// Writing metadata is gated on UR_FileUpload and ActiveOperationEnabled, the same
			// write rights as uploads. SystemMetadata and CustomMetadata are written to the trace
			// in full.
			ErrorText = "";
			GTrace.WUsrInfo(GTrace.Date + "[WsSetMetadata]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			GTrace.WLPrm("Filename=" + Filename);
			GTrace.WLPrm("SystemMetadata=" + SystemMetadata);
			GTrace.WLPrm("CustomMetadata=" + CustomMetadata);

			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
				if ((SessionData.CurrentConfig.CurrentUser.UR_FileUpload) && (SessionData.ActiveOperationEnabled))
				{
					if (GWsIO.CheckPathName(PathName,false,""))
					{
						// GWsIO.SetMetadata receives only the session, so both metadata strings
						// are stored on it first.
						SessionData.CurrentCommandType = GWsSessionData.CommandType.SetMetadata;
						SessionData.PathName = PathName;
						SessionData.FileName = Filename;
						SessionData.SystemMetadata = SystemMetadata;
						SessionData.CustomMetadata = CustomMetadata;
						if (GWsIO.SetMetadata(ref SessionData))
						{
							// The SETMETADATA message carries both metadata strings in full,
							// together with user, path and file name.
							GMsgQueue.Send(SessionData.CurrentConfig, "SETMETADATA", new GMessageParam[] {
								new GMessageParam("UserName", SessionData.UserName),
								new GMessageParam("PathName", PathName),
								new GMessageParam("Filename", Filename),
								new GMessageParam("SystemMetadata", SystemMetadata),
								new GMessageParam("CustomMetadata", CustomMetadata) });
							return true;
						}
						else
						{
							ErrorText = "Chyba při ukládání metadat.";
							return false;
						}
					}
					else
					{
						ErrorText = "Nepovolený adeeář";
						return false;
					}
				}
				else
				{
					ErrorText = "Operace není povolena.";
					return false;
				}

			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
				return false;
			}
		}
		public static bool WsGetMetadata(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket, string PathName, string Filename, out string name, out string category, out string title, out string dmstitle, out string sharedfor, out DateTime created, out DateTime modified, out string cripted, out string publishingticket, out DateTime publishingto, out Dictionary<string, string> Custom, out string ErrorText)
		{
			// Starting from true means the raw read below always runs, and parsing runs only if
			// that read succeeded.
			bool bResult = true;
			string sysmeta = "";
			string custmeta = "";

			// These defaults, empty strings, DateTime.MinValue and an empty dictionary, are what
			// callers receive on failure. EvalDate's @ISEMPTY tests for DateTime.MinValue.
			name = "";
			category = "";
			title = "";
			dmstitle = "";
			sharedfor = "";
			created = DateTime.MinValue;
			modified = DateTime.MinValue;
			cripted = "";
			publishingticket = "";
			publishingto = DateTime.MinValue;
			Custom = new Dictionary<string,string>();

			ErrorText="";
			// The raw overload does its own session lookup and its own rights and path checks.
			if (bResult) bResult = WsGetMetadata(Application, Context,ticket, PathName, Filename, out sysmeta, out custmeta, out ErrorText);
			// GMetadataXmlFile.ReadMetadata parses the system and custom strings into the ref
			// fields and the Custom dictionary.
			if (bResult) GMetadataXmlFile.ReadMetadata(sysmeta, custmeta, ref name, ref category, ref title, ref dmstitle, ref sharedfor, ref created, ref modified,ref cripted,ref publishingticket,ref publishingto,ref Custom);

			return bResult;
		}

		public static bool WsGetMetadata(System.Web.HttpApplicationState Application, System.Web.HttpContext Context,string ticket, string PathName, string Filename, out string SystemMetadata, out string CustomMetadata, out string ErrorText)
		{
			// Returns the raw system and custom metadata strings. It needs UR_FileDownload,
			// ActiveOperationEnabled and a session that is not upload-only, and both strings stay
			// empty on every failure.
			SystemMetadata = "";
			CustomMetadata = "";
			ErrorText = "";
			GTrace.WUsrInfo(GTrace.Date + "[WsGetMetadata]", GTrace.MaskTicket(ticket), Context);
			GTrace.WLPrm("PathName=" + PathName);
			GTrace.WLPrm("Filename=" + Filename);
			string ErrorText1 = "";
			GWsSession.ClearOldSessions(Application, out ErrorText1, false);
			GWsSessionData SessionData = GWsSession.GetSession(Application, ticket);
			if (SessionData != null)
			{
                if ((SessionData.CurrentConfig.CurrentUser.UR_FileDownload) && (SessionData.ActiveOperationEnabled) && (!SessionData.UploadOnly))
                {
                    if (GWsIO.CheckPathName(PathName, false, ""))
                    {
                        SessionData.CurrentCommandType = GWsSessionData.CommandType.GetMetadata;
                        SessionData.PathName = PathName;
                        SessionData.FileName = Filename;
                        // GWsIO.GetMetadata fills SessionData.SystemMetadata and CustomMetadata,
                        // and those two properties are assigned to the outs only when it reports
                        // success.
                        if (GWsIO.GetMetadata(ref SessionData))
                        {
                            SystemMetadata = SessionData.SystemMetadata;
                            CustomMetadata = SessionData.CustomMetadata;
                            return true;
                        }
                        else
                        {
                            ErrorText = "Chyba při čtení metadat.";
                            return false;
                        }
                    }
                    else
                    {
                        ErrorText = "Nepovolený adeeář";
                        return false;
                    }
                }
                else
                {
                    ErrorText = "Operace není povolena.";
                    return false;
                }
			
			}
			else
			{
				ErrorText = "Není aktivní spojení pro vstupenku : " + ticket;
				return false;
			}
		}

	}
}
