// Náhrada knihovny výrobce Telvovio.WsDms.Common, kterou engine používá: jen členy, které engine volá.
using System;
using System.IO;
using System.Xml;

namespace Telvovio.WsDms.Common
{
    #region GMessageParam
    public class GMessageParam
    {
        public GMessageParam(string sName, string sValue)
        {
            Name = sName;
            Value = sValue;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
    #endregion

    #region GMessaging
    /// <summary>
    /// Zpravy pro konzumenty : konzument je slozka, kazda zprava jeden XML soubor v ni
    /// </summary>
    public class GMessaging
    {
        /// <summary>
        /// A null or blank consumer writes nothing and raises no error.
        /// </summary>
        public static void WriteMsg(string sConsumer, string sEvent, params GMessageParam[] aParams)
        {
            if (sConsumer == null || sConsumer.Trim().Length == 0)
            {
                return;
            }
            string sFolder = sConsumer.Trim();
            // Creating a folder that already exists does nothing, so each call may run this step.
            Directory.CreateDirectory(sFolder);
            XmlDocument doc = new XmlDocument();
            XmlElement oMsg = (XmlElement)doc.AppendChild(doc.CreateElement("Message"));
            oMsg.SetAttribute("Event", sEvent);
            // Local time with milliseconds, written in the same format for every message.
            oMsg.SetAttribute("Time", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
            foreach (GMessageParam prm in aParams)
            {
                XmlElement oParam = (XmlElement)oMsg.AppendChild(doc.CreateElement("Param"));
                oParam.SetAttribute("Name", prm.Name);
                // A null parameter value becomes empty text.
                oParam.InnerText = prm.Value ?? "";
            }
            // The time prefix makes file names sort in creation order, and the GUID keeps two
            // messages written within the same millisecond apart; sEvent goes into the name
            // unchanged.
            string sName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + sEvent + "_" + Guid.NewGuid().ToString("N") + ".xml";
            doc.Save(Path.Combine(sFolder, sName));
        }
    }
    #endregion
}
