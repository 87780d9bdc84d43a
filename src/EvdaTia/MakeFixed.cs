/*
 * Loads a list of fixed messages from a cached XML file, downloading it first when the file is
 * missing, and can write the list back. Start creates a fresh static document, downloads if
 * needed, then Bind parses each fixed element into a Fixed. A file that won't load or parse is
 * deleted and Start is retried, which downloads it again, up to three times per instance. MakeXml
 * writes the elements in the same order Bind reads them by position.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml;
using System.IO;

namespace EvdaTia
{
    public class Fixed
    {
        public string Fixed_id { get; set; }
        public string Fixed_lng { get; set; }
        public string Fixed_msg { get; set; }
        public string Last_fixed_update { get; set; }

        /// <summary>
        /// Joins the whitespace-split message with single spaces, so line breaks and tabs become
        /// spaces, then prefixes the language; "NL" and "Hi\nthere" give "NL: Hi there". Split with
        /// no options keeps empty entries, so two spaces in a row stay two.
        /// </summary>
        public string Fixed_header
        {
            get
            {
                string[] splitWord = Fixed_msg.Split();
                string fixedText = "";
                foreach (string s in splitWord)
                {
                    fixedText += s + " ";
                }

                // Drops the trailing space; an empty message becomes "" because Split yields one
                // empty entry.
                fixedText = fixedText.Substring(0, fixedText.Length - 1);

                return Fixed_lng + ": " + fixedText;
            }
        }
    }


    public class MakeFixed
    {
        /// <summary>
        /// Static: set by every Start and read by makeConnection, so the last instance started
        /// decides the flag.
        /// </summary>
        static private bool boot = true;
        public static XmlDocument doc;
        /// <summary>
        /// Counts retries for this instance; compared with 3, so there are at most three restarts.
        /// </summary>
        private int crashTimes = 0;
        private ObservableCollection<Fixed> fixedMsg = new ObservableCollection<Fixed>();

        public MakeFixed(bool bootStart)
        {
            Start(bootStart);
        }

        private void Start(bool bootStart)
        {
            try
            {
                boot = bootStart;

                doc = new XmlDocument();
                
                if (!System.IO.File.Exists(Settings.FileNameFixedmsg))
                {
                    makeConnection();
                }
                Bind();
            }
            catch (Exception e)
            {
                Logging.Log("makefixed start", e);
            }

        }

        /// <summary>
        /// Saves the server reply over the local file only when it has a root element.
        /// </summary>
        public void makeConnection()
        {
            MyWebRequest request = new MyWebRequest(boot, true, true, Settings.SyncTelephonebook, "&action=download_fixed");

            if (request.GetDoc.DocumentElement != null)
            {
                request.GetDoc.Save(Settings.FileNameFixedmsg);
            }
        }

        public ObservableCollection<Fixed> FixedCollection
        {
            get {return fixedMsg;}
        }

        private void Bind()
        {
            try
            {
                try
                {
                    doc.Load(Settings.FileNameFixedmsg);
                }
                catch (Exception)
                {
                    // Deletes the unreadable file so the retried Start downloads a new one; after
                    // three retries the collection stays empty.
                    File.Delete(Settings.FileNameFixedmsg);
                    if (crashTimes != 3)
                    {
                        crashTimes++;
                        Start(true);
                    }
                    return;
                }

                XmlNodeList fixedNodes = doc.GetElementsByTagName("fixed");

                if (fixedNodes != null)
                {
                    for (int i = 0; i < fixedNodes.Count; i++)
                    {
                        // Children are read by position: id, language, message, last update. The
                        // message is entity-decoded.
                        fixedMsg.Add(new Fixed
                        {
                            Fixed_id = fixedNodes[i].ChildNodes[0].InnerText,
                            Fixed_lng = fixedNodes[i].ChildNodes[1].InnerText,
                            Fixed_msg = HtmlSwitch.CheckString(fixedNodes[i].ChildNodes[2].InnerText),
                            Last_fixed_update = fixedNodes[i].ChildNodes[3].InnerText
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // During a known connection problem, nothing is logged or retried.
                if (!Settings.ConnectionProblem)
                {
                    Logging.Log("MakeFixed Bind [crash times=" + crashTimes + "]", ex);

                    if (crashTimes != 3 && File.Exists(Settings.FileNameFixedmsg))
                    {
                        File.Delete(Settings.FileNameFixedmsg);
                        crashTimes++;
                        Start(true);
                    }                    
                }
            }
        }

        /// <summary>
        /// Overwrites the cached file from the current collection, in the layout Bind expects.
        /// </summary>
        public void MakeXml()
        {
            try
            {
                using (XmlWriter writer = XmlWriter.Create(Settings.FileNameFixedmsg))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("response");

                    foreach (Fixed fixedTekst in this.FixedCollection)
                    {
                        writer.WriteStartElement("fixed");

                        writer.WriteElementString("fixed_id", fixedTekst.Fixed_id);
                        writer.WriteElementString("fixed_lng", fixedTekst.Fixed_lng);
                        writer.WriteElementString("fixed_msg", fixedTekst.Fixed_msg);
                        writer.WriteElementString("last_fixed_update", fixedTekst.Last_fixed_update);
                        writer.WriteEndElement();
                    }


                    // response element
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    // end file
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                Logging.Log("MakeFixed makexml", e);
            }
        }
    }
}
