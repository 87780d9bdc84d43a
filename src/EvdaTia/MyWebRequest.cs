/*
 * Each instance makes exactly one form-encoded POST in its constructor and keeps the response
 * text. It also sets the shared Settings.ConnectionProblem flag on every call, true on any failure
 * and false on success, which callers read before logging. GetDoc parses the text lazily, once,
 * into a cached document. Read pulls a child field's text from an answer node. GetHostIpMacAddress
 * stores the first active adapter's MAC in Settings.Mac.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Web;
using System.Xml;

namespace EvdaTia
{
    public class MyWebRequest
    {
        /// <summary>
        /// Stays "" when the request fails, so GetResponse then returns "".
        /// </summary>
        private string response = "";
        private XmlDocument doc;

        public MyWebRequest(bool boot, bool isXml, bool useLogin, string url, string query)
        {
            try
            {
                string postData = query ?? "";
                if (useLogin)
                {
                    // Example: Login "a b" and query "&x=1" give "username=a+b&password=…&x=1".
                    // Without useLogin the query is sent as is, leading "&" included.
                    postData = "username=" + HttpUtility.UrlEncode(Settings.Login) + "&password=" + HttpUtility.UrlEncode(Settings.Pass) + postData;
                }
                byte[] data = Encoding.UTF8.GetBytes(postData);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Uses the UTF-8 byte count, not the character count, so non-ASCII text gets the
                // right length.
                request.ContentLength = data.Length;
                // When Proxy is on, the system proxy is used with the current Windows credentials.
                // When it is off, Proxy is set to null, which bypasses even the system proxy.
                if (Settings.Proxy)
                {
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    request.Proxy = null;
                }

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (WebResponse webResponse = request.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    response = reader.ReadToEnd();
                }
                Settings.ConnectionProblem = false;
            }
            catch (Exception ex)
            {
                // HttpWebRequest.GetResponse also throws WebException for HTTP error statuses. So
                // every failure lands here, where it is only written to the console.
                Settings.ConnectionProblem = true;
                Console.WriteLine("MyWebRequest " + url + ": " + ex.Message);
            }
        }

        public string GetResponse
        {
            get { return response; }
        }

        public XmlDocument GetDoc
        {
            get
            {
                // Parsed on first use, then cached. An empty or non-XML response makes LoadXml
                // throw, and the result is an empty document with no elements.
                if (doc == null)
                {
                    doc = new XmlDocument();
                    try
                    {
                        doc.LoadXml(response);
                    }
                    catch (XmlException)
                    {
                        doc = new XmlDocument();
                    }
                }
                return doc;
            }
        }

        // the text of a field of an answer (or of a file in the same form), "" when it is missing
        public static string Read(XmlNode node, string name)
        {
            // The name is an XPath relative to node, so only a direct child counts, and only the
            // first one is used.
            XmlNode child = node.SelectSingleNode(name);
            return child == null ? "" : child.InnerText;
        }

        public static void GetHostIpMacAddress()
        {
            try
            {
                // Takes the first interface, in the order the system lists them, that is up and
                // not loopback. Settings.Mac stays unchanged when there is none.
                // PhysicalAddress.ToString writes hex digits without separators.
                NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                if (nic != null)
                {
                    Settings.Mac = nic.GetPhysicalAddress().ToString();
                }
            }
            catch (Exception ex)
            {
                Logging.Log("mywebrequest gethostipmacaddress", ex);
            }
        }
    }
}
