/*
 * Requests the sent-message log, or the scheduled one, from the outbox endpoint and turns each sms
 * element into a LogsOutbox entry for binding. The constructor makes the request and then calls
 * Bind; all errors are caught and logged, which can leave the collection empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace EvdaTia
{
    public class LogsOutbox
    {
        public string Smsreq { get; set; }
        public string Smsrecv { get; set; }
        public string Recipient { get; set; }
        public string Message { get; set; }
        public string Status { get; set; }
        public string Cost { get; set; }
    }

    public class MakeLogsOutbox
    {
        public XmlDocument doc { get; set; }
        private ObservableCollection<LogsOutbox> logsOutbox = new ObservableCollection<LogsOutbox>();

        /// <summary>
        /// search is appended to the query as given, so it carries its own "&amp;" separators;
        /// scheduled adds "&amp;action=scheduled" ahead of it.
        /// </summary>
        public MakeLogsOutbox(bool scheduled, string search)
        {
            try
            {
                if (scheduled)
                {
                    MyWebRequest request = new MyWebRequest(true, true, true, Settings.Outbox, "&action=scheduled" + search);

                    doc = request.GetDoc;
                }
                else
                {
                    MyWebRequest request = new MyWebRequest(true, true, true, Settings.Outbox, search);

                    doc = request.GetDoc;
                                            
                    // In develop mode, a copy of the reply is written to outbox.xml in the app
                    // folder.
                    if(Settings.DevelopMode && doc != null)
                    doc.Save(Settings.Folder + "outbox.xml");
                }

                Bind();
            }
            catch (Exception e)
            {
                Logging.Log("makelogsoutbox",e);
            }
        }

        public ObservableCollection<LogsOutbox> logsOutboxCollection
        {
            get {return logsOutbox;}
        }

        private void Bind()
        {
            try
            {
                XmlNodeList log = doc.GetElementsByTagName("sms");

                for (int i = 0; i < log.Count; i++)
                {
                    // Six children are read by position into Smsreq, Smsrecv, Recipient, Message,
                    // Status and Cost, with the message entity-decoded. An element with fewer
                    // children throws and ends the loop, keeping the entries already added.
                    logsOutbox.Add(new LogsOutbox()
                    {
                        Smsreq = log[i].ChildNodes[0].InnerText,
                        Smsrecv = log[i].ChildNodes[1].InnerText,
                        Recipient = log[i].ChildNodes[2].InnerText,
                        Message = HtmlSwitch.CheckString(log[i].ChildNodes[3].InnerText),
                        Status = log[i].ChildNodes[4].InnerText,
                        Cost = log[i].ChildNodes[5].InnerText
                    });
                }
            }
            catch (Exception e)
            {
                if (!Settings.ConnectionProblem)
                    Logging.Log("MakeLogsOutbox Bind",e);
            }
        }


    }
}
