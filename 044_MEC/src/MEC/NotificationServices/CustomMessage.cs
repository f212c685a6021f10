/*
 * Keeps a reference to the owning NotificationServices host; GetStream returns null, and
 * CloseStream closes the writer it is passed.
 */
#region Using directives

using System.IO;
using System.Xml.Serialization;
using MEC.NotificationServices;

#endregion

namespace MEC.NotificationServices
{
    public class CustomMessage
    {
        private NotificationServices m_Host;

        internal CustomMessage(NotificationServices host)
        {
            m_Host = host;
        }

        public StreamWriter GetStream()
        {
            return null;
        }

        public void CloseStream(StreamWriter sw)
        {
            sw.Close();
        }
    }
}
