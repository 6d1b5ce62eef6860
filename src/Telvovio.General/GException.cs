// Náhrada knihovny výrobce Telvovio.General, kterou engine používá: jen členy, které engine volá.
using System;

namespace Telvovio.General
{
    #region Vyjimky
    /// <summary>
    /// Vyjimka s cislem chyby a cislem mista, kde vznikla
    /// </summary>
    public class GException : Exception
    {
        public GException(int iErrorCode, int iPlaceCode, Exception oInner, string sDetail)
            : base("Chyba " + iErrorCode.ToString() + " [" + iPlaceCode.ToString() + "] : " + sDetail, oInner)
        {
        }
    }

    /// <summary>
    /// Chybejici (null) argument s cislem chyby
    /// </summary>
    public class GArgumentNullException : ArgumentNullException
    {
        public GArgumentNullException(int iErrorCode, string sParamName)
            : base(sParamName, "Chyba " + iErrorCode.ToString() + " : argument nemá hodnotu null.")
        {
        }
    }
    #endregion
}
