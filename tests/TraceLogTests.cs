/*
 * Checks the side outputs of operations: the trace file switched by WsSetTrace, the daily log file
 * under trace/LOGOUTDIR and the XML messages written into consumer folders. Each output is
 * controlled by a global config key (TraceEnable, LogEnabled, MessagingEnabled). The tests also
 * check that the session tickets in use do not show up in trace or log text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Telvovio.WsDms.Common;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class TraceLogTests
    {
        [Fact]
        public void WsTraces_SwitchedInConfigWrittenListedDownloaded()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                string[] aTraces;
                byte[] aData;
                bool bLast;
                // WsSetTrace stores the switch as TraceEnable in the global section, which is read
                // back through a fresh GMainWsdmsConfig.
                Assert.True(GWsDmsProcessor.WsSetTrace(env.Application, env.Context, sTicket, true, out sErrText));
                Assert.Equal("TRUE", new GMainWsdmsConfig(env.Config.ConfigFileFullName).Load(null, "TraceEnable", ""));
                Assert.True(GWsDmsProcessor.WsGetTracesList(env.Application, env.Context, sTicket, out aTraces, out sErrText));
                // Exactly one listed trace must end with _WSDMS_TRACE.TXT, because Single throws
                // if there are none or several.
                string sTrace = aTraces.Single(s => s.EndsWith("_WSDMS_TRACE.TXT"));
                Assert.True(GWsDmsProcessor.WsDownloadTraceStart(env.Application, env.Context, sTicket, sTrace, out sErrText));
                // The trace comes back in one chunk, so bLast is true on the first
                // WsDownloadTraceNext. The trace already records the WsGetTracesList call.
                Assert.True(GWsDmsProcessor.WsDownloadTraceNext(env.Application, env.Context, sTicket, out aData, out bLast, out sErrText));
                Assert.True(bLast);
                Assert.Contains("[WsGetTracesList]", Encoding.UTF8.GetString(aData));
                string sOther = env.Login();
                string sTraceText = File.ReadAllText(Path.Combine(env.Folder, "trace", sTrace));
                // A second login happens after the download, and neither ticket may appear in the
                // trace file.
                Assert.DoesNotContain(sTicket, sTraceText);
                Assert.DoesNotContain(sOther, sTraceText);

                Assert.True(GWsDmsProcessor.WsSetTrace(env.Application, env.Context, sTicket, false, out sErrText));
                Assert.Equal("FALSE", new GMainWsdmsConfig(env.Config.ConfigFileFullName).Load(null, "TraceEnable", ""));
            }
        }

        [Fact]
        public void GLog_OperationsWriteLogLinesWhenEnabled()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login(), sErrText;
                env.Upload(sTicket, "", "a.txt", "hello");
                GWsDmsProcessor.WsDeleteFile(env.Application, env.Context, sTicket, "", "a.txt", out sErrText);
                // The log is named by today's date as yyyyMMdd_WSDMS_LOG.TXT. A delete is logged
                // as DELETE FILE with the folder and the file in brackets.
                string sLog = Path.Combine(env.Folder, "trace", "LOGOUTDIR", DateTime.Now.ToString("yyyyMMdd") + "_WSDMS_LOG.TXT");
                Assert.Contains("DELETE FILE [] [a.txt]", File.ReadAllText(sLog));
                Assert.DoesNotContain(sTicket, File.ReadAllText(sLog));

                // LogEnabled is turned off without a new login, and the directory creation that
                // follows adds no line.
                env.Set(null, "LogEnabled", "FALSE");
                GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs", out sErrText);
                Assert.DoesNotContain("DIR CREATED", File.ReadAllText(sLog));
            }
        }

        [Fact]
        public void GMsgQueue_OneMessagePerConsumerAndEvent()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sErrText;
                string sFirst = Path.Combine(env.Folder, "msg1"), sSecond = Path.Combine(env.Folder, "msg2");
                // MessageConsumers lists folders separated by semicolons, and each folder receives
                // its own copy of a message.
                env.Set(null, "MessageConsumers", sFirst + ";" + sSecond);
                string sTicket = env.Login();
                Assert.True(GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs", out sErrText), sErrText);
                foreach (string sConsumer in new[] { sFirst, sSecond })
                {
                    XmlDocument doc = new XmlDocument();
                    // Each consumer folder holds exactly one XML file. Its Message root has Event
                    // NEWDIR and a PathName Param naming the new folder.
                    doc.Load(Directory.GetFiles(sConsumer).Single());
                    Assert.Equal("NEWDIR", doc.DocumentElement.GetAttribute("Event"));
                    Assert.Equal("docs", doc.SelectSingleNode("/Message/Param[@Name='PathName']").InnerText);
                }

                env.Set(null, "MessagingEnabled", "FALSE");
                sTicket = env.Login();
                GWsDmsProcessor.WsDirMake(env.Application, env.Context, sTicket, "docs2", out sErrText);
                // With MessagingEnabled off, the second directory adds no file, so the first
                // consumer still has only one.
                Assert.Single(Directory.GetFiles(sFirst));
            }
        }
    }
}
