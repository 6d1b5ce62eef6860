/*
 * Tests the listing, folder and search operations of GWsDmsProcessor on a fresh GTestEnv. It
 * covers folder lists and trees that hide the system folder, file lists with sizes, dates,
 * wildcard filters and recursion, folder create, move and delete together with their metadata,
 * search by metadata conditions, and full-text search with only short words. Each test logs in as
 * alice and builds its folders and files through the engine or directly on disk. Returned arrays
 * are sorted before comparing, because the tests assert content, not the engine's order.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Telvovio.WsDms.Common;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class ListTests
    {
        [Fact]
        public void WsDirListTree_SubFoldersWithoutSystemFolder()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                string[] aDirs;
                Directory.CreateDirectory(env.AlicePath("a", "b"));
                // The system folder is created directly on disk in alice's root, so the listings
                // below must leave it out.
                Directory.CreateDirectory(env.AlicePath(GWsdmsCommon.C_SYSTEMDIR));
                Assert.True(GWsDmsProcessor.WsDirList(env.Application, env.Context, sTicket, "", out aDirs, out sErrText));
                // WsDirList returns only direct children, so neither b under a nor the system
                // folder appears.
                Assert.Equal(new[] { "a" }, aDirs);
                Assert.True(GWsDmsProcessor.WsDirTree(env.Application, env.Context, sTicket, "", out aDirs, out sErrText));
                // WsDirTree returns every level as a path relative to the root. Separators are
                // normalized to slash and the result is sorted before comparing.
                Assert.Equal(new[] { "a", "a/b" }, aDirs.Select(s => s.Replace('\\', '/')).OrderBy(s => s));
            }
        }

        [Fact]
        public void WsFilesLists_NamesSizesDatesFiltersAndRecursive()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                Directory.CreateDirectory(env.AlicePath("sub"));
                env.Upload(sTicket, "", "x.a", "1");
                env.Upload(sTicket, "", "y.b", "22");
                env.Upload(sTicket, "", "z.c", "333");
                env.Upload(sTicket, "sub", "w.a", "4444");
                Directory.CreateDirectory(env.AlicePath("only", "deep"));
                // The nested path is passed with a backslash. The folder only holds no files, just
                // the subfolder deep.
                env.Upload(sTicket, "only\\deep", "v.a", "55555");
                string[] aFiles, aDirs, aCrc;
                long[] aSizes;
                DateTime[] aCreated, aModified;
                // WsFilesList lists only the given folder, so w.a in sub is not included.
                Assert.True(GWsDmsProcessor.WsFilesList(env.Application, env.Context, sTicket, "", out aFiles, out sErrText));
                Assert.Equal(new[] { "x.a", "y.b", "z.c" }, aFiles.OrderBy(s => s));

                // The returned arrays are parallel: index 0 of sizes and dates belongs to w.a,
                // size 4 for content 4444, with the modified date that env.Upload sent.
                Assert.True(GWsDmsProcessor.WsFilesListInfo(env.Application, env.Context, sTicket, "sub", out aFiles, out aSizes, out aCreated, out aModified, out sErrText));
                Assert.Equal(new[] { "w.a" }, aFiles);
                Assert.Equal(new long[] { 4 }, aSizes);
                Assert.Equal(new DateTime(2026, 1, 3), aModified[0]);

                // Several masks are separated by semicolons, and a file matching any of them is
                // listed. z.c matches neither.
                Assert.True(GWsDmsProcessor.WsFilesInfoList(env.Application, env.Context, sTicket, "", "*.a;*.b", out aFiles, out aSizes, out aCreated, out aModified, out aCrc, out sErrText));
                Assert.Equal(new[] { "x.a", "y.b" }, aFiles.OrderBy(s => s));

                // The true flag asks for recursion: every file under the root comes back with its
                // relative path, and aDirs lists the folders.
                Assert.True(GWsDmsProcessor.WsGetAllFilesInfo(env.Application, env.Context, sTicket, "", true, out aFiles, out aDirs, out aSizes, out aCreated, out aModified, out aCrc, out sErrText));
                // Mono vklada za koncove zpetne lomitko jeste '/'
                Assert.Equal(new[] { "only/deep/v.a", "sub/w.a", "x.a", "y.b", "z.c" }, aFiles.Select(s => s.Replace('\\', '/').TrimStart('/')).OrderBy(s => s));
                // slozka jen s podslozkou nesmi rozhodit pole velikosti a datumu
                Assert.Equal(new long[] { 5, 4, 1, 2, 3 }, aFiles.Zip(aSizes, (s, n) => new { s, n }).OrderBy(x => x.s.TrimStart('/')).Select(x => x.n));
                // The created, modified and hash arrays must each have one entry per file, five
                // here.
                Assert.Equal(new[] { 5, 5, 5 }, new[] { aCreated.Length, aModified.Length, aCrc.Length });
                // aDirs holds every folder at any depth, including only, which has no files of its
                // own.
                Assert.Equal(new[] { "only", "only/deep", "sub" }, aDirs.Select(s => s.Replace('\\', '/').TrimStart('/')).OrderBy(s => s));
            }
        }

        [Fact]
        public void WsDirMakeMoveDelete_FoldersWithTheirMetadata()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                string sMeta = Path.Combine(env.Folder, "meta", "alice");
                // Creating docs a second time fails, so an existing folder is not treated as
                // success.
                Assert.True(GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs", out sErrText), sErrText);
                Assert.False(GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs", out sErrText));
                env.Upload(sTicket, "docs", "a.txt", "hello");
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs", "a.txt", "<title>t</title>", "", out sErrText);

                // Moving a folder also moves its metadata folder, so a.txt's metadata follows it
                // to moved.
                Assert.True(GWsDmsProcessor.WsDirMove(env.Application, env.Context, sTicket, "docs", "moved", out sErrText), sErrText);
                Assert.True(File.Exists(env.AlicePath("moved", "a.txt")) && !Directory.Exists(env.AlicePath("docs")));
                Assert.True(File.Exists(Path.Combine(sMeta, "moved", "a.txt.metadata.xml")));

                Assert.True(GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "empty", out sErrText), sErrText);
                // The flag is false for the empty folder and true for moved, which still holds
                // a.txt. After that, neither the data folder nor its metadata folder exists.
                Assert.True(GWsDmsProcessor.WsDirDelete(env.Application, env.Context, sTicket, "empty", false, out sErrText), sErrText);
                Assert.True(GWsDmsProcessor.WsDirDelete(env.Application, env.Context, sTicket, "moved", true, out sErrText), sErrText);
                Assert.False(Directory.Exists(env.AlicePath("moved")) || Directory.Exists(Path.Combine(sMeta, "moved")));
            }
        }

        [Fact]
        public void WsFilesFindByMeta_FilesWhoseMetadataMatchAllQueries()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                string[] aFiles, aFolders;
                Directory.CreateDirectory(env.AlicePath("docs"));
                // Three files go in docs, one in docs\sub and one in the root, so the scope of
                // PathName can be checked.
                foreach (string sName in new[] { "a.txt", "b.txt", "c.txt" })
                {
                    env.Upload(sTicket, "docs", sName, "hello");
                }
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs", "a.txt", "<category>x</category><created>2026-01-02</created>", "", out sErrText);
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs", "b.txt", "<category>x</category><created>2025-05-05</created>", "", out sErrText);
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs", "c.txt", "<category>y</category>", "", out sErrText);
                Directory.CreateDirectory(env.AlicePath("docs", "sub"));
                env.Upload(sTicket, "docs\\sub", "d.pdf", "hello");
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "docs\\sub", "d.pdf", "<category>x</category><created>2025-05-05</created>", "", out sErrText);
                env.Upload(sTicket, "", "r.txt", "hello");
                GWsDmsProcessor.WsSetMetadata(env.Application, env.Context, sTicket, "", "r.txt", "<category>x</category><created>2025-05-05</created>", "", out sErrText);

                // A query is a field name, an operator such as @IS and a value. From the root,
                // every file with category x is found at any depth, while c.txt with category y is
                // not.
                Assert.True(GWsDmsProcessor.WsFilesFindByMeta(env.Application, env.Context, sTicket, "", new[] { "category @IS=x" }, out aFiles, out aFolders, out sErrText));
                Assert.Equal(new[] { "a.txt", "b.txt", "d.pdf", "r.txt" }, aFiles.OrderBy(s => s));
                // hleda se ve slozce PathName i pod ni, slozky vracene od korene uzivatele
                Assert.True(GWsDmsProcessor.WsFilesFindByMeta(env.Application, env.Context, sTicket, "docs", new[] { "category @IS=x" }, out aFiles, out aFolders, out sErrText), sErrText);
                // Pairing each folder with its file shows that the file in docs\sub lies inside
                // the docs scope and that r.txt in the root does not.
                Assert.Equal(new[] { "docs a.txt", "docs b.txt", "docs\\sub d.pdf" }, aFolders.Zip(aFiles, (f, n) => f + " " + n).OrderBy(s => s));
                // Several queries must all match: only a.txt has category x and also that created
                // value.
                GWsDmsProcessor.WsFilesFindByMeta(env.Application, env.Context, sTicket, "", new[] { "category @IS=x", "created @IS=2026-01-02" }, out aFiles, out aFolders, out sErrText);
                Assert.Equal(new[] { "a.txt" }, aFiles);
                // @ISEMPTY matches files whose metadata lacks the element. c.txt is the only file
                // with metadata but no created element.
                GWsDmsProcessor.WsFilesFindByMeta(env.Application, env.Context, sTicket, "", new[] { "created @ISEMPTY" }, out aFiles, out aFolders, out sErrText);
                Assert.Equal(new[] { "c.txt" }, aFiles);
                // @ISEARLIER compares created as a date. The three files with the older value
                // pass, and a.txt with the later one is excluded.
                GWsDmsProcessor.WsFilesFindByMeta(env.Application, env.Context, sTicket, "", new[] { "category @IS=x", "created @ISEARLIER=2026-01-01" }, out aFiles, out aFolders, out sErrText);
                Assert.Equal(new[] { "b.txt", "d.pdf", "r.txt" }, aFiles.OrderBy(s => s));
                // With @ISLATER alone, only a.txt qualifies. c.txt, which has no created element,
                // is not matched.
                GWsDmsProcessor.WsFilesFindByMeta(env.Application, env.Context, sTicket, "", new[] { "created @ISLATER=2026-01-01" }, out aFiles, out aFolders, out sErrText);
                Assert.Equal(new[] { "a.txt" }, aFiles);
            }
        }

        [Fact]
        public void WsFullTextSearch_ShortWordsGiveEmptyTableWithoutSearch()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sErrText;
                // Both terms are built from short words, ab and x with OR, and the result is a
                // table with no rows.
                DataTable dt = GWsDmsProcessor.WsFullTextSearch(env.Application, env.Context, env.Login(), "", new[] { "ab", "x OR" }, out sErrText);
                Assert.Equal(0, dt.Rows.Count);
                // The table still carries its columns, with file first, even though nothing was
                // searched.
                Assert.Equal("file", dt.Columns[0].ColumnName);
            }
        }
    }
}
