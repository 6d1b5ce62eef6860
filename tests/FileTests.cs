/*
 * Exercises the file operations of GWsDmsProcessor against a temporary GTestEnv holding the user
 * alice. It covers chunked and one-call uploads, appends, ranged and segmented downloads, rename,
 * copy, move and delete together with their metadata files, existence and info queries, metadata
 * round trips, and direct-download checks of published files. Each test logs in first to get a
 * ticket, which every later call passes along with env.Application and env.Context. Multi-step
 * operations are called as Start or Init, then Next, then Finish, all on that one ticket.
 */
using System;
using System.IO;
using System.Text;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class FileTests
    {
        /// <summary>
        /// Expected hash for a file whose content is the five ASCII bytes hello, written by
        /// env.Upload. It is uppercase hex without separators, the same form GWsdmsCommon.FileSHA1
        /// builds.
        /// </summary>
        public const string C_SHA1_HELLO = "AAF4C61DDCC5E8A2DABEDE0F3B482CD9AEA9434D";

        /// <summary>
        /// ASCII gives one byte per character, so the sizes passed alongside these buffers equal
        /// the string lengths.
        /// </summary>
        private static byte[] B(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        [Fact]
        public void WsUpload_ChunksStandInOrder_CrcVariantReturnsSha1()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText, sCrc;
                // A fixed value rather than Now, so the last-write time read back can be compared
                // exactly.
                DateTime dModified = new DateTime(2026, 3, 4);
                // The declared size 6 equals the two three-byte chunks that follow.
                Assert.True(GWsDmsProcessor.WsUploadStart(env.Application, env.Context, sTicket, "", "a.txt", 6, false, out sErrText), sErrText);
                Assert.True(GWsDmsProcessor.WsUploadNext(env.Application, env.Context, sTicket, B("abc"), out sErrText));
                Assert.True(GWsDmsProcessor.WsUploadNext(env.Application, env.Context, sTicket, B("def"), out sErrText));
                Assert.True(GWsDmsProcessor.WsUploadFinish(env.Application, env.Context, sTicket, dModified, dModified, out sErrText), sErrText);
                // The file reads abcdef, so the chunks were written in call order, and the finish
                // step set the last-write time from dModified.
                Assert.Equal("abcdef", File.ReadAllText(env.AlicePath("a.txt")));
                Assert.Equal(dModified, File.GetLastWriteTime(env.AlicePath("a.txt")));

                // A second upload on the same ticket shows that a finished transfer leaves the
                // ticket usable for the next one.
                Assert.True(GWsDmsProcessor.WsUploadStart(env.Application, env.Context, sTicket, "", "b.txt", 5, false, out sErrText), sErrText);
                Assert.True(GWsDmsProcessor.WsUploadNext(env.Application, env.Context, sTicket, B("hello"), out sErrText));
                // Unlike WsUploadFinish, the CRC variant also returns the hash of the stored
                // content, compared here with the expected value for hello.
                Assert.True(GWsDmsProcessor.WsUploadFinishCRC(env.Application, env.Context, sTicket, dModified, dModified, out sCrc, out sErrText), sErrText);
                Assert.Equal(C_SHA1_HELLO, sCrc);
            }
        }

        [Fact]
        public void WsCompleteUploadCRC_FileStandsThere_NoOverwriteUnlessAsked()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sCrc, sErrText;
                // env.Upload returns the hash from WsCompleteUploadCRC, so this checks the call
                // that first creates a.txt.
                Assert.Equal(C_SHA1_HELLO, env.Upload(sTicket, "", "a.txt", "hello"));
                Assert.Equal("hello", File.ReadAllText(env.AlicePath("a.txt")));
                // With the overwrite flag false the call is refused because a.txt already exists.
                // The next call passes true and replaces it, as the content check after it shows.
                Assert.False(GWsDmsProcessor.WsCompleteUploadCRC(env.Application, env.Context, sTicket, "", "a.txt", 3, false, DateTime.Now, DateTime.Now, B("new"), out sCrc, out sErrText));
                Assert.True(GWsDmsProcessor.WsCompleteUploadCRC(env.Application, env.Context, sTicket, "", "a.txt", 3, true, DateTime.Now, DateTime.Now, B("new"), out sCrc, out sErrText));
                Assert.Equal("new", File.ReadAllText(env.AlicePath("a.txt")));
            }
        }

        [Fact]
        public void WsAppendData_AppendsAndReturnsSizes_Sha1WhenComplete()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText, sCrc;
                long nSize;
                // Init on a log.txt that does not exist yet reports size 0, so appending can begin
                // from an absent file.
                Assert.True(GWsDmsProcessor.WsAppendDataInit(env.Application, env.Context, sTicket, "", "log.txt", out nSize, out sErrText), sErrText);
                Assert.Equal(0, nSize);
                // Each Next returns the file size after its append: 0 + 2 = 2 here, then 2 + 1 = 3
                // on the CRC call.
                Assert.True(GWsDmsProcessor.WsAppendDataNext(env.Application, env.Context, sTicket, B("ab"), out nSize, out sErrText));
                Assert.Equal(2, nSize);
                // The 3 passed is the expected final size. The file reaches it with this append,
                // so the call also returns a hash, which is checked against a fixed string for the
                // complete content.
                Assert.True(GWsDmsProcessor.WsAppendDataNextCRC(env.Application, env.Context, sTicket, B("c"), 3, out nSize, out sCrc, out sErrText));
                Assert.Equal(3, nSize);
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", sCrc);
            }
        }

        [Fact]
        public void WsGetData_SizeThenBytesFromPosition()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                env.Upload(sTicket, "", "a.txt", "hello");
                long nSize;
                byte[] aData;
                // Init reports the file size, 5 for hello, before any bytes are read.
                Assert.True(GWsDmsProcessor.WsGetDataInit(env.Application, env.Context, sTicket, "", "a.txt", out nSize, out sErrText), sErrText);
                Assert.Equal(5, nSize);
                // The position is zero-based: h is 0 and e is 1, so reading from 2 returns the
                // rest of the file, llo.
                Assert.True(GWsDmsProcessor.WsGetDataNext(env.Application, env.Context, sTicket, 2, out aData, out sErrText));
                Assert.Equal(B("llo"), aData);
            }
        }

        [Fact]
        public void WsDownload_SegmentWithLastFlag_AndFull()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                env.Upload(sTicket, "", "a.txt", "hello");
                byte[] aData;
                bool bLast;
                Assert.True(GWsDmsProcessor.WsDownloadStart(env.Application, env.Context, sTicket, "", "a.txt", out sErrText), sErrText);
                // The whole five-byte file comes back in the first segment, and bLast is set on
                // it.
                Assert.True(GWsDmsProcessor.WsDownloadNext(env.Application, env.Context, sTicket, out aData, out bLast, out sErrText));
                Assert.Equal(B("hello"), aData);
                Assert.True(bLast);
                // Reading past the last segment fails. A new WsDownloadStart is needed before the
                // file can be read again, as the next lines do.
                Assert.False(GWsDmsProcessor.WsDownloadNext(env.Application, env.Context, sTicket, out aData, out bLast, out sErrText));

                Assert.True(GWsDmsProcessor.WsDownloadStart(env.Application, env.Context, sTicket, "", "a.txt", out sErrText), sErrText);
                // After a Start, WsDownloadFull returns the entire file in one call without any
                // segment calls.
                Assert.True(GWsDmsProcessor.WsDownloadFull(env.Application, env.Context, sTicket, out aData, out sErrText));
                Assert.Equal(B("hello"), aData);
            }
        }

        [Fact]
        public void WsDeleteRenameCopy_FileAndItsMetadataGoTogether()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                // Metadata sits in a parallel tree under the MetadataPath set by GTestEnv, with
                // one folder per user. Each file's metadata is its file name plus .metadata.xml at
                // the same relative path.
                string sMeta = Path.Combine(env.Folder, "meta", "alice");
                Directory.CreateDirectory(env.AlicePath("sub"));
                env.Upload(sTicket, "", "a.txt", "hello");
                Assert.True(GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "", "a.txt", "<category>x</category>", "", out sErrText), sErrText);
                Assert.True(File.Exists(Path.Combine(sMeta, "a.txt.metadata.xml")));

                // Renaming moves both the data file and its metadata file to the new name.
                Assert.True(GWsDmsProcessor.WsRenameFile(env.Application, env.Context, sTicket, "", "a.txt", "b.txt", out sErrText), sErrText);
                Assert.True(File.Exists(env.AlicePath("b.txt")) && !File.Exists(env.AlicePath("a.txt")));
                Assert.True(File.Exists(Path.Combine(sMeta, "b.txt.metadata.xml")));

                // The two flags after the target name are overwrite and move. Copying to an
                // existing c.txt without overwrite fails, with overwrite it succeeds, and the move
                // flag removes the source, as the following calls show.
                Assert.True(GWsDmsProcessor.WsCopyFile(env.Application, env.Context, sTicket, "", "b.txt", "sub", "c.txt", false, false, out sErrText), sErrText);
                Assert.False(GWsDmsProcessor.WsCopyFile(env.Application, env.Context, sTicket, "", "b.txt", "sub", "c.txt", false, false, out sErrText));
                Assert.True(GWsDmsProcessor.WsCopyFile(env.Application, env.Context, sTicket, "", "b.txt", "sub", "c.txt", true, false, out sErrText), sErrText);
                Assert.True(File.Exists(env.AlicePath("b.txt")) && File.Exists(Path.Combine(sMeta, "sub", "c.txt.metadata.xml")));
                Assert.True(GWsDmsProcessor.WsCopyFile(env.Application, env.Context, sTicket, "", "b.txt", "sub", "d.txt", false, true, out sErrText), sErrText);
                // After the move, neither the source file nor its metadata remains at the old
                // place.
                Assert.False(File.Exists(env.AlicePath("b.txt")) || File.Exists(Path.Combine(sMeta, "b.txt.metadata.xml")));
                Assert.Equal("hello", File.ReadAllText(env.AlicePath("sub", "d.txt")));
                Assert.True(File.Exists(Path.Combine(sMeta, "sub", "d.txt.metadata.xml")));

                Assert.True(GWsDmsProcessor.WsDeleteFile(env.Application, env.Context, sTicket, "sub", "d.txt", out sErrText), sErrText);
                Assert.False(File.Exists(env.AlicePath("sub", "d.txt")) || File.Exists(Path.Combine(sMeta, "sub", "d.txt.metadata.xml")));
                // Deleting a file that no longer exists returns false instead of succeeding.
                Assert.False(GWsDmsProcessor.WsDeleteFile(env.Application, env.Context, sTicket, "sub", "d.txt", out sErrText));
            }
        }

        [Fact]
        public void WsFileExistsInfoContent_OneFile()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText, sCrc;
                env.Upload(sTicket, "", "a.txt", "hello");
                long nSize;
                DateTime dCreated, dModified;
                Assert.True(GWsDmsProcessor.WsFileExists(env.Application, env.Context, sTicket, "", "a.txt", out sErrText));
                Assert.False(GWsDmsProcessor.WsFileExists(env.Application, env.Context, sTicket, "", "b.txt", out sErrText));
                // The modified time equals the second date env.Upload passes, so an upload keeps
                // the modification time the client sends.
                Assert.True(GWsDmsProcessor.WsFileInfo(env.Application, env.Context, sTicket, "", "a.txt", out nSize, out dCreated, out dModified, out sCrc, out sErrText));
                Assert.Equal(5, nSize);
                Assert.Equal(new DateTime(2026, 1, 3), dModified);
                // WsFileContent returns the whole file as bytes in a single call, without Init or
                // Next.
                Assert.Equal(B("hello"), GWsDmsProcessor.WsFileContent(env.Application, env.Context, sTicket, "", "a.txt", out sErrText));
            }
        }

        [Fact]
        public void WsSetGetMetadata_WhatWasSetComesBack()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText, sSystem, sCustom;
                env.Upload(sTicket, "", "a.txt", "hello");
                // Before any metadata is set, the read fails with this fixed message instead of
                // returning empty strings.
                Assert.False(GWsDmsProcessor.WsGetMetadata(env.Application, env.Context, sTicket, "", "a.txt", out sSystem, out sCustom, out sErrText));
                Assert.Equal("Chyba při čtení metadat.", sErrText);
                // System and custom metadata are separate XML fragments, and both come back
                // unchanged.
                Assert.True(GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "", "a.txt", "<title>Smlouva</title>", "<cislo>42</cislo>", out sErrText), sErrText);
                Assert.True(GWsDmsProcessor.WsGetMetadata(env.Application, env.Context, sTicket, "", "a.txt", out sSystem, out sCustom, out sErrText), sErrText);
                Assert.Equal("<title>Smlouva</title>", sSystem);
                Assert.Equal("<cislo>42</cislo>", sCustom);
            }
        }

        [Fact]
        public void CheckDirectDownload_PublishedWithTicketAndDate()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                Directory.CreateDirectory(env.AlicePath("docs"));
                env.Upload(sTicket, "docs", "a.txt", "hello");
                // The publishingticket and publishingto elements in the system metadata are what
                // CheckDirectDownload tests against below.
                Assert.True(GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs", "a.txt",
                    "<publishingticket>T1</publishingticket><publishingto>2099-01-01</publishingto>", "", out sErrText), sErrText);
                // These helpers map a user name and a forward-slash path straight to the data and
                // metadata files using the config file, with no login ticket.
                string sData = GWsIO.GetFileNameForDirectDownload("docs/a.txt", "alice", env.Config.ConfigFileFullName);
                string sMeta = GWsIO.GetMetaFileNameForDirectDownload("docs/a.txt", "alice", env.Config.ConfigFileFullName);
                Assert.Equal("hello", File.ReadAllText(sData));
                Assert.True(GWsIO.CheckDirectDownload(sData, sMeta, "T1", out sErrText), sErrText);
                // A different ticket fails with the text Wrong ticket.
                Assert.False(GWsIO.CheckDirectDownload(sData, sMeta, "T2", out sErrText));
                Assert.Equal("Wrong ticket", sErrText);

                // Rewriting the metadata with a past end date makes the same ticket, valid before,
                // fail with expired, so both the ticket and the date are checked.
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs", "a.txt",
                    "<publishingticket>T1</publishingticket><publishingto>2000-01-01</publishingto>", "", out sErrText);
                Assert.False(GWsIO.CheckDirectDownload(sData, sMeta, "T1", out sErrText));
                Assert.Equal("expired", sErrText);
            }
        }
    }
}
