using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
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
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wsdms_test_" + Guid.NewGuid().ToString("N"));
        public readonly GMainWsdmsConfig Config;
        public readonly HttpApplicationState Application = (HttpApplicationState)Activator.CreateInstance(typeof(HttpApplicationState), true);
        public HttpContext Context = new HttpContext(new HttpRequest("", "http://127.0.0.1/WsDms.asmx", ""), new HttpResponse(TextWriter.Null));

        public GTestEnv()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "data", "alice"));
            Config = new GMainWsdmsConfig(Path.Combine(Folder, "wsdms.config"));
            Set(null, "RootPath", Path.Combine(Folder, "data"), "MetadataPath", Path.Combine(Folder, "meta"), "TracePath", Path.Combine(Folder, "trace"),
                "PublishPath", "https://127.0.0.1/publish", "Running", "TRUE", "ActiveOperationEnabled", "TRUE", "RevocationMode", "NoCheck",
                "LogEnabled", "TRUE", "MessagingEnabled", "TRUE", "MessageConsumers", Path.Combine(Folder, "msg"));
            Set("alice", "UserPassword", "heslo", "Running", "TRUE", "PlainAuthorizationEnabled", "TRUE", "UserRootPath", Path.Combine(Folder, "data", "alice"),
                "UR_DirCreate", "TRUE", "UR_DirDelete", "TRUE", "UR_DirMove", "TRUE", "UR_FileDelete", "TRUE", "UR_FileDownload", "TRUE", "UR_FileMove", "TRUE", "UR_FileUpload", "TRUE");
            Environment.SetEnvironmentVariable(GMainWsdmsConfig.C_CONFIGENVNAME, Config.ConfigFileFullName);
            HttpContext.Current = Context;
        }

        /// <summary>
        /// Nastavi dvojice klic, hodnota v sekci uzivatele (null = hlavni sekce) a ulozi soubor
        /// </summary>
        public void Set(string sUser, params string[] aKeyValues)
        {
            for (int i = 0; i < aKeyValues.Length; i += 2)
            {
                Config.Save(sUser, aKeyValues[i], aKeyValues[i + 1]);
            }
            Config.SaveDocument();
        }

        public string Login(string sUser = "alice", string sPassword = "heslo")
        {
            string sTicket, sErrText;
            Assert.True(GWsDmsProcessor.WsConnectPlain(Application, Context, sUser, sPassword, out sTicket, out sErrText), sErrText);
            return sTicket;
        }

        public static X509Certificate2 LoadCert(string sFile)
        {
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", sFile), "test", X509KeyStorageFlags.Exportable);
        }

        public void Dispose()
        {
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
        private readonly X509Certificate2 moCa = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ca.crt"));

        public GTrustedCa()
        {
            Change(true);
        }

        private void Change(bool bAdd)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            if (bAdd) store.Add(moCa); else store.Remove(moCa);
            store.Close();
        }

        public void Dispose()
        {
            Change(false);
        }
    }
}
