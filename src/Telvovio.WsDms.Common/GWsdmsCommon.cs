// Náhrada knihovny výrobce Telvovio.WsDms.Common, kterou engine používá: jen členy, které engine volá.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Telvovio.WsDms.Common
{
    #region GWsdmsCommon
    public class GWsdmsCommon
    {
        #region Konstanty
        /// <summary>
        /// systemova slozka, kterou vypisy skryvaji a kontrola cest odmita (velkymi pismeny)
        /// </summary>
        public const string C_SYSTEMDIR = "WSDMS_SYSTEM";
        #endregion

        /// <summary>
        /// Uloziste uzivatelu ve vychozim konfiguracnim souboru
        /// </summary>
        public static GUserConfig UsersConfigStore()
        {
            return UsersConfigStore(string.Empty);
        }

        /// <summary>
        /// Uloziste uzivatelu v danem konfiguracnim souboru, prazdne jmeno = vychozi soubor
        /// </summary>
        public static GUserConfig UsersConfigStore(string sConfigFileName)
        {
            bool bDefault = sConfigFileName == null || sConfigFileName.Trim().Length == 0;
            return new GUserConfig(bDefault ? new GMainWsdmsConfig() : new GMainWsdmsConfig(sConfigFileName));
        }

        /// <summary>
        /// Ulozi hodnotu uzivatele do vychoziho konfiguracniho souboru
        /// </summary>
        public static void SetParamForUser(string sUser, string sKey, string sValue)
        {
            GMainWsdmsConfig cfg = new GMainWsdmsConfig();
            cfg.Save(sUser, sKey, sValue);
            cfg.SaveDocument();
        }

        /// <summary>
        /// SHA-1 obsahu souboru hexadecimalne
        /// </summary>
        public static string FileSHA1(string sFileName)
        {
            using (FileStream fs = File.OpenRead(sFileName))
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
            }
        }
    }
    #endregion
}
