/*
 * Fetches the inbox auto-respond options from the server on each start, caches them in an XML file
 * and parses them into an InboxSetting, which MakeXml can write back. Start always downloads
 * before Bind. A file that won't load is deleted and Start is retried, up to three times per
 * instance.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;

namespace EvdaTia
{
    public class InboxSetting
    {
        public bool IsAutoRespond { get; set; }
        public string AutoRespondMessage { get; set; }
    }

    public class MakeInboxSettings
    {
        static private bool boot = true;
        public static XmlDocument doc;
        private int crashTimes = 0;
        /// <summary>
        /// Starts with default values and is replaced only when an inbox_options element is found.
        /// </summary>
        private InboxSetting inboxSetting = new InboxSetting();

        public MakeInboxSettings(bool bootStart)
        {
            Start(bootStart);
        }

        private void Start(bool bootStart)
        {
            try
            {
                boot = bootStart;

                doc = new XmlDocument();
                // Always downloads; if the reply has no root element, the older cached file is
                // kept and read.
                makeConnection();
                Bind();
            }
            catch (Exception e)
            {
                Logging.Log("makeinbox settings start", e);
            }
        }

        public void makeConnection()
        {
            MyWebRequest request = new MyWebRequest(boot, true, true, Settings.SyncTelephonebook, "&action=download_inbox_options");

            if (request.GetDoc.DocumentElement != null)
            {
                request.GetDoc.Save(Settings.FileNameInboxSettings);
            }
        }

        public InboxSetting InboxSettings
        {
            get {return inboxSetting;}
        }

        private void Bind()
        {
            try
            {
                try
                {
                    doc.Load(Settings.FileNameInboxSettings);
                }
                catch (Exception)
                {
                    // Execution continues after the retry without returning, so the code below
                    // reads the static doc as the nested Start left it, and the settings may be
                    // assigned twice.
                    File.Delete(Settings.FileNameInboxSettings);
                    if (crashTimes != 3)
                    {
                        crashTimes++;
                        Start(true);
                    }
                }

                XmlNode fixedNode = doc.GetElementsByTagName("inbox_options")[0];

                if (fixedNode != null)
                {
                    // Children are read by position: status first, where exactly "1" means on,
                    // then the message.
                    inboxSetting = new InboxSetting
                    {
                        IsAutoRespond = fixedNode.ChildNodes[0].InnerText == "1",
                        AutoRespondMessage = fixedNode.ChildNodes[1].InnerText
                    };
                }
            }
            catch (Exception ex)
            {
                if (!Settings.ConnectionProblem)
                {
                    Logging.Log("MakeInboxSettings Bind [crash times=" + crashTimes + "]",ex);

                    // Retries only while under three attempts, and only if a file exists to
                    // delete.
                    if (crashTimes != 3 && File.Exists(Settings.FileNameInboxSettings))
                    {
                        File.Delete(Settings.FileNameInboxSettings);
                        crashTimes++;
                        Start(true);
                    }
                }
            }
        }

        public void MakeXml()
        {
            try
            {
                using (XmlWriter writer = XmlWriter.Create(Settings.FileNameInboxSettings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("response");
                    writer.WriteStartElement("inbox_options");
                    // Writes "1" or "0" so Bind reads it back unchanged.
                    writer.WriteElementString("autoresponse_status", inboxSetting.IsAutoRespond ? "1":"0");
                    writer.WriteElementString("autorespond_message", inboxSetting.AutoRespondMessage);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                Logging.Log("MakeInboxSettings makexml", e);
            }
        }
    }
}
