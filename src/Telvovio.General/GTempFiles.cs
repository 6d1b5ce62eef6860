// Náhrada knihovny výrobce Telvovio.General, kterou engine používá: jen členy, které engine volá.
using System;
using System.IO;

namespace Telvovio.General
{
    #region GTempFiles
    public class GTempFiles
    {
        /// <summary>
        /// Vytvori novy prazdny soubor s jedinecnym jmenem ve slozce a vrati jeho plne jmeno
        /// </summary>
        public static string CreateTempFile(string sFolder, string sPrefix, string sExtension)
        {
            if (!Directory.Exists(sFolder))
            {
                Directory.CreateDirectory(sFolder);
            }
            string sName = Path.Combine(sFolder, sPrefix + Guid.NewGuid().ToString("N") + "." + sExtension.TrimStart('.'));
            using (new FileStream(sName, FileMode.CreateNew, FileAccess.Write))
            {
            }
            return sName;
        }
    }
    #endregion
}
