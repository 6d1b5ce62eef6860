using System;
using Telvovio.WsDms.Engine;
using Xunit;

namespace Telvovio.WsDms.Tests
{
    public class LoginTests
    {
        [Fact]
        public void WsHello_ReturnsServiceHello()
        {
            Assert.Equal("Hello-Telvovio.WsDms.Server-5", GWsDmsProcessor.WsHello());
        }

        [Fact]
        public void WsConnectPlain_RightPasswordGivesWorkingTicket_WrongOrUnknownRefused()
        {
            using (GTestEnv env = new GTestEnv())
            {
                string sTicket = env.Login();
                Assert.NotNull(GWsSession.GetSession(env.Application, sTicket));

                string sBad, sErrText;
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "alice", "spatne", out sBad, out sErrText));
                Assert.Equal("Chyba při napojení : Chybné heslo", sErrText);
                Assert.False(GWsDmsProcessor.WsConnectPlain(env.Application, env.Context, "bob", "heslo", out sBad, out sErrText));
                Assert.Equal("Chyba při napojení : Neznámý uživatel [user : bob]", sErrText);
                Assert.Equal("", sBad);
            }
        }
    }
}
