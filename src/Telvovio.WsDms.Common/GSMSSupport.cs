// Náhrada knihovny výrobce Telvovio.WsDms.Common, kterou engine používá: jen členy, které engine volá.
using System;
using System.Net;
using System.Net.Mail;

namespace Telvovio.WsDms.Common
{
    #region GSMSSupport
    /// <summary>
    /// Odeslani SMS pres e-mailovou branu operatora (SMTP)
    /// </summary>
    public class GSMSSupport
    {
        #region Konstanty
        public const string C_O2GATEWAY = "sms.cz.o2.com";
        public const string C_SENDER = "wsdms@localhost";
        #endregion

        private readonly string msHost;
        private readonly int miPort;
        private readonly string msUser;
        private readonly string msPassword;

        public GSMSSupport(string sHost, int iPort, string sUser, string sPassword)
        {
            msHost = sHost;
            miPort = iPort;
            msUser = sUser;
            msPassword = sPassword;
        }

        /// <summary>
        /// Odesle text na e-mailovou branu O2 pro dane telefonni cislo
        /// </summary>
        public void Send_O2(string sPhone, string sText)
        {
            string sTo = sPhone.Trim().Replace(" ", "").TrimStart('+') + "@" + C_O2GATEWAY;
            using (MailMessage msg = new MailMessage(C_SENDER, sTo, "WsDMS", sText))
            using (SmtpClient client = new SmtpClient(msHost, miPort))
            {
                if (msUser != null && msUser.Trim().Length > 0)
                {
                    client.Credentials = new NetworkCredential(msUser, msPassword);
                }
                client.Send(msg);
            }
        }
    }
    #endregion
}
