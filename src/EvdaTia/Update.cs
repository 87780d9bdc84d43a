/*
 * Checks the update service at construction and compares the server's latest version with
 * Settings.Version; when the server's is newer, it offers to open the download link and exit. The
 * outcome is kept in status: true when the installed version is current or newer, false otherwise.
 * Latest and CheckUpdate report it afterwards.
 */
using System;
using System.Windows;
using System.Xml;

namespace EvdaTia
{
    public class Update
    {
        private bool status = false;

        public Update(bool boot)
        {
            // Created outside the try, so an exception here leaves the constructor.
            MyWebRequest request = new MyWebRequest(boot, true, false, Settings.Update, null);

            XmlDocument webrequest = request.GetDoc;           
            
            try
            {
                XmlNode latestversion = webrequest.SelectSingleNode("response/cc/latestversion");
                XmlNode releasenotes = webrequest.SelectSingleNode("response/cc/releasenotes");
                XmlNode downloadurl = webrequest.SelectSingleNode("response/cc/downloadurl");
                // All three nodes are needed; otherwise the check counts as failed, with a message
                // shown only when not at boot.
                if (latestversion != null && releasenotes != null && downloadurl != null)
                {
                    Version latest = new Version(latestversion.InnerText);
                    Version current = new Version(Settings.Version);

                    string msg = "There is an update available (version " + latestversion.InnerText + ")." + Environment.NewLine +
                            "Info:" + Environment.NewLine + Environment.NewLine + releasenotes.InnerText + Environment.NewLine + Environment.NewLine +
                            "Do you want to download and install it now?";

                    // Version compares component by component, so 1.2.10 is newer than 1.2.9; a
                    // malformed version string throws into the catch.
                    if (latest > current)
                    {
                        status = false;
                        if (MessageBox.Show(msg, "Update...", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        {
                            Uri downloadUri;
                            // Only absolute http or https links are opened; otherwise, or if the
                            // user says no, status stays false and the app continues.
                            if (Uri.TryCreate(downloadurl.InnerText.Trim(), UriKind.Absolute, out downloadUri)
                                && (downloadUri.Scheme == Uri.UriSchemeHttp || downloadUri.Scheme == Uri.UriSchemeHttps))
                            {
                                System.Diagnostics.Process.Start(downloadUri.AbsoluteUri);
                                if (!boot)
                                {
                                    // Outside boot, the main window is closed first, then the
                                    // process exits with code 0.
                                    App.mw.close = true;
                                    App.mw.CloseForm();
                                }
                                Environment.Exit(0);
                            }
                        }
                    }
                    else if (current == latest)
                    {
                        status = true;
                    }
                    else
                    {
                        status = true;
                    }
                }
                else
                {
                    status = false;
                    if (!boot)
                    {
                        MessageBox.Show("Update check failed. Could not connect to updatecenter.", "(!) Updatecheck failed");
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Settings.ConnectionProblem)
                {
                    Logging.Log("Update.cs update", ex);
                    status = false;
                }
            }
        }

        /// <summary>
        /// Shows a message only when the check found no newer version.
        /// </summary>
        public void Latest()
        {
            if (status)
                MessageBox.Show("You have the latest version.", "No updates found...");
        }

        public bool CheckUpdate()
        {
            return status;
        }


    }

    



}
