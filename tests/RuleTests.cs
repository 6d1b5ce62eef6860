/*
 * Checks how per-user rights, upload-only mode, the system folder and the data limit gate
 * GWsDmsProcessor operations. Settings are changed with env.Set(section, key, value, ...) before
 * logging in, and each refusal is asserted by its exact error text. Rights come from the UR_ keys
 * in the user's section and upload-only mode from UploadOnly and UploadOnlyDir. The global
 * ActiveOperationEnabled key blocks renames and copies even when the user holds the move rights.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Telvovio.WsDms.Common;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class RuleTests
    {
        [Fact]
        public void WsGetCurrentUserRights_TableOfRights()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sErrText;
                env.Set("alice", "UR_DirDelete", "FALSE");
                // Only UR_DirDelete is changed. The table has eight rows keyed by ColumnKey, such
                // as UR_DirDelete becoming Can_DirDelete, with a boolean ColumnVal. Rights that
                // are not set stay true, as Can_FileUpload shows.
                DataTable dt = GWsDmsProcessor.WsGetCurrentUserRights(env.Application, env.Context, env.Login(), out sErrText);
                Assert.Equal(8, dt.Rows.Count);
                Assert.Equal(true, dt.Select("ColumnKey = 'Can_FileUpload'")[0]["ColumnVal"]);
                Assert.Equal(false, dt.Select("ColumnKey = 'Can_DirDelete'")[0]["ColumnVal"]);
            }
        }

        [Fact]
        public void Rights_EachOperationNeedsItsRightAndActiveOperation()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sErrText, sCrc, sSystem, sCustom;
                // Four rights are denied before login, and each operation below must then fail
                // without touching any file.
                env.Set("alice", "UR_FileDelete", "FALSE", "UR_DirCreate", "FALSE", "UR_FileDownload", "FALSE", "UR_FileUpload", "FALSE");
                string sTicket = env.Login();
                File.WriteAllText(env.AlicePath("a.txt"), "hello");
                Assert.False(GWsDmsProcessor.WsDeleteFile(env.Application, env.Context, sTicket, "", "a.txt", out sErrText));
                Assert.Equal("Operace není povolena", sErrText);
                Assert.False(GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs", out sErrText));
                Assert.Equal("Operace není povolena", sErrText);
                Assert.False(GWsDmsProcessor.WsGetMetadata(env.Application, env.Context, sTicket, "", "a.txt", out sSystem, out sCustom, out sErrText));
                // The metadata refusal text ends with a full stop, unlike the other refusals.
                Assert.Equal("Operace není povolena.", sErrText);
                // The one-shot CRC upload is refused while UR_FileUpload is off.
                Assert.False(GWsDmsProcessor.WsCompleteUploadCRC(env.Application, env.Context, sTicket, "", "b.txt", 1, false, DateTime.Now, DateTime.Now, new byte[1], out sCrc, out sErrText));
                Assert.Equal("Operace není povolena", sErrText);
                // The refused delete left the file in place.
                Assert.True(File.Exists(env.AlicePath("a.txt")));

                env.Set("alice", "UR_FileMove", "TRUE", "UR_DirMove", "TRUE");
                // Moves are allowed for the user, but ActiveOperationEnabled is off globally.
                // Rename and copy therefore fail with the same text as a missing right.
                env.Set(null, "ActiveOperationEnabled", "FALSE");
                sTicket = env.Login();
                Assert.False(GWsDmsProcessor.WsRenameFile(env.Application, env.Context, sTicket, "", "a.txt", "b.txt", out sErrText));
                Assert.Equal("Operace není povolena", sErrText);
                Assert.False(GWsDmsProcessor.WsCopyFile(env.Application, env.Context, sTicket, "", "a.txt", "", "c.txt", false, false, out sErrText));
                Assert.Equal("Operace není povolena", sErrText);
            }
        }

        [Fact]
        public void UploadOnlyUser_UploadsOnlyIntoItsFolder_RestRefused()
        {
            using (new GTrustedCa())
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket, sErrText, sCripted;
                string[] aFiles;
                X509Certificate2 oCert = env.AddCertUser();
                env.Context = HttpContext.Current = new HttpContext(new GSslWorkerRequest(oCert.RawData));
                // UR_FileUpload is off, yet the upload below still succeeds, so upload-only mode
                // does not depend on that right.
                env.Set("cert", "UploadOnly", "TRUE", "UploadOnlyDir", "inbox", "UR_FileUpload", "FALSE");
                Directory.CreateDirectory(Path.Combine(env.Folder, "data", "cert", "inbox"));
                Assert.True(GWsDmsProcessor.WsConnectSessionSSL(env.Application, env.Context, "scanner", out sTicket, out sErrText), sErrText);

                // An upload-only session gets no rights table at all, only null and the
                // no-permission text.
                Assert.Null(GWsDmsProcessor.WsGetCurrentUserRights(env.Application, env.Context, sTicket, out sErrText));
                Assert.Equal("Uživatel nemá oprávnění", sErrText);
                Assert.False(GWsDmsProcessor.WsFilesList(env.Application, env.Context, sTicket, "inbox", out aFiles, out sErrText));
                Assert.Equal("Nepovolená operace", sErrText);

                // Any folder other than the upload-only one is refused.
                Assert.False(GWsDmsProcessor.WsUploadStart(env.Application, env.Context, sTicket, "other", "a.txt", 2, false, out sErrText));
                Assert.Equal("Nepovolený adresář", sErrText);
                // The placeholder @UploadOnlyDir@ resolves to inbox, as the file path checked
                // below shows.
                Assert.True(GWsDmsProcessor.WsUploadStart(env.Application, env.Context, sTicket, "@UploadOnlyDir@", "a.txt", 2, false, out sErrText), sErrText);
                // The upload was declared as 2 bytes, and the single chunk "ok" has exactly that
                // length before WsUploadFinish.
                Assert.True(GWsDmsProcessor.WsUploadNext(env.Application, env.Context, sTicket, Encoding.ASCII.GetBytes("ok"), out sErrText));
                Assert.True(GWsDmsProcessor.WsUploadFinish(env.Application, env.Context, sTicket, DateTime.Now, DateTime.Now, out sErrText), sErrText);
                Assert.Equal("ok", File.ReadAllText(Path.Combine(env.Folder, "data", "cert", "inbox", "a.txt")));

                // i po prihlaseni podpisem HELLO a jmenem a heslem
                string sHello = GWsDmsProcessor.WsHelloSession(env.Application, "cert");
                Assert.True(GWsDmsProcessor.WsConnectSession(env.Application, env.Context, AuthProviderTests.Sign(sHello, oCert), out sCripted, out sErrText), sErrText);
                sTicket = Convert.ToBase64String(oCert.GetRSAPrivateKey().Decrypt(Convert.FromBase64String(sCripted), RSAEncryptionPadding.Pkcs1));
                Assert.False(GWsDmsProcessor.WsFilesList(env.Application, env.Context, sTicket, "inbox", out aFiles, out sErrText));
                Assert.Equal("Nepovolená operace", sErrText);
                // alice is made upload-only as well and logs in by password. Both her detailed
                // listing and reading file content are refused, and WsFileContent returns an empty
                // array.
                env.Set("alice", "UploadOnly", "TRUE", "UploadOnlyDir", "inbox");
                File.WriteAllText(env.AlicePath("a.txt"), "hello");
                sTicket = env.Login();
                long[] aSizes;
                DateTime[] aCreated, aModified;
                Assert.False(GWsDmsProcessor.WsFilesListInfo(env.Application, env.Context, sTicket, "", out aFiles, out aSizes, out aCreated, out aModified, out sErrText));
                Assert.Equal("Nepovolená operace", sErrText);
                Assert.Empty(GWsDmsProcessor.WsFileContent(env.Application, env.Context, sTicket, "", "a.txt", out sErrText));
                Assert.Equal("Nepovolená operace", sErrText);
            }
        }

        [Fact]
        public void SystemFolder_RefusedInPaths()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                string[] aFiles;
                // The system folder name is refused in lower case and as a nested segment, so the
                // check ignores case and is not limited to the top level.
                Assert.False(GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs\\" + GWsdmsCommon.C_SYSTEMDIR.ToLower(), out sErrText));
                Assert.Equal("Nepovolený adeeář", sErrText);
                Assert.False(GWsDmsProcessor.WsFilesList(env.Application, env.Context, sTicket, GWsdmsCommon.C_SYSTEMDIR, out aFiles, out sErrText));
                Assert.Equal("Nepovolený adeeář", sErrText);
            }
        }

        [Fact]
        public void DataLimit_UploadRefusedWhenUserFolderIsFull()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sErrText, sCrc;
                env.Set("alice", "DataLimitGB", "1");
                // env.Upload stores 5 bytes, and big.bin is then extended to 1,000,000,000 bytes
                // with SetLength.
                env.Upload(env.Login(), "", "a.txt", "hello");
                using (FileStream fs = File.Create(env.AlicePath("big.bin")))
                {
                    fs.SetLength(1000000000);
                }
                string sTicket = env.Login();
                // With 1,000,000,005 bytes stored, one more byte against a limit of 1 is refused,
                // so that limit must be no more than 1,000,000,005 bytes. Both the one-shot CRC
                // upload and WsUploadStart enforce it.
                Assert.False(GWsDmsProcessor.WsCompleteUploadCRC(env.Application, env.Context, sTicket, "", "b.txt", 1, false, DateTime.Now, DateTime.Now, new byte[1], out sCrc, out sErrText));
                Assert.Equal("Nelze pokračovat - datový limit uživatele by byl překročen", sErrText);
                Assert.False(GWsDmsProcessor.WsUploadStart(env.Application, env.Context, sTicket, "", "b.txt", 1, false, out sErrText));
                Assert.Equal("Nelze pokračovat - datový limit uživatele by byl překročen", sErrText);
            }
        }
    }
}
