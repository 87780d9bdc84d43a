/*
 * Requests inbox messages through MyWebRequest with the given search text and fills an observable
 * collection with one LogsInbox per sms element. The constructor fetches the document before
 * calling Bind, so if the request throws, that error is logged there and Bind never runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace EvdaTia
{
    public class LogsInbox
    {
        public string Smsrecv { get; set; }
        public string Sender { get; set; }
        public string Message { get; set; }
        public string Cost { get; set; }
    }

    public class MakeLogsInbox
    {
        public XmlDocument doc { get; set; }
        private ObservableCollection<LogsInbox> logsInbox = new ObservableCollection<LogsInbox>();

        public MakeLogsInbox(string search)
        {
            try
            {
                MyWebRequest request = new MyWebRequest(true, true, true, Settings.Inbox, search);

                doc = request.GetDoc;

                Bind();
            }
            catch (Exception e)
            {
                Logging.Log("makelogsinbox",e);
            }
        }

        public ObservableCollection<LogsInbox> logsInboxCollection
        {
            get {return logsInbox;}
        }

        private void Bind()
        {
            try
            {
                XmlNodeList log = doc.GetElementsByTagName("sms");

                for (int i = 0; i < log.Count; i++)
                {
                    // Children 0 to 3 fill Smsrecv, Sender, Message (passed through
                    // HtmlSwitch.CheckString) and Cost. An sms element with fewer than four
                    // children throws and stops the loop.
                    logsInbox.Add(new LogsInbox()
                    {
                        Smsrecv = log[i].ChildNodes[0].InnerText,
                        Sender = log[i].ChildNodes[1].InnerText,
                        Message = HtmlSwitch.CheckString(log[i].ChildNodes[2].InnerText),
                        Cost = log[i].ChildNodes[3].InnerText
                    });
                }
            }
            catch (Exception e)
            {
                // Errors are only logged when Settings.ConnectionProblem is false, and rows added
                // before the error stay in the collection.
                if (!Settings.ConnectionProblem)
                    Logging.Log("MakeLogsInbox Bind",e);
            }
        }
    }
}
