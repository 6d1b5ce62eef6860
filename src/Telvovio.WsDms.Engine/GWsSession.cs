/*
 * Opens, keeps and tears down authenticated web-service sessions in the shared
 * `HttpApplicationState` store, using four login routes: a signed hello exchange, an SSL client
 * certificate, name and password, and name and password plus an SMS ticket. Each `Create…` method
 * runs a chain of checks through a `bOK` flag. The first failing step sets the error text and
 * skips the rest. On success it builds a `GWsSessionData` from a freshly created `GCurrentConfig`
 * and stores it under a key made from the returned ticket. Hello objects and sessions share the
 * store under two key prefixes, and `ClearOldSessions` scans the store and removes those that are
 * too old. Other callers find, update or end a session by passing the same ticket.
 */
using System;
using System.Web;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Telvovio.WsDms.Common;
using Telvovio.Security.Service;
namespace Telvovio.WsDms.Engine
{
    /// <summary>
    /// All members are static and keep no fields of their own. Every piece of state lives in the
    /// `HttpApplicationState` passed in, so callers must hand the same application object to the
    /// create, get, update and end calls.
    /// </summary>
    public class GWsSession
    {
        /// <summary>
        /// Key prefix for stored session objects, joined to the ticket with "|" by
        /// `CreateSessionName`.
        /// </summary>
        public const string C_SESSIONOBJECTNAME = "WsDmsSessionObject";
        /// <summary>
        /// Key prefix for hello objects waiting to be redeemed, joined to the hello string with "|"
        /// by `CreateTmpConTicketName`.
        /// </summary>
        public const string C_TMPCONNECTTICKETNAME = "WsDmsTenpConnectTicket";
        /// <summary>
        /// Certificate-based login in two steps. `Verify` checks `LoginData` against its
        /// certificate and yields a data string. That string must be a hello string earlier
        /// returned by `CreateHelloObject`, because it is looked up under the hello-key prefix. On
        /// success both tickets are returned: `PlainTicket` is the session key, and `CriptedTicket`
        /// is the same random bytes encrypted for the user's certificate.
        /// </summary>
        public static bool CreateSessionFromHello(HttpApplicationState Application, HttpContext HttpCon, string LoginData, out string CriptedTicket, out string PlainTicket, out string Username, out string ErrTextArg)
        {
            CriptedTicket = string.Empty;
            PlainTicket = string.Empty;
            string sErrText = string.Empty;
            bool bOK = true;
            string sVerificaton = string.Empty;
            string sUserName = string.Empty;
            GCertificate UserCert = null;
            string sValidationError = string.Empty;
            GHelloData helloData = null;
            // A new configuration object per call. `DefineUser` later fills its `CurrentUser`, and
            // the session data keeps a reference to it.
            GCurrentConfig gc= GCurrentConfig.Create();
            if (bOK)
            {
                bOK = gc.MainRunning;
                if (!bOK)
                {
                    sErrText = "Služba je dočasně zakázána";
                }
            }
            if (bOK)
            {
                // `sVerificaton` receives the data extracted from the signed login data, and
                // `UserCert` receives the signer's certificate. Both are needed further down.
                bOK = Verify(LoginData, out sVerificaton, out UserCert, out sValidationError);
                if (!bOK)
                {
                    sErrText = sValidationError;
                }
            }
            if (bOK)
            {
                // A missing key or an object of another type both come back as null here, so
                // either case fails with the hello-ticket error.
                helloData = GWsSession.GetHelloData(Application, sVerificaton);
                bOK = helloData != null;
                if (!bOK)
                {
                    sErrText = "Nenalezena vstupenka (HELLO TICKET)";
                }
            }
            if (bOK)
            {
                sUserName = helloData.UserName;
                // A user name of only spaces counts as missing, the same as null.
                bOK = (sUserName != null && sUserName.Trim().Length > 0);
                if (!bOK)
                {
                    sErrText = "Nepodařilo se přečíst jméno uživatele";
                }
            }
            // The hello object may carry the placeholder name "@". In that case the name is taken
            // from the certificate mapping instead, and the emptiness check runs again on the
            // result.
            if (bOK)
            {
                // resolve user by certificate
                if (sUserName== "@")
                {
                    sUserName= GCurrentConfig.GetUserByCert(UserCert);
                }
                bOK = (sUserName != null && sUserName.Trim().Length > 0);
                if (!bOK)
                {
                    sErrText = "Nepodařilo se najít jméno uživatele dle certifikátu";
                }
            }
            if (bOK)
            {
                Username= sUserName;
            }
            else
            {
                Username= "";
            }
            if (bOK)
            {
                // Loads the named user into `gc.CurrentUser`. Every later check reads that
                // property, so this call must come before them.
                GCurrentConfig.DefineUser(gc, sUserName);
            }
            if (bOK)
            {
                // An unknown user (null `CurrentUser`) is let through on purpose at this step.
                // `CheckUser` then rejects it with the unknown-user message, which names the user.
                bOK = gc.CurrentUser == null || !gc.CurrentUser.PlainAuthorizationEnabled; // neznameho uzivatele ohlasi CheckUser
                if (!bOK)
                {
                    sErrText = "Uživatel je nakonfigurován pro napojení jménem a heslem.";
                }
            }
            if (bOK)
            {
                //check user
                string sCheckError = string.Empty;
                // An empty password and a non-null certificate send `CheckUser` down the
                // certificate branch. There it compares the certificate's serial number and
                // thumbprint with the user's configured certificates.
                bOK = GWsSession.CheckUser(Application, sUserName, "", null, UserCert, gc, out sCheckError);
                if (!bOK)
                {
                    sErrText = "Chyba při napojení : " + sCheckError;
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.Running;
                if (!bOK)
                {
                    sErrText = "Uživatel je dočasně zakázán";
                }
            }
            // The session key comes from the plain ticket. The client gets the encrypted copy too,
            // so only a holder of the certificate's private key can recover the key.
            if (bOK)
            {
                string sPlainTicket;
                string sCriptedTicket;
                //generate crytok
                GWsSession.GenerateTicket(UserCert, out sPlainTicket, out sCriptedTicket);

                //create session id
                string sSessionID = GWsSession.CreateSessionName(sPlainTicket);

                // Session settings are copied from the global and per-user configuration at login.
                // Later changes to the configuration do not reach a session that already exists.
                GWsSessionData sessData = new GWsSessionData(gc);
                sessData.UserName = sUserName;
                sessData.UserAddress = HttpCon.Request.UserHostName;
                sessData.WsdmsRootPath = sessData.CurrentConfig.MainRootPath;
                sessData.UserRootPath = sessData.CurrentConfig.CurrentUser.UserRootPath;
                sessData.MetadataPath = sessData.CurrentConfig.MainMetadataRoot;
                sessData.TracePath = sessData.CurrentConfig.MainTracePath;
                sessData.UploadOnly = sessData.CurrentConfig.CurrentUser.UploadOnly;
                sessData.UploadOnlyDir = sessData.CurrentConfig.CurrentUser.UploadOnlyDir;
                sessData.SessionName = sSessionID;
                sessData.ActiveOperationEnabled = sessData.CurrentConfig.MainActiveOperation;

                //save session
                Application.Add(sSessionID, sessData);
                //return data
                CriptedTicket = sCriptedTicket;
                PlainTicket = sPlainTicket;
            }

            ErrTextArg = sErrText;
            return bOK;
        }

        /// <summary>
        /// Login using the certificate that the SSL layer presented with the request. The user is
        /// always resolved from the certificate mapping, with no hello step. Only the plain ticket
        /// is returned. `sDeviceID` is passed through to `VerifySSLCert`.
        /// </summary>
        public static bool CreateSSLSession(HttpApplicationState Application, HttpContext HttpCon, string sDeviceID, out string PlainTicket, out string ErrTextArg)
        {
            PlainTicket = string.Empty;
            string sErrText = string.Empty;
            bool bOK = true;
            string sUserName = string.Empty;
            GCertificate UserCert = null;
            string sValidationError = string.Empty;
            HttpClientCertificate sslCert = null;
            GCurrentConfig gc = GCurrentConfig.Create();

            if (bOK)
            {
                bOK = gc.MainRunning;
                if (!bOK)
                {
                    sErrText = "Služba je dočasně zakázána";
                }
            }
            if (bOK)
            {
                // `IsPresent` is false when the request carried no client certificate. In that
                // case no verification is tried.
                sslCert = HttpCon.Request.ClientCertificate;
                bOK = sslCert.IsPresent;
                if (!bOK)
                {
                    sErrText = "Klientský certifikát protokolu SSL nebyl nalezen";
                }
            }

            if (bOK)
            {
                // Verification also returns the certificate as a `GCertificate`. The user lookup
                // and `CheckUser` both use that value.
                bOK = VerifySSLCert(sslCert, sDeviceID, out UserCert, out sValidationError);
                if (!bOK)
                {
                    sErrText = sValidationError;
                }
            }

            if (bOK)
            {
                // resolve user by certificate
                sUserName = GCurrentConfig.GetUserByCert(UserCert);
                bOK = (sUserName != null && sUserName.Trim().Length > 0);
                if (!bOK)
                {
                    sErrText = "Nepodařilo se najít jméno uživatele dle certifikátu";
                }
            }

            if (bOK)
            {
                GCurrentConfig.DefineUser(gc, sUserName);
            }
            if (bOK)
            {
                // Unlike the hello route, `CurrentUser` is read here with no null test. That is
                // the only difference between the two routes at this step.
                bOK = !gc.CurrentUser.PlainAuthorizationEnabled;
                if (!bOK)
                {
                    sErrText = "Uživatel je nakonfigurován pro napojení jménem a heslem.";
                }
            }
            if (bOK)
            {
                //check user
                string sCheckError = string.Empty;
                // As in the hello route, the certificate branch of `CheckUser` matches this
                // certificate against the user's configured certificates.
                bOK = GWsSession.CheckUser(Application, sUserName, "", null, UserCert, gc, out sCheckError);
                if (!bOK)
                {
                    sErrText = "Chyba při napojení : " + sCheckError;
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.Running;
                if (!bOK)
                {
                    sErrText = "Uživatel je dočasně zakázán";
                }
            }
            if (bOK)
            {
                string sPlainTicket;
                string sCriptedTicket;
                //generate crytok
                GWsSession.GenerateTicket(UserCert, out sPlainTicket, out sCriptedTicket);

                //create session id
                string sSessionID = GWsSession.CreateSessionName(sPlainTicket);

                GWsSessionData sessData = new GWsSessionData(gc);
                sessData.UserName = sUserName;
                sessData.UserAddress = HttpCon.Request.UserHostName;
                sessData.WsdmsRootPath = sessData.CurrentConfig.MainRootPath;
                sessData.UserRootPath = sessData.CurrentConfig.CurrentUser.UserRootPath;
                sessData.MetadataPath = sessData.CurrentConfig.MainMetadataRoot;
                sessData.TracePath = sessData.CurrentConfig.MainTracePath;
                sessData.UploadOnly = sessData.CurrentConfig.CurrentUser.UploadOnly;
                sessData.UploadOnlyDir = sessData.CurrentConfig.CurrentUser.UploadOnlyDir;
                sessData.SessionName = sSessionID;
                sessData.ActiveOperationEnabled = sessData.CurrentConfig.MainActiveOperation;

                //save session
                Application.Add(sSessionID, sessData);

                //return data
                PlainTicket = sPlainTicket;
            }

            ErrTextArg = sErrText;
            return bOK;
        }

        /// <summary>
        /// Name-and-password login for users who have plain authorization and no SMS requirement.
        /// The ticket is a new GUID string, for example "3f2a…-…", and it also serves as the
        /// session key through `CreateSessionName`.
        /// </summary>
        public static bool CreateSessionPlain(HttpApplicationState Application, HttpContext HttpCon, string sLogin, string sPass, out string Ticket, out string ErrText)
        {
            bool bOK = true;
            Ticket = string.Empty;
            ErrText = string.Empty;

            GCurrentConfig gc = GCurrentConfig.Create();
            if (bOK)
            {
                bOK = gc.MainRunning;
                if (!bOK)
                {
                    ErrText = "Služba je dočasně zakázána";
                }
            }
            if (bOK)
            {
                // The user is loaded before the password check. `CheckUser` then compares the
                // stored password with `sPass`, and fails for an empty or whitespace-only
                // password.
                GCurrentConfig.DefineUser(gc, sLogin);
            }
            if (bOK)
            {
                //check user
                string sCheckErr = string.Empty;
                bOK = GWsSession.CheckUser(Application, sLogin, sPass, null, null, gc, out sCheckErr);
                if (!bOK)
                {
                    ErrText = "Chyba při napojení : " + sCheckErr;
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.Running;
                if (!bOK)
                {
                    ErrText = "Uživatel je dočasně zakázán";
                }
            }
            if (bOK)
            {
                // The authorization mode is checked after the credentials. A certificate-only user
                // with a correct password still gets the certificate-mode error instead of a
                // session.
                bOK = gc.CurrentUser.PlainAuthorizationEnabled;
                if (!bOK)
                {
                    ErrText = "Uživatel je nakonfigurován pro napojení certifikátem.";
                }
            }
            if (bOK)
            {
                // Users flagged for SMS are refused here. They must use `CreateSMSTicket` and then
                // `CreateSessionPlainSMSTicket`.
                bOK = !gc.CurrentUser.UseSMS;
                if (!bOK)
                {
                    ErrText = "Uživatel je nakonfigurován pro napojení SMS vstupenkou.";
                }
            }       
            if (bOK)
            {
                // No encryption step is used for this route. The GUID is the plain ticket returned
                // to the caller.
                string sTicket = Guid.NewGuid().ToString();
                //create session id
                string sSessionID = GWsSession.CreateSessionName(sTicket);

                GWsSessionData sessData = new GWsSessionData(gc);
                sessData.UserName = sLogin;
                sessData.UserAddress = HttpCon.Request.UserHostName;
                sessData.WsdmsRootPath = sessData.CurrentConfig.MainRootPath;
                sessData.UserRootPath = gc.CurrentUser.UserRootPath;
                sessData.MetadataPath = gc.MainMetadataRoot;
                sessData.TracePath = gc.MainTracePath;
                sessData.UploadOnly = gc.CurrentUser.UploadOnly;
                sessData.UploadOnlyDir = gc.CurrentUser.UploadOnlyDir;
                sessData.SessionName = sSessionID;
                sessData.ActiveOperationEnabled = gc.MainActiveOperation;

                //save session
                Application.Add(sSessionID, sessData);

                //return data
                Ticket = sTicket;
            }

            return bOK;
        }

        /// <summary>
        /// Second step of SMS login. The caller supplies name, password and the ticket received by
        /// SMS. The session is created only for a user who has both plain authorization and SMS
        /// enabled.
        /// </summary>
        public static bool CreateSessionPlainSMSTicket(HttpApplicationState Application, HttpContext HttpCon, string sLogin, string sPass, string SMSTicket, out string Ticket, out string ErrText)
        {
            bool bOK = true;
            Ticket = string.Empty;
            ErrText = string.Empty;

            GCurrentConfig gc = GCurrentConfig.Create();
            if (bOK)
            {
                bOK = gc.MainRunning;
                if (!bOK)
                {
                    ErrText = "Služba je dočasně zakázána";
                }
            }
            if (bOK)
            {
                // An empty ticket is rejected here. Passing it on to `CheckUser` would skip the
                // SMS comparison and behave like a plain login.
                bOK = (SMSTicket != null && SMSTicket.Trim().Length > 0);
                if (!bOK)
                {
                    ErrText = "Není zadána SMS vstupenka";
                }
            }
            if (bOK)
            {
                GCurrentConfig.DefineUser(gc, sLogin);
            }
            if (bOK)
            {
                //check user
                string sCheckErr = string.Empty;
                // A non-empty `SMSTicket` makes `CheckUser` compare it with the stored ticket and
                // apply the three-hour age limit after the password matches.
                bOK = GWsSession.CheckUser(Application, sLogin, sPass, SMSTicket, null, gc, out sCheckErr);
                if (!bOK)
                {
                    ErrText = "Chyba při napojení : " + sCheckErr;
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.Running;
                if (!bOK)
                {
                    ErrText = "Uživatel je dočasně zakázán";
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.PlainAuthorizationEnabled;
                if (!bOK)
                {
                    ErrText = "Uživatel je nakonfigurován pro napojení certifikátem.";
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.UseSMS;
                if (!bOK)
                {
                    ErrText = "Uživatel není nakonfigurován pro napojení SMS vstupenkou.";
                }
            }

            if (bOK)
            {
                // The SMS ticket only gates the login. The session itself is keyed by a new GUID,
                // as in `CreateSessionPlain`.
                string sTicket = Guid.NewGuid().ToString();
                //create session id
                string sSessionID = GWsSession.CreateSessionName(sTicket);

                GWsSessionData sessData = new GWsSessionData(gc);
                sessData.UserName = sLogin;
                sessData.UserAddress = HttpCon.Request.UserHostName;
                sessData.WsdmsRootPath = sessData.CurrentConfig.MainRootPath;
                sessData.UserRootPath = gc.CurrentUser.UserRootPath;
                sessData.MetadataPath = gc.MainMetadataRoot;
                sessData.TracePath = gc.MainTracePath;
                sessData.UploadOnly = gc.CurrentUser.UploadOnly;
                sessData.UploadOnlyDir = gc.CurrentUser.UploadOnlyDir;
                sessData.SessionName = sSessionID;
                sessData.ActiveOperationEnabled = gc.MainActiveOperation;

                //save session
                Application.Add(sSessionID, sessData);

                //return data
                Ticket = sTicket;
            }

            return bOK;
        }

        /// <summary>
        /// First step of SMS login. It checks name and password, makes a six-character ticket,
        /// sends it by SMS, and saves it with its creation time in the per-user settings.
        /// `CheckUser` later compares against those settings. If sending fails after a ticket was
        /// made, the stored ticket is blanked so it cannot be used.
        /// </summary>
        public static bool CreateSMSTicket(HttpApplicationState Application, HttpContext HttpCon, string sLogin, string sPass, out string SMSTicket, out string ErrText)
        {
            bool bOK = true;
            SMSTicket= string.Empty;
            ErrText = string.Empty;

            GCurrentConfig gc = GCurrentConfig.Create();
            if (bOK)
            {
                bOK = gc.MainRunning;
                if (!bOK)
                {
                    ErrText = "Služba je dočasně zakázána";
                }
            }
            if (bOK)
            {
                GCurrentConfig.DefineUser(gc, sLogin);
            }
            if (bOK)
            {
                //check user
                string sCheckErr = string.Empty;
                bOK = GWsSession.CheckUser(Application, sLogin, sPass, null, null, gc, out sCheckErr);
                if (!bOK)
                {
                    ErrText = "Chyba : " + sCheckErr;
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.Running;
                if (!bOK)
                {
                    ErrText = "Uživatel je dočasně zakázán";
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.PlainAuthorizationEnabled;
                if (!bOK)
                {
                    ErrText = "Uživatel je nakonfigurován pro napojení certifikátem.";
                }
            }
            if (bOK)
            {
                bOK = gc.CurrentUser.UseSMS;
                if (!bOK)
                {
                    ErrText = "Uživatel není nakonfigurován pro napojení SMS vstupenkou.";
                }
            }

            if (bOK)
            {
                // With `doSave` true, the ticket and timestamp are already written once through
                // `GWsdmsCommon.SetParamForUser`. The block below writes them again through
                // `GMainWsdmsConfig`.
                SMSTicket = GenerateSMSTicket(sLogin, true);

                // odeslat SMS
                bOK = SendSMSTicket(sLogin, SMSTicket, gc, out ErrText);
            }

            // Created even when an earlier check failed. `SaveDocument` at the end is therefore
            // called on every path.
            GMainWsdmsConfig cfg = new GMainWsdmsConfig();
            if (bOK)
            {
                // The timestamp is stored at minute precision, the same "dd.MM.yyyy HH:mm" format
                // that `CheckUser` parses back.
                cfg.Save(sLogin, "SMSTicket", SMSTicket);
                string sDateTimeCreated = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                cfg.Save(sLogin, "SMSTicketCreated", sDateTimeCreated);
            }
            else if (SMSTicket.Length > 0) // vstupenka vytvorena, ale neodeslana
            {
                // Reached only when a ticket was made but the SMS send failed. The stored ticket
                // becomes empty, so `CheckUser` answers that no SMS ticket is prepared.
                SMSTicket = "";
                //vynuluj data
                cfg.Save(sLogin, "SMSTicket", SMSTicket);
                // `DateTime.MinValue` is stored as "01.01.0001 00:00". Any later age check on it
                // would exceed the three-hour limit.
                DateTime dt = DateTime.MinValue;
                string sDateTimeCreated = dt.ToString("dd.MM.yyyy HH:mm");
                cfg.Save(sLogin, "SMSTicketCreated", sDateTimeCreated);
            }
            cfg.SaveDocument();

            return bOK;
        }

        /// <summary>
        /// Sends `SMSTicket` to the current user's phone through the configured SMTP server, using
        /// `GSMSSupport`. The host, phone and operator must be non-blank, and the operator must be
        /// "O2" in any letter case. A send exception is turned into `false` plus a message instead
        /// of being thrown.
        /// </summary>
        public static bool SendSMSTicket(string sLogin, string SMSTicket, GCurrentConfig cc, out string sErrText)
        {
            sErrText = "";
            string sHost = cc.MainSMTPServer;
            string sPort = cc.MainSMTPPort;
            string sUser = cc.MainSMTPUser;
            string sPass = cc.MainSMTPPass;
            string sPhone = cc.CurrentUser.TelNumber;
            string sOper = cc.CurrentUser.Operator;

            // The default SMTP port is 25. A port text that cannot be converted, such as "abc",
            // throws and falls back to 25.
            int port = 25;
            try
            {
                port= Convert.ToInt32(sPort);
            }
            catch
            {
                port = 25;
            }
            bool bOK = true;
            if (bOK)
            {
                bOK = (sHost != null && sHost.Trim().Length > 0);
                if (!bOK)
                {
                    sErrText = "Neni definovano jmeno SMTP serveru";
                }
            }
            if (bOK)
            {
                bOK = (sPhone != null && sPhone.Trim().Length > 0);
                if (!bOK)
                {
                    sErrText = "Neni definováno telefoni cislo";
                }
            }
            if (bOK)
            {
                bOK = (sOper != null && sOper.Trim().Length > 0);
                if (!bOK)
                {
                    sErrText = "Neni definován mobilní operátor";
                }
            }
            if (bOK)
            {
                // Comparison ignores surrounding spaces and case, so " o2 " is accepted.
                bOK = sOper.Trim().ToUpper() == "O2";
                if (!bOK)
                {
                    sErrText = "Nepodporovaný mobilní operátor";
                }
            }
            if (bOK)
            {
                try
                {
                    GSMSSupport ss = new GSMSSupport(sHost, port, sUser, sPass);
                    if (sOper.Trim().ToUpper() == "O2")
                    {
                        // The ticket is wrapped in ">>" and "<<", so a ticket "7KQ2MX" arrives as
                        // ">>7KQ2MX<<".
                        ss.Send_O2(sPhone, ">>" + SMSTicket + "<<");
                    }
                }
                catch (Exception ex)
                {
                    bOK = false;
                    sErrText = "Chyba odeslání SMS : " + ex.Message;
                }
            }

            return bOK;
        }

        /// <summary>
        /// True only when a single configured certificate entry matches both the serial number and
        /// the thumbprint. The comparison trims and upper-cases both sides. An empty certificate
        /// list returns false.
        /// </summary>
        private static bool CheckUserCertificate(string username, string certID, string CertTPrint, GCurrentConfig cc)
        {
            bool bOK = false;
            foreach (GCertDef cd in cc.CurrentUser.Certificates)
            {
                if (cd.CertificateID.Trim().ToUpper() == certID.Trim().ToUpper() && cd.CertificateTPrint.Trim().ToUpper() == CertTPrint.Trim().ToUpper())
                {
                    bOK = true;
                    break;
                }
            }
            return bOK;
        }

        /// <summary>
        /// Core credential check for every login route. The user loaded into `cc` must exist and
        /// carry exactly the name `sUser`. A certificate, when given, is matched against the user's
        /// certificate list and the password is ignored. Otherwise a non-blank password must equal
        /// the stored one. If a non-empty SMS ticket is also given, it must match the stored
        /// ticket, ignoring case and spaces, and be at most three hours old.
        /// </summary>
        private static bool CheckUser(HttpApplicationState Application, string sUser, string password, string SMSTicket, GCertificate UserCertificate, GCurrentConfig cc, out string sError)
        {
            string sPswd = string.Empty;

            bool bOK = true;
            sError = string.Empty;
            if (bOK)
            {
                // The name comparison is exact and case-sensitive.
                bOK = (cc.CurrentUser != null && cc.CurrentUser.UserName == sUser);
                if (!bOK)
                {
                    sError = "Neznámý uživatel [user : " + sUser + "]";
                }
            }
            if (bOK)
            {
                // In certificate mode the password and SMS ticket arguments are not looked at.
                if (UserCertificate != null)
                {
                    if (bOK)
                    {
                        bOK = GWsSession.CheckUserCertificate(sUser, UserCertificate.SerialNumber, UserCertificate.Thumbprint, cc);
                        if (!bOK)
                        {
                            sError = "Chybný certifikát uživatele : " + sUser;
                        }
                    }
                }
                else
                {
                    // A password made only of spaces is treated as not filled in. The comparison
                    // that follows uses the untrimmed value.
                    if (password.Trim().Length > 0)
                    {
                        bOK = cc.CurrentUser.UserPassword == password;
                        if (!bOK)
                        {
                            sError = "Chybné heslo";
                        }
                    }
                    else
                    {
                        bOK = false;
                        sError = "Není vyplněno heslo uživatele";
                    }
                    if (bOK)
                    {
                        // SMS validation runs only after the password has matched.
                        if (SMSTicket != null && SMSTicket.Trim().Length > 0)
                        {
                            GMainWsdmsConfig cfg = new GMainWsdmsConfig();
                            string sTicket = cfg.Load(sUser, "SMSTicket", "");
                            string sDateTimeCreated = cfg.Load(sUser, "SMSTicketCreated", "");
                            DateTime DateTimeCreated = DateTime.MinValue;
                            try
                            {
                                // An unreadable or empty timestamp leaves `DateTime.MinValue`. A
                                // matching ticket with no valid creation time is then reported as
                                // stale.
                                DateTimeCreated = DateTime.ParseExact(sDateTimeCreated, "dd.MM.yyyy HH:mm", null);
                            }
                            catch
                            {
                                DateTimeCreated = DateTime.MinValue;
                            }

                            if (sTicket == null || sTicket.Trim().Length == 0)
                            {
                                bOK = false;
                                sError = "Na serveru není připravena SMS vstupenka";
                            }
                            else if (sTicket.Trim().ToUpper() == SMSTicket.Trim().ToUpper())
                            {
                                // The limit is three hours at minute precision. Example: a ticket
                                // created at 10:00 and checked at 13:01 gives 3.016 hours and is
                                // rejected, while one checked at 12:59 passes.
                                if ((DateTime.Now - DateTimeCreated).TotalHours > 3.0)
                                {
                                    bOK = false;
                                    sError = "SMS vstupenka je zastaralá";
                                }
                                else
                                {
                                    bOK = true;
                                }
                            }
                            else
                            {
                                bOK = false;
                                sError = "SMS vstupenka je chybná";
                            }
                        }
                    }
                }
            }
            return bOK;
        }

        /// <summary>
        /// Makes a session ticket from 20 random bytes. `sOriginal` is their Base64 form, 28
        /// characters ending in one "=". `sCripted` is the Base64 of the same bytes encrypted for
        /// `maincert` with `GCrypSupport`.
        /// </summary>
        private static void GenerateTicket(GCertificate maincert, out string sOriginal, out string sCripted)
        {
            sOriginal = string.Empty;
            sCripted = string.Empty;
            byte[] plain = new byte[20];
            // Uses the cryptographic random generator, not `System.Random`, because the ticket
            // alone identifies a session.
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(plain);
            }
            //crypt random bytes
            byte[] crypted;
            int cryptedsize;
            string emsg;
            GCrypSupport gsec = new GCrypSupport(null);
            bool bok = gsec.Encrypt(plain, maincert, GCrypSupport.CryptAlgorithmEnum.Rsa204899, out crypted, out cryptedsize, out emsg);
            // This Base64 string is what `CreateSessionName` turns into the session key.
            sOriginal = Convert.ToBase64String(plain);
            sCripted = Convert.ToBase64String(crypted);
        }

        /// <summary>
        /// Builds a six-character ticket. Each character comes from a table of digits 1–9 and
        /// upper-case letters, indexed by a random 32-bit value modulo 33. With `doSave` true, the
        /// ticket and the current time are also stored as the user's "SMSTicket" and
        /// "SMSTicketCreated" parameters.
        /// </summary>
        private static string GenerateSMSTicket(string sUser, bool doSave)
        {
            string sRS = "";
            string[] smsChars = new string[]{"1","2","3","4","5","6","7","8","9",
                "A","B","C","D","E","F","G","H","I","J","K","L",
                "M","N","O","P","Q","R","S","T","U","V","X","Y","Z" };
            using (RandomNumberGenerator _rnd = RandomNumberGenerator.Create())
            {
                byte[] rndBytes = new byte[4];
                // Runs six times, for i = 1 through 6.
                for (int i = 1; i < 7; i++)
                {
                    _rnd.GetBytes(rndBytes);
                    // The unsigned value keeps the remainder in the range 0–32, so the index is
                    // always valid for the table.
                    int iIndex = (int)(BitConverter.ToUInt32(rndBytes, 0) % 33);
                    sRS += smsChars[iIndex];
                }
            }
            if (doSave)
            {
                Telvovio.WsDms.Common.GWsdmsCommon.SetParamForUser(sUser, "SMSTicket", sRS);
                Telvovio.WsDms.Common.GWsdmsCommon.SetParamForUser(sUser, "SMSTicketCreated", DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
            }
            return sRS;
        }

        /// <summary>
        /// Reads "RevocationFlag" from the global settings (null user). The match is trimmed and
        /// case-insensitive, so " entirechain" gives `EntireChain`. Empty or unknown text gives
        /// `EndCertificateOnly`.
        /// </summary>
        private static X509RevocationFlag GetRevocationFlag()
        {
            GMainWsdmsConfig cm = new GMainWsdmsConfig();
            string sMode = cm.Load(null, "RevocationFlag", "");
            if (sMode.Trim().ToUpper() == "ENDCERTIFICATEONLY")
            {
                return X509RevocationFlag.EndCertificateOnly;
            }
            else if (sMode.Trim().ToUpper() == "ENTIRECHAIN")
            {
                return X509RevocationFlag.EntireChain;
            }
            else if (sMode.Trim().ToUpper() == "EXCLUDEROOT")
            {
                return X509RevocationFlag.ExcludeRoot;
            }
            else
            {
                return X509RevocationFlag.EndCertificateOnly;
            }
        }

        /// <summary>
        /// Reads "RevocationMode" from the global settings in the same way. Empty or unknown text
        /// gives `NoCheck`, so revocation is checked only when "Online" or "Offline" is configured.
        /// </summary>
        private static X509RevocationMode GetRevocationMode()
        {
            GMainWsdmsConfig cm = new GMainWsdmsConfig();
            string sMode = cm.Load(null, "RevocationMode", "");
            if (sMode.Trim().ToUpper() == "NOCHECK")
            {
                return X509RevocationMode.NoCheck;
            }
            else if (sMode.Trim().ToUpper() == "OFFLINE")
            {
                return X509RevocationMode.Offline;
            }
            else if (sMode.Trim().ToUpper() == "ONLINE")
            {
                return X509RevocationMode.Online;
            }
            else
            {
                return X509RevocationMode.NoCheck;
            }
        }

        /// <summary>
        /// Ends the session for `ticket`. It first deletes the session's temporary file if one
        /// exists, then removes the stored object. Removing an unknown ticket does nothing.
        /// </summary>
        public static void EndSession(HttpApplicationState Application, string ticket)
        {
            GWsSessionData sd = GWsSession.GetSession(Application, ticket);
            if (sd != null)
            {
                // `File.Exists` returns false for a null or empty path, so a session without a
                // temporary file needs no special case.
                if (System.IO.File.Exists(sd.TeporaryFile))
                {
                    //remove tmp file
                    System.IO.File.Delete(sd.TeporaryFile);
                }
            }
            Application.Remove(GWsSession.CreateSessionName(ticket));
        }

        public static GWsSessionData GetSession(HttpApplicationState Application, string ticket)
        {
            try
            {
                // The indexer returns null for a missing key, and the cast of null succeeds. An
                // object of another type throws `InvalidCastException`, which is caught, so both
                // cases yield null.
                return (GWsSessionData)Application[GWsSession.CreateSessionName(ticket)];
            }
            catch
            {
                return null;
            }
        }

        public static GHelloData GetHelloData(HttpApplicationState Application, string ticket)
        {
            try
            {
                // Same null-on-missing-or-wrong-type rule as `GetSession`, under the hello-key
                // prefix.
                return (GHelloData)Application[GWsSession.CreateTmpConTicketName(ticket)];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the stored session under the application lock and stamps `LastAccessAt` with
        /// the current time. That timestamp is what keeps the session alive in `ClearOldSessions`.
        /// Any exception during the replace is swallowed, and the finally block always releases the
        /// lock.
        /// </summary>
        public static void UpdateSession(HttpApplicationState Application, string ticket, GWsSessionData sessdata)
        {
            Application.Lock();
            try
            {
                string sName = GWsSession.CreateSessionName(ticket);
                // Removing before adding leaves exactly one entry per key.
                Application.Remove(sName);
                sessdata.LastAccessAt = DateTime.Now;
                Application.Add(sName, sessdata);
            }
            catch
            {

            }
            finally
            {
                Application.UnLock();
            }
        }

        private static string CreateSessionName(string ticket)
        {
            // Example: ticket "abc" gives the key "WsDmsSessionObject|abc".
            return GWsSession.C_SESSIONOBJECTNAME + "|" + ticket;
        }

        private static string CreateTmpConTicketName(string ticket)
        {
            // Example: hello string "xyz" gives the key "WsDmsTenpConnectTicket|xyz", which keeps
            // hello objects apart from sessions.
            return GWsSession.C_TMPCONNECTTICKETNAME + "|" + ticket;
        }

        public static string CreateHelloObject(HttpApplicationState Application, string username)
        {
            // The hello string is taken from the new `GHelloData`. It is returned so the client
            // can put it into its signed login data.
            GHelloData ssd = new GHelloData(username);
            Application.Add(CreateTmpConTicketName(ssd.HelloString), ssd);
            return ssd.HelloString;
        }

        public static void DeleteHelloObject(HttpApplicationState Application, string hellostring)
        {
            Application.Remove(GWsSession.CreateTmpConTicketName(hellostring));
        }

        /// <summary>
        /// Removes sessions idle for more than 60 minutes, deleting their temporary files, and
        /// hello objects older than 30 seconds. It first scans without the lock. On the first
        /// expired item it restarts itself with the lock and returns, so removals only happen while
        /// locked. `strtrace` collects timestamped step markers for diagnostics. The restart
        /// overwrites what the unlocked pass had collected.
        /// </summary>
        public static void ClearOldSessions(HttpApplicationState Application, out string strtrace, bool lockApplication = false)
        {
            strtrace = "";
            try
            {
                if (!lockApplication)
                {
                    strtrace += "[ClearOldSessions-START:no lock:" + DateTime.Now.ToString("mm:ss.fff ") + "]\r\n";
                }
                else
                {
                    strtrace += "[ClearOldSessions-START:with lock:" + DateTime.Now.ToString("mm:ss.fff ") + "]\r\n";
                }
                // The lock is taken only in locked mode, and the finally block releases it only in
                // that mode, so the two stay paired.
                if (lockApplication)
                {
                    Application.Lock();
                }
                // Walking from the last index down means a removal cannot shift an item that has
                // not been visited yet.
                for (int i = Application.Count - 1; i >= 0; i--)
                {
                    strtrace += "   - [loop " + i.ToString() + ":" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                    // Items of other types are skipped, so the store can hold unrelated objects.
                    object oItem = Application[i];
                    strtrace += "[step1-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                    if (oItem is GWsSessionData)
                    {
                        strtrace += "[step2-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                        GWsSessionData ssd = (GWsSessionData)oItem;
                        strtrace += "[step3-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                        DateTime lastAccess = ssd.LastAccessAt;
                        strtrace += "[step4-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                        // Idle rule: a session last touched at 10:00 is removed on a scan after
                        // 11:00. `UpdateSession` is what moves `LastAccessAt` forward.
                        if (lastAccess.AddMinutes(60) < DateTime.Now)
                        {
                            strtrace += "[step5-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                            //remove tmp file
                            if (System.IO.File.Exists(ssd.TeporaryFile))
                            {
                                strtrace += "[step6-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                                System.IO.File.Delete(ssd.TeporaryFile);
                            }
                            strtrace += "[step7-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                            //remove session
                            if (lockApplication)
                            {
                                // `SessionName` holds the same key used when the session was
                                // added, so this removes exactly that entry.
                                Application.Remove(ssd.SessionName);
                            }
                            else
                            {
                                //restart clear with lock
                                GWsSession.ClearOldSessions(Application, out strtrace, true);
                                // The locked pass has already scanned the whole store, so this
                                // unlocked loop must stop here.
                                return;
                            }
                        }
                    }
                    else if (oItem is GHelloData)
                    {
                        strtrace += "[step100-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                        GHelloData hello = (GHelloData)oItem;
                        strtrace += "[step101-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                        DateTime createdAt = hello.CreatedAt;
                        strtrace += "[step102-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                        // A hello string has 30 seconds to be redeemed through
                        // `CreateSessionFromHello` before a scan discards it.
                        if (createdAt.AddSeconds(30) < DateTime.Now)
                        {
                            strtrace += "[step103-" + DateTime.Now.ToString("mm:ss.fff ") + "] ";
                            //remove hello object
                            if (lockApplication)
                            {
                                // The key is rebuilt from the hello string with the same prefix
                                // used in `CreateHelloObject`.
                                Application.Remove(GWsSession.CreateTmpConTicketName(hello.HelloString));
                            }
                            else
                            {
                                //restart clear with lock
                                GWsSession.ClearOldSessions(Application, out strtrace, true);
                                return;
                            }
                        }
                    }
                    strtrace += "\r\n";
                }
            }
            catch (Exception ex)
            {
                // Errors are recorded in the trace and not rethrown, so a failed cleanup does not
                // affect the caller's request.
                strtrace += "ClearOldSessions - ERROR - " + ex.Message;
            }
            finally
            {
                if (lockApplication)
                {
                    Application.UnLock();
                }
            }
        }

        private static bool VerifySSLCert(HttpClientCertificate certificate, string sDeviceID, out  GCertificate maincert, out string sError)
        {
            maincert = null;
            sError = string.Empty;

            GAuthProvider auth = new GAuthProvider();
            // The revocation settings are read from configuration on every call, so a change takes
            // effect for the next login.
            return auth.VerifiSSLCert(certificate, GWsSession.GetRevocationFlag(), GWsSession.GetRevocationMode(), out maincert, out sError);
        }

        private static bool Verify(string LoginData, out string sData, out  GCertificate maincert, out string sError)
        {
            sData = string.Empty;
            maincert = null;
            sError = string.Empty;

            GAuthProvider auth = new GAuthProvider();
            // `sData` receives the data carried in `LoginData`, which the hello route looks up as
            // the hello ticket.
            return auth.Verifi(LoginData, GWsSession.GetRevocationFlag(), GWsSession.GetRevocationMode(), out sData, out maincert, out sError);
        }

        /// <summary>
        /// Returns one row per stored session, with user, address, creation and last-access times,
        /// user root path and the active-operation flag, all as strings. The scan runs under the
        /// application lock so the collection does not change while it is read.
        /// </summary>
        public static System.Data.DataTable GetSessionsInfo(HttpApplicationState Application)
        {
            System.Data.DataTable dt = new DataTable("SessionInfoTable");
            // One array is reused for every row. `Rows.Add` copies its values into a new row, so
            // later changes to the array do not affect rows already added.
            object[] oRow = new object[6];
            dt.Columns.Add("UserName", typeof(string));
            dt.Columns.Add("UserAddress", typeof(string));
            dt.Columns.Add("CreatedAt", typeof(string));
            dt.Columns.Add("LastAccessAt", typeof(string));
            dt.Columns.Add("RootPath", typeof(string));
            dt.Columns.Add("ActiveOperation", typeof(string));
            Application.Lock();
            try
            {
                for (int i = Application.Count - 1; i >= 0; i--)
                {
                    if (Application[i] is GWsSessionData)
                    {
                        GWsSessionData ssd = (GWsSessionData)Application[i];
                        oRow[0] = ssd.UserName;
                        oRow[1] = ssd.UserAddress;
                        // Times use a two-digit year and seconds, for example "05.03.24 14:07:09".
                        oRow[2] = ssd.CreatedAt.ToString("dd.MM.yy HH:mm:ss");
                        oRow[3] = ssd.LastAccessAt.ToString("dd.MM.yy HH:mm:ss");
                        oRow[4] = ssd.UserRootPath;
                        oRow[5] = ssd.ActiveOperationEnabled ? "true":"false";
                        dt.Rows.Add(oRow);
                    }
                }
            }
            finally
            {
                Application.UnLock();
            }
            return dt;
        }
    }
}
