/*
 * Saves the login and program options from Settings into one XML file under Settings.Folder, and
 * Read loads them back and sets IsSaved. bool values are written with ToString as "True"/"False",
 * which bool.Parse reads back. Errors in either method are logged and swallowed, and Read then
 * reports false.
 */
using System;
using System.IO;
using System.Xml;

namespace EvdaTia
{
    public class XmlSaveLogin
    {
        public void Write()
        {
            try
            {
                // XmlWriter.Create cannot create missing folders, so the folder is made first.
                if (!Directory.Exists(Settings.Folder))
                {
                    Directory.CreateDirectory(Settings.Folder);
                }

                // Any earlier file at this path is overwritten.
                using (XmlWriter writer = XmlWriter.Create(Settings.FileNameLogin))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("login");
                    writer.WriteElementString("username", Settings.Login);
                    writer.WriteElementString("password", Settings.Pass);
                    writer.WriteElementString("origin", Settings.Origin);
                    writer.WriteElementString("countrycode", Settings.CountryCode);
                    writer.WriteElementString("proxy", Settings.Proxy.ToString());
                    writer.WriteElementString("autosync", Settings.AutoSync.ToString());
                    writer.WriteElementString("synctime", Settings.SyncTime.ToString());
                    writer.WriteElementString("refresh", Settings.RefreshTime.ToString());
                    writer.WriteElementString("notifyonrefresh", Settings.NotifyOnRefresh.ToString());
                    writer.WriteElementString("bugreport", Settings.BugReport.ToString());
                    writer.WriteElementString("minimizetotray", Settings.MinimizeToTray.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.Log("XmlSaveLogin write", ex);
            }
        }

        // Reads the saved login back into Settings; false when there is none.
        public bool Read()
        {
            try
            {
                // Every element must be present. A missing one gives null from the indexer, and a
                // bad bool or int throws. Either way the exception is logged and Read returns
                // false, but Settings fields assigned before the failing line keep their new
                // values, and IsSaved stays unset.
                if (File.Exists(Settings.FileNameLogin))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Settings.FileNameLogin);
                    // The root element that Write creates.
                    XmlNode login = doc.SelectSingleNode("login");

                    Settings.Login = login["username"].InnerText;
                    Settings.Pass = login["password"].InnerText;
                    Settings.Origin = login["origin"].InnerText;
                    Settings.CountryCode = login["countrycode"].InnerText;
                    Settings.Proxy = bool.Parse(login["proxy"].InnerText);
                    Settings.AutoSync = bool.Parse(login["autosync"].InnerText);
                    Settings.SyncTime = int.Parse(login["synctime"].InnerText);
                    Settings.RefreshTime = int.Parse(login["refresh"].InnerText);
                    Settings.NotifyOnRefresh = bool.Parse(login["notifyonrefresh"].InnerText);
                    Settings.BugReport = bool.Parse(login["bugreport"].InnerText);
                    Settings.MinimizeToTray = bool.Parse(login["minimizetotray"].InnerText);
                    Settings.IsSaved = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.Log("XmlSaveLogin read", ex);
            }
            return false;
        }
    }
}
