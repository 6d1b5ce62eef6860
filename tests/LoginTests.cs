/*
 * Exercises the login paths of GWsDmsProcessor against a GTestEnv, which hands its Application and
 * Context to every call and lets each test edit the configuration through Set. Plain
 * name-and-password login, a signed HELLO ticket answered with an RSA-encrypted session ticket, an
 * SSL client certificate and an SMS ticket sent over SMTP each yield a ticket for later calls.
 * Failures are checked by the exact error text returned in the out parameter, so any change to a
 * message breaks these tests. The last tests cover session status, disconnect, idle expiry and the
 * switches that turn off the service or a single user.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web;
using Telvovio.WsDms.Common;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class LoginTests
    {
        [Fact]
        public void WsHello_ReturnsServiceHello()
        {
            // The greeting is a fixed string that needs no environment, so any change to it must
            // be mirrored here.
            Assert.Equal("Hello-Telvovio.WsDms.Server-5", GWsDmsProcessor.WsHello());
        }

        [Fact]
        public void WsConnectPlain_RightPasswordGivesWorkingTicket_WrongOrUnknownRefused()
        {
            using (GTestEnv env = new GTestEnv())
            {
                // env.Login gives a live ticket for the user alice, and heslo is the password that
                // succeeds for her elsewhere in this file.
                string sTicket = env.Login();
                Assert.NotNull(GWsSession.GetSession(env.Application, sTicket));

                string sBad, sErrText;
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "alice", "spatne", out sBad, out sErrText));
                Assert.Equal("Chyba při napojení : Chybné heslo", sErrText);
                // HESLO is refused like any other wrong password, so the password comparison is
                // case-sensitive.
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "alice", "HESLO", out sBad, out sErrText));
                Assert.Equal("Chyba při napojení : Chybné heslo", sErrText);
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "bob", "heslo", out sBad, out sErrText));
                // An unknown user is reported with its name in brackets.
                Assert.Equal("Chyba při napojení : Neznámý uživatel [user : bob]", sErrText);
                // On this failure the ticket out parameter is set to an empty string, not left
                // null.
                Assert.Equal("", sBad);
            }
        }

        [Fact]
        public void WsConnectSession_SignedHelloGivesTicketOpenedByPrivateKey()
        {
            using (new GTrustedCa())
            using (GTestEnv env = new GTestEnv())
            {
                X509Certificate2 oCert = env.AddCertUser();
                string sCripted, sUserName, sErrText;
                // WsHelloSession issues a HELLO ticket for the named user. The client signs it
                // with the user's certificate through AuthProviderTests.Sign and returns it to
                // WsConnectSession.
                string sHello = GWsDmsProcessor.WsHelloSession(env.Application, "cert");
                Assert.True(GWsDmsProcessor.WsConnectSession(env.Application, env.Context, AuthProviderTests.Sign(sHello, oCert), out sCripted, out sErrText), sErrText);
                // The reply is base64 of the session ticket encrypted for the certificate's RSA
                // key with PKCS#1 padding. Decrypting it with the private key and encoding it
                // again as base64 gives the ticket that GetSession accepts.
                string sTicket = Convert.ToBase64String(oCert.GetRSAPrivateKey().Decrypt(Convert.FromBase64String(sCripted), RSAEncryptionPadding.Pkcs1));
                Assert.Equal("cert", GWsSession.GetSession(env.Application, sTicket).UserName);

                // uzivatel "@" : nalezen dle certifikatu
                sHello = GWsDmsProcessor.WsHelloSession(env.Application, "@");
                // WsConnectSessionGetUser also returns the user it resolved, which is cert here.
                Assert.True(GWsDmsProcessor.WsConnectSessionGetUser(env.Application, env.Context, AuthProviderTests.Sign(sHello, oCert), out sCripted, out sUserName, out sErrText), sErrText);
                Assert.Equal("cert", sUserName);

                // A signed string that was never issued as a HELLO gets the same message as an
                // expired one in the next test.
                Assert.False(GWsDmsProcessor.WsConnectSession(env.Application, env.Context, AuthProviderTests.Sign("neznamy-hello", oCert), out sCripted, out sErrText));
                Assert.Equal("Nenalezena vstupenka (HELLO TICKET)", sErrText);
                // WsHelloSession still issues a HELLO for an unknown user, but connecting with it
                // fails with the unknown-user message.
                sHello = GWsDmsProcessor.WsHelloSession(env.Application, "bob");
                Assert.False(GWsDmsProcessor.WsConnectSession(env.Application, env.Context, AuthProviderTests.Sign(sHello, oCert), out sCripted, out sErrText));
                Assert.Equal("Chyba při napojení : Neznámý uživatel [user : bob]", sErrText);
            }
        }

        [Fact]
        public void WsConnectSession_ExpiredHelloTicketRefused()
        {
            using (new GTrustedCa())
            using (GTestEnv env = new GTestEnv())
            {
                X509Certificate2 oCert = env.AddCertUser();
                string sHello = GWsDmsProcessor.WsHelloSession(env.Application, "cert");
                GHelloData hello = GWsSession.GetHelloData(env.Application, sHello);
                // GetHelloData returns the stored hello, and reflection moves its private creation
                // time 31 seconds back. Renaming mdCreatedAt breaks this line, and an age of 31
                // seconds is enough for connect to treat the hello as not found.
                typeof(GHelloData).GetField("mdCreatedAt", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hello, DateTime.Now.AddSeconds(-31));
                string sCripted, sErrText;
                Assert.False(GWsDmsProcessor.WsConnectSession(env.Application, env.Context, AuthProviderTests.Sign(sHello, oCert), out sCripted, out sErrText));
                Assert.Equal("Nenalezena vstupenka (HELLO TICKET)", sErrText);
            }
        }

        [Fact]
        public void WsConnectSessionSSL_ClientCertificateGivesTicket_NoCertificateRefused()
        {
            using (new GTrustedCa())
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket, sErrText;
                // HttpContext.Current and env.Context are both replaced. With an empty certificate
                // byte array in the request, WsConnectSessionSSL fails with the text that no SSL
                // client certificate was found.
                env.Context = HttpContext.Current = new HttpContext(new GSslWorkerRequest(new byte[0]));
                Assert.False(GWsDmsProcessor.WsConnectSessionSSL(env.Application, env.Context, "dev1", out sTicket, out sErrText));
                Assert.Equal("Klientský certifikát protokolu SSL nebyl nalezen", sErrText);

                // With the DER bytes of the new user's certificate in the request, the session
                // user is taken from the certificate.
                env.Context = HttpContext.Current = new HttpContext(new GSslWorkerRequest(env.AddCertUser().RawData));
                Assert.True(GWsDmsProcessor.WsConnectSessionSSL(env.Application, env.Context, "dev1", out sTicket, out sErrText), sErrText);
                Assert.Equal("cert", GWsSession.GetSession(env.Application, sTicket).UserName);
            }
        }

        [Fact]
        public void WsConnectPlainSmsTicket_TicketSentBySmtpLogsInOnce_WrongOrOldRefused()
        {
            using (GTestEnv env = new GTestEnv())
            {
                GSmtpCatcher smtp = new GSmtpCatcher();
                // GSmtpCatcher takes mail on a local port, and the global (null section)
                // SMTPServer and SMTPPort settings point outgoing mail at it.
                env.Set(null, "SMTPServer", "127.0.0.1", "SMTPPort", smtp.Port.ToString());
                // Set takes a section followed by key/value pairs. Here alice is switched to SMS
                // login with an operator and a phone number.
                env.Set("alice", "UseSMS", "TRUE", "Operator", "O2", "TelNumber", "420600111222");
                string sTicket, sErrText;
                // WsCreateSmsTicket stores a new SMSTicket in alice's section and mails it.
                // smtp.Wait returns the captured message, and the stored ticket is read back from
                // the config file.
                Assert.True(GWsDmsProcessor.WsCreateSmsTicket(env.Application, env.Context, "alice", "heslo", out sErrText), sErrText);
                string sMail = smtp.Wait();
                string sSms = new GMainWsdmsConfig(env.Config.ConfigFileFullName).Load("alice", "SMSTicket", "");
                // The mail is addressed to the number at the operator's gateway and carries the
                // ticket between >> and <<.
                Assert.Contains("420600111222@" + GSMSSupport.C_O2GATEWAY, sMail);
                Assert.Contains(">>" + sSms + "<<", sMail);

                // Once UseSMS is on, plain login is refused even with the right password.
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "alice", "heslo", out sTicket, out sErrText));
                Assert.Equal("Uživatel je nakonfigurován pro napojení SMS vstupenkou.", sErrText);
                Assert.False(GWsDmsProcessor.WsConnectPlainSmsTicket(env.Application, env.Context, "alice", "heslo", "XXXXXX", out sTicket, out sErrText));
                Assert.Equal("Chyba při napojení : SMS vstupenka je chybná", sErrText);
                Assert.True(GWsDmsProcessor.WsConnectPlainSmsTicket(env.Application, env.Context, "alice", "heslo", sSms, out sTicket, out sErrText), sErrText);

                // The same ticket is written back with a creation time four hours old, in
                // dd.MM.yyyy HH:mm form, so that its age is the only thing that changed.
                env.Set("alice", "SMSTicket", sSms, "SMSTicketCreated", DateTime.Now.AddHours(-4).ToString("dd.MM.yyyy HH:mm"));
                Assert.False(GWsDmsProcessor.WsConnectPlainSmsTicket(env.Application, env.Context, "alice", "heslo", sSms, out sTicket, out sErrText));
                Assert.Equal("Chyba při napojení : SMS vstupenka je zastaralá", sErrText);
            }
        }

        [Fact]
        public void Sessions_StatusPublisherDisconnectAndExpiry()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login();
                string sOther = env.Login();
                // Two logins of alice give two status rows, and WsGetStatus needs no ticket.
                DataTable dt = GWsDmsProcessor.WsGetStatus(env.Application, env.Context);
                Assert.Equal(2, dt.Rows.Count);
                Assert.Equal("alice", dt.Rows[0]["UserName"]);
                Assert.Equal("https://127.0.0.1/publish", GWsDmsProcessor.WsPublisherAdr(env.Application, env.Context, sTicket));

                string[] aFiles;
                string sErrText;
                GWsDmsProcessor.WsDisconnect(env.Application, env.Context, sTicket);
                // After WsDisconnect the ticket no longer works. Listing files reports the ticket
                // itself at the end of the message, and the publisher address turns empty.
                Assert.False(GWsDmsProcessor.WsFilesList(env.Application, env.Context, sTicket, "", out aFiles, out sErrText));
                Assert.Equal("Není aktivní spojení pro vstupenku : " + sTicket, sErrText);
                Assert.Equal("", GWsDmsProcessor.WsPublisherAdr(env.Application, env.Context, sTicket));

                // sezeni bez pristupu dele nez 60 minut zanika
                GWsSession.GetSession(env.Application, sOther).LastAccessAt = DateTime.Now.AddMinutes(-61);
                // The idle session is refused on its next use. Status then shows zero rows,
                // because one session was disconnected and the other expired.
                Assert.False(GWsDmsProcessor.WsFilesList(env.Application, env.Context, sOther, "", out aFiles, out sErrText));
                Assert.Equal(0, GWsDmsProcessor.WsGetStatus(env.Application, env.Context).Rows.Count);
            }
        }

        [Fact]
        public void Logins_RefusedWhenServiceOrUserSwitchedOff()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket, sErrText;
                env.Set("alice", "Running", "FALSE");
                // Switching off alice alone gives the user message.
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "alice", "heslo", out sTicket, out sErrText));
                Assert.Equal("Uživatel je dočasně zakázán", sErrText);
                env.Set(null, "Running", "FALSE");
                // Once the service is also off, its message is given, even though alice is still
                // switched off.
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "alice", "heslo", out sTicket, out sErrText));
                Assert.Equal("Služba je dočasně zakázána", sErrText);
            }
        }

        [Fact]
        public void LoggedUserName_EmptyWhenAnonymous()
        {
            using (GTestEnv env = new GTestEnv())
            {
                // The test context has no logged-in identity, and the result is an empty string,
                // not null.
                Assert.Equal("", GWsDmsProcessor.LoggedUserName(env.Context));
            }
        }
    }
}
