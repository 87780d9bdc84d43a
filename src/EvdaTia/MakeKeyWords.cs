/*
 * Downloads the account check response and turns it into keywords and a few global settings.
 * KeyWord maps the server's type codes to an enum and builds a display header. MakeKeyWords
 * requests the document in its constructor, then Bind fills the keyword list and sets
 * Settings.TrackId, IsTS and IsTasks, using 0 where an element is absent. Status and Message read
 * the result code and text from the same document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EvdaTia
{
    public class KeyWord
    {
        public enum Type { NONE, SIMBOX, MESSENGER }

        /// <summary>
        /// The type defaults to "0", which maps to NONE.
        /// </summary>
        public KeyWord(string keyword, string keywordType = "0", string keywordNumber = null)
        {
            this.keyword = keyword;
            this.keywordType = parseType(keywordType);
            this.keywordNumber = keywordNumber;
        }
        
        public string keyword { get; set; }

        public string keywordNumber { get; set; }

        public Type keywordType { get; set; }

        /// <summary>
        /// Appends a channel tag and, if present, the number in angle brackets: keyword "INFO" with
        /// SIMBOX and number "1234" gives "INFO (SMS) &lt;1234&gt;", while NONE with an empty
        /// number gives just "INFO".
        /// </summary>
        public string keywordHeader { 
            get {
                string header = keyword;
                if (keywordType.Equals(Type.SIMBOX))
                    header += " (SMS)";
                else if (keywordType.Equals(Type.MESSENGER))
                    header += " (MSG)";
                
                if (!string.IsNullOrWhiteSpace(keywordNumber))
                    return header += " <" + keywordNumber + ">";
                else
                    return header;
            }
        }

        /// <summary>
        /// "1" is SIMBOX and "2" is MESSENGER; anything else, including "", is NONE.
        /// </summary>
        public static Type parseType(string keywordType)
        {
            if (keywordType.Equals("1"))
                return Type.SIMBOX;
            else if (keywordType.Equals("2"))
                return Type.MESSENGER;
            else
                return Type.NONE;
        }

        /// <summary>
        /// The inverse of the string overload, except that NONE gives null rather than "0".
        /// </summary>
        public static string parseType(Type keywordType)
        {
            if (keywordType.Equals(Type.SIMBOX))
                return "1";
            else if (keywordType.Equals(Type.MESSENGER))
                return "2";
            else
                return null;
        }
    }

    public class MakeKeyWords
    {
        List<KeyWord> keyWords = new List<KeyWord>();

        public MakeKeyWords()
        {
            try
            {
                MyWebRequest request = new MyWebRequest(true, true, true, Settings.Check, null);

                doc = request.GetDoc;

                Bind();
            }
            catch (Exception e)
            {
                Logging.Log("MakeKeyWords",e);
            }
        }

        public List<KeyWord> keyWordsCollection
        {
            get
            {
                return keyWords;
            }
        }
        
        public XmlDocument doc { get; set; }

        private void Bind()
        {
            try
            {
                XmlNode entrys = doc.GetElementsByTagName("keywords")[0];

                if (entrys != null)
                {
                    foreach (XmlNode kw in entrys.SelectNodes("keyword"))
                    {
                        string name = kw.InnerText;
                        string type = "";
                        string number = "";
                        // Missing attributes leave "", so the type falls to NONE and the header
                        // shows no number.
                        if (kw.Attributes != null)
                        {
                            if (kw.Attributes["type"] != null)
                                type = kw.Attributes["type"].Value;
                            if(kw.Attributes["number"] != null)
                                number = kw.Attributes["number"].Value;
                        }

                        KeyWord keyWord = new KeyWord(name,type,number);
                        keyWords.Add(keyWord);
                    }
                }

                // int.Parse throws on non-numeric text, and the catch then leaves the settings
                // after that point unchanged.
                if (doc.GetElementsByTagName("trackid").Count != 0)
                {
                    Settings.TrackId = int.Parse(doc.GetElementsByTagName("trackid")[0].InnerText);
                }
                else
                {
                    Settings.TrackId = 0;
                }

                XmlNode ts = doc.SelectSingleNode("response/ts");

                if (ts != null)
                {
                    Settings.IsTS = int.Parse(doc.SelectSingleNode("response/ts").InnerText);
                }
                else
                {
                    Settings.IsTS = 0;
                }
             
                XmlNode dtasks = doc.SelectSingleNode("response/dtasks");
               
                if (dtasks != null)
                {
                    Settings.IsTasks = int.Parse(doc.SelectSingleNode("response/dtasks").InnerText);
                }
                else
                {
                    Settings.IsTasks = 0;
                }
            }
            catch (Exception e)
            {
                // Errors are logged only when there is no known connection problem.
                if(!Settings.ConnectionProblem)
                    Logging.Log("MakeKeyWords Bind",e);
            }
        }

        /// <summary>
        /// Reads response/status/resultcode from the document loaded by the constructor.
        /// </summary>
        public string Status
        {
            get { return doc.SelectSingleNode("response/status/resultcode").InnerText; }
        }

        public string Message
        {
            get { return doc.SelectSingleNode("response/status/resultmessage").InnerText; }
        }

    }
}
