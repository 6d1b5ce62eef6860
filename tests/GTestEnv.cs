/*
 * Builds the fixtures the engine tests share. GTestEnv makes a unique temporary folder holding a
 * config file, data root, metadata and trace paths, and a user alice with password login and every
 * right the tests use. It points the environment variable named by
 * GMainWsdmsConfig.C_CONFIGENVNAME at that config file and supplies the ASP.NET application state
 * and HTTP context that GWsDmsProcessor calls take. GTrustedCa adds a test CA to the current
 * user's root store for one test, GSslWorkerRequest supplies a request carrying a client
 * certificate, and GSmtpCatcher accepts one SMTP message. Because the variable,
 * HttpContext.Current and the certificate store are process-wide, test parallelization is
 * disabled.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Telvovio.WsDms.Common;
using Telvovio.WsDms.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telvovio.WsDms.Tests
{
    /// <summary>
    /// Docasna slozka s konfiguraci (WSDMS_CONFIG), daty a stavem aplikace ASP.NET pro jeden test
    /// </summary>
    public class GTestEnv : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps test folders from colliding, and Dispose deletes the whole
        /// tree.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wsdms_test_" + Guid.NewGuid().ToString("N"));
        public readonly GMainWsdmsConfig Config;
        /// <summary>
        /// HttpApplicationState has no public constructor, so it is created through reflection with
        /// nonPublic set to true.
        /// </summary>
        public readonly HttpApplicationState Application = (HttpApplicationState)Activator.CreateInstance(typeof(HttpApplicationState), true);
        /// <summary>
        /// Not readonly, so a test can replace it, for instance with a context over
        /// GSslWorkerRequest.
        /// </summary>
        public HttpContext Context = new HttpContext(new HttpRequest("", "http://127.0.0.1/WsDms.asmx", ""), new HttpResponse(TextWriter.Null));

        public GTestEnv()
        {
            // Alice's root is created before the config is written, so UserRootPath names an
            // existing folder.
            Directory.CreateDirectory(Path.Combine(Folder, "data", "alice"));
            Config = new GMainWsdmsConfig(Path.Combine(Folder, "wsdms.config"));
            // Every path lies inside Folder, so Dispose removes it all. RevocationMode NoCheck
            // avoids revocation lookups for the test certificates.
            Set(null, "RootPath", Path.Combine(Folder, "data"), "MetadataPath", Path.Combine(Folder, "meta"), "TracePath", Path.Combine(Folder, "trace"),
                "PublishPath", "https://127.0.0.1/publish", "Running", "TRUE", "ActiveOperationEnabled", "TRUE", "RevocationMode", "NoCheck",
                "LogEnabled", "TRUE", "MessagingEnabled", "TRUE", "MessageConsumers", Path.Combine(Folder, "msg"));
            // Alice gets a password, password login and each UR_ right the tests touch. A test can
            // call Set again to change any of them.
            Set("alice", "UserPassword", "heslo", "Running", "TRUE", "PlainAuthorizationEnabled", "TRUE", "UserRootPath", Path.Combine(Folder, "data", "alice"),
                "UR_DirCreate", "TRUE", "UR_DirDelete", "TRUE", "UR_DirMove", "TRUE", "UR_FileDelete", "TRUE", "UR_FileDownload", "TRUE", "UR_FileMove", "TRUE", "UR_FileUpload", "TRUE");
            // Set only after both sections are saved, so anything that reads the variable finds
            // the finished file.
            Environment.SetEnvironmentVariable(GMainWsdmsConfig.C_CONFIGENVNAME, Config.ConfigFileFullName);
        }

        /// <summary>
        /// Nastavi dvojice klic, hodnota v sekci uzivatele (null = hlavni sekce) a ulozi soubor
        /// </summary>
        public void Set(string sUser, params string[] aKeyValues)
        {
            // Pairs are read two at a time. An odd count makes aKeyValues[i + 1] throw
            // IndexOutOfRangeException before the document is saved.
            for (int i = 0; i < aKeyValues.Length; i += 2)
            {
                Config.Save(sUser, aKeyValues[i], aKeyValues[i + 1]);
            }
            // The document is written once after all pairs are stored.
            Config.SaveDocument();
        }

        public string Login(string sUser = "alice", string sPassword = "heslo")
        {
            string sTicket, sErrText;
            // Asserting here fails the test at login with the error text, and the returned ticket
            // is what every other call passes.
            Assert.True(GWsDmsProcessor.WsConnectPlain(Application, Context, sUser, sPassword, out sTicket, out sErrText), sErrText);
            return sTicket;
        }

        /// <summary>
        /// Cesta v korenove slozce uzivatele alice
        /// </summary>
        public string AlicePath(params string[] aParts)
        {
            // For example, AlicePath("sub", "d.txt") gives Folder, data, alice, sub, d.txt joined
            // with the platform separator.
            return Path.Combine(Folder, "data", "alice", Path.Combine(aParts));
        }

        public string Upload(string sTicket, string sPathName, string sFileName, string sContent)
        {
            string sCrc, sErrText;
            // Uses the one-call upload with overwrite off, so uploading an existing name fails the
            // test. The created and modified dates are fixed so tests can compare them, and the
            // returned hash lets callers check the content.
            Assert.True(GWsDmsProcessor.WsCompleteUploadCRC(Application, Context, sTicket, sPathName, sFileName, sContent.Length, false,
                new DateTime(2026, 1, 2), new DateTime(2026, 1, 3), Encoding.ASCII.GetBytes(sContent), out sCrc, out sErrText), sErrText);
            return sCrc;
        }

        /// <summary>
        /// Uzivatel "cert" prihlasovany certifikatem user.pfx
        /// </summary>
        public X509Certificate2 AddCertUser()
        {
            // The same PFX that AuthProviderTests signs with.
            X509Certificate2 oCert = LoadCert("user.pfx");
            Directory.CreateDirectory(Path.Combine(Folder, "data", "cert"));
            Set("cert", "Running", "TRUE", "PlainAuthorizationEnabled", "FALSE", "UserRootPath", Path.Combine(Folder, "data", "cert"), "UR_FileUpload", "TRUE");
            // Set has already written the cert section, so GetSection finds it here. The
            // Certificate element ties the user to the PFX by serial number and thumbprint.
            XmlElement oCertDef = (XmlElement)Config.GetSection("cert", false).AppendChild(Config.GetSection("cert", false).OwnerDocument.CreateElement("Certificate"));
            oCertDef.SetAttribute("CertificateID", oCert.SerialNumber);
            oCertDef.SetAttribute("CertificateTPrint", oCert.Thumbprint);
            Config.SaveDocument();
            return oCert;
        }

        public static X509Certificate2 LoadCert(string sFile)
        {
            // Test certificates are read from a data folder beside the test assembly.
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", sFile), "test", X509KeyStorageFlags.Exportable);
        }

        public void Dispose()
        {
            // Clearing the variable and HttpContext.Current keeps the next test from seeing this
            // test's config or context.
            Environment.SetEnvironmentVariable(GMainWsdmsConfig.C_CONFIGENVNAME, null);
            HttpContext.Current = null;
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Testovaci CA v duveryhodnych korenovych certifikatech uzivatele po dobu testu
    /// </summary>
    public class GTrustedCa : IDisposable
    {
        /// <summary>
        /// Only the public CA certificate is loaded, from the data folder beside the test assembly.
        /// </summary>
        private readonly X509Certificate2 moCa = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ca.crt"));

        public GTrustedCa()
        {
            Change(true);
        }

        private void Change(bool bAdd)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Dispose removes the same certificate, so a test that fails inside its using block
            // still leaves the store as it was.
            if (bAdd) store.Add(moCa); else store.Remove(moCa);
            store.Close();
        }

        public void Dispose()
        {
            Change(false);
        }
    }

    /// <summary>
    /// Pozadavek HTTPS s klientskym certifikatem SSL
    /// </summary>
    public class GSslWorkerRequest : SimpleWorkerRequest
    {
        private readonly byte[] maCert;

        /// <summary>
        /// Maps the virtual root to the test assembly folder and requests the service page,
        /// discarding output.
        /// </summary>
        public GSslWorkerRequest(byte[] aCert) : base("/", AppDomain.CurrentDomain.BaseDirectory, "WsDms.asmx", "", TextWriter.Null)
        {
            maCert = aCert;
        }

        public override byte[] GetClientCertificate()
        {
            return maCert;
        }

        public override string GetServerVariable(string sName)
        {
            // CERT_FLAGS 1 reports that a client certificate is present whenever bytes were
            // supplied. An empty array reports none.
            return sName == "CERT_FLAGS" ? (maCert.Length > 0 ? "1" : "0") : base.GetServerVariable(sName);
        }
    }

    /// <summary>
    /// Server SMTP na 127.0.0.1, ktery prijme jednu zpravu a ulozi ji do Message
    /// </summary>
    public class GSmtpCatcher
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which Port reads back once the
        /// listener is started.
        /// </summary>
        private readonly TcpListener moListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread moThread;
        public string Message = "";

        public GSmtpCatcher()
        {
            moListener.Start();
            moThread = new Thread(Serve);
            // Serve runs on its own thread so the test can send mail synchronously while the
            // listener answers.
            moThread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)moListener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            // Only one connection is accepted. When it closes, the listener is stopped.
            using (TcpClient client = moListener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()))
            {
                writer.AutoFlush = true;
                writer.Write("220 localhost\r\n");
                bool bData = false;
                string sLine;
                while ((sLine = reader.ReadLine()) != null)
                {
                    // In data mode every line is body text until a lone dot. The dot is not
                    // stored; it ends the data and is answered with 250.
                    if (bData)
                    {
                        bData = sLine != ".";
                        Message += bData ? sLine + "\n" : "";
                        if (!bData) writer.Write("250 OK\r\n");
                        continue;
                    }
                    Message += sLine + "\n";
                    // Outside data mode each command is recorded and answered 354 for DATA, 221
                    // for QUIT and 250 for anything else, which is enough for a plain SMTP client.
                    bData = sLine.ToUpper() == "DATA";
                    writer.Write(bData ? "354 OK\r\n" : sLine.ToUpper() == "QUIT" ? "221 OK\r\n" : "250 OK\r\n");
                }
            }
            moListener.Stop();
        }

        public string Wait()
        {
            // Waits up to ten seconds for the session thread. Message is returned even if the
            // thread is still running, in which case it may be partial.
            moThread.Join(10000);
            return Message;
        }
    }
}
