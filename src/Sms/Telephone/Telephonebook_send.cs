/*
 * Pushes locally queued phonebook changes to the sync server, then pulls a fresh phonebook or
 * fixed-message set when the server reports newer data. The constructor claims the global
 * Settings.IsSyncing flag, and only an instance that got it does any work in Start or
 * DownloadTele. Start first works through the syncer document one action at a time via GetAttribs
 * and Send, either on a BackgroundWorker behind a modal ProgressDialog or inline. It then calls
 * CheckTimeStamp, which compares server update times with local file write times. A newer
 * phonebook leads to DoTele and DownloadTele, while newer fixed messages are rebuilt directly, and
 * completion handlers close the dialog, refresh the UI and release the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Windows.Controls;
using System.Web;

namespace EvdaTia
{
    /// <summary>
    /// One instance serves one run: create it, then call Start or DownloadTele; the fields carry
    /// state between the worker methods and the completion handlers.
    /// </summary>
    class Telephonebook_send
    {
        /// <summary>
        /// Modal progress dialog, assigned just before ShowDialog, which blocks the calling thread
        /// until one of the RunWorkerCompleted handlers closes it.
        /// </summary>
        ProgressDialog pd;

        /// <summary>
        /// Query string for the current syncer action, built in GetAttribs and sent by Send; it
        /// starts with "&amp;action=" and holds one "&amp;name=value" pair per forwarded child.
        /// </summary>
        string attribs;

        /// <summary>
        /// Failure lines collected by GetAttribs; Start shows them in a message box when not empty.
        /// </summary>
        string result = "";

        /// <summary>
        /// True only when the constructor obtained the global IsSyncing flag; Start and
        /// DownloadTele do nothing otherwise.
        /// </summary>
        bool doSync;
        /// <summary>
        /// Chooses the closing popup after a phonebook download: "Phonebook updated!" when true,
        /// "Synchronizing successful" when false.
        /// </summary>
        bool showPopup;

        /// <summary>
        /// Set by GetAttribs for add_group or add_contact actions and cleared by Send once the
        /// server returns the new identifier.
        /// </summary>
        bool newGroup;
        bool newContact;
        /// <summary>
        /// contact_grid holds the group id returned by the server and contact_gridOld the local one
        /// read from the action; both go to Telephone_sync.AddGrid, and the id pair below works the
        /// same way for AddIdNote.
        /// </summary>
        string contact_grid;
        string contact_gridOld;
        string contact_id;
        string contact_idOld;
        /// <summary>
        /// Claims the shared sync flag so that an instance created while another sync is running
        /// reports busy and stays idle; showPopup starts true.
        /// </summary>
        public Telephonebook_send()
        {
            showPopup = true;

            // If another sync holds the flag, this instance stays inactive and only the status
            // label shows it.
            if (!Settings.IsSyncing)
            {
                Settings.IsSyncing = true;
                doSync = true;
            }
            else
            {
                doSync = false;
                App.mw.lblResponse.Content = "(!) Process is busy";
            }
        }

        /// <summary>
        /// giveNotify controls the "nothing to synchronize" label; showDialog chooses between a
        /// background worker with a modal dialog and running on the caller's thread.
        /// </summary>
        public void Start(bool giveNotify, bool showDialog)
        {
            try
            {
                if (doSync)
                {
                    App.mw.lblResponse.Content = "...";
                    // Pending local changes are pushed before any server update is pulled.
                    if (Telephone_sync.SyncCount() > 0)
                    {
                        if (showDialog)
                        {
                            // The worker starts before ShowDialog, so the modal dialog blocks here
                            // until MyWorker_RunWorkerCompleted closes it; only after that is
                            // result read.
                            BackgroundWorker MyWorker = new BackgroundWorker();
                            MyWorker.DoWork += new DoWorkEventHandler(MyWorker_DoWork);
                            MyWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MyWorker_RunWorkerCompleted);
                            MyWorker.RunWorkerAsync();
                            pd = new ProgressDialog("Synchronizing ...");
                            pd.ShowDialog();
                        }
                        else
                        {
                            // Without a dialog, the upload runs synchronously on the calling
                            // thread.
                            GetAttribs();
                        }

                        if (result != "")
                        {
                            MessageBox.Show(result, "(!) Sync item(s) failed");
                        }

                        // Marks that an upload happened in this run; CheckTimeStamp sets it back
                        // to true before a phonebook download.
                        showPopup = false;
                        App.mw.CheckSyncer(Telephone_sync.SyncerCount);
                    }

                    // Runs after the upload in every claimed run, whether or not anything was
                    // queued; false means neither the phonebook nor the fixed messages needed
                    // refreshing.
                    if (CheckTimeStamp(true, showDialog) == false)
                    {
                        if (giveNotify)
                        {
                            App.mw.lblResponse.Content = "(!) There is nothing to synchronize";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.Log("Telephonebook send start", exc);
            }
        }

        /// <summary>
        /// Returns true when a newer phonebook was found (and, with execute, its download started)
        /// or when fixed messages were rebuilt; otherwise false. With execute false it only probes,
        /// and for a newer phonebook it releases the sync flag and returns true.
        /// </summary>
        public bool CheckTimeStamp(bool execute, bool showDialog)
        {
            // Collects progress markers and response text; it is only sent, as a debug report,
            // when an exception is caught.
            string mess = "(tele send checktimstamp) Numbers: 0 ";
            try
            {
                MyWebRequest r = new MyWebRequest(false, true, true, Settings.SyncTelephonebook, "&action=last_phonebook_update");
                XmlDocument docTime = r.GetDoc;
                mess += " 1";
                if (docTime != null)
                {
                    mess += " [last_fixed_update:" + docTime.ToString() + "] ";
                    XmlNode resultNode1 = docTime.SelectSingleNode("response/status/resultcode");
                    mess += " 2";
                    if (Settings.DevelopMode)
                    {
                        mess += " 3";
                        docTime.Save(Settings.Folder + "outputtele.xml");
                    }
                    mess += " 4";
                    // Result code "10" is treated as success here and in Send; the fixed-message
                    // check below runs only inside this branch.
                    if (resultNode1 != null && resultNode1.InnerText == "10")
                    {
                        mess += " 5";
                        XmlNode resultNodeTime1 = docTime.SelectSingleNode("response/status/resultmessage");
                        mess += " 6";
                        // The server time is in Unix seconds and the local write time is converted
                        // with TimeStamp. Example: a server value of 1700000100 against a file
                        // written at 1700000000 means a newer server copy. A missing file yields
                        // GetLastWriteTimeUtc's 1601 default and a negative stamp, so any positive
                        // server value wins.
                        DateTime fileTime1 = File.GetLastWriteTimeUtc(Settings.FileNameTelephonebook);
                        mess += " 7";
                        long num1;
                        // A non-numeric result message skips the phonebook comparison and falls
                        // through to the fixed-message check.
                        bool OK1 = long.TryParse(resultNodeTime1.InnerText, out num1);
                        mess += " 8";
                        if (OK1)
                        {
                            mess += " 9";
                            if (num1 > long.Parse(TimeStamp(fileTime1)))
                            {
                                mess += " 10";
                                if (execute)
                                {
                                    mess += " 11";
                                    showPopup = true;
                                    // DoTele clears the local files and starts the download on a
                                    // worker; the flag is released later by
                                    // MyWorkerTele_RunWorkerCompleted, not here.
                                    DoTele(showDialog);
                                    mess += " 12";
                                }
                                else
                                {
                                    mess += " 13";
                                    Settings.IsSyncing = false;
                                }
                                mess += " 14";
                                return true;
                            }
                            mess += " 15";
                        }
                        mess += " 16";
                        // Reached when the phonebook is not newer or its time could not be parsed;
                        // the same comparison is then made for the fixed-message file.
                        r = new MyWebRequest(false, true, true, Settings.SyncTelephonebook, "&action=last_fixed_update");
                        docTime = r.GetDoc;
                        mess += " 16_1";
                        if (docTime != null)
                        {
                            mess += " [last_fixed_update:" + docTime.ToString() + "] ";
                            mess += " 17";
                            XmlNode resultNode2 = docTime.SelectSingleNode("response/status/resultcode");
                            if (resultNode2 != null)
                            {
                                mess += " 18";
                                if (Settings.DevelopMode)
                                {
                                    mess += " 19";
                                    docTime.Save(Settings.Folder + "outputfixed.xml");
                                    mess += " 20";
                                }
                                mess += " 21";
                                if (resultNode2.InnerText == "10")
                                {
                                    mess += " 22";
                                    XmlNode resultNodeTime2 = docTime.SelectSingleNode("response/status/resultmessage");
                                    if (resultNodeTime2 != null)
                                    {
                                        mess += " 23";
                                        DateTime fileTime2 = File.GetLastWriteTimeUtc(Settings.FileNameFixedmsg);
                                        mess += " 24";
                                        long num2;
                                        bool OK2 = long.TryParse(resultNodeTime2.InnerText, out num2);
                                        mess += " 25";
                                        if (OK2)
                                        {
                                            mess += " 26";
                                            if (num2 > long.Parse(TimeStamp(fileTime2)))
                                            {
                                                mess += " 27";
                                                // When execute is false, a newer fixed-message set
                                                // does not return true; control falls through to the
                                                // final false.
                                                if (execute)
                                                {
                                                    mess += " 28";
                                                    if (File.Exists(Settings.FileNameFixedmsg))
                                                    {
                                                        mess += " 29";
                                                        File.Delete(Settings.FileNameFixedmsg);
                                                    }
                                                    mess += " 30";
                                                    Console.WriteLine("REFRESH");
                                                    App.mis = new MakeInboxSettings(false);
                                                    App.mf = new MakeFixed(false);
                                                    mess += " 31";
                                                    bool fixedOpen = false;
                                                    // The open tab is found by its header text, so
                                                    // renaming the "Fixed msg" tab would stop this
                                                    // refresh.
                                                    foreach (TabItem tabi in App.mw.tabcontrol.Items)
                                                    {
                                                        mess += " 32";
                                                        if (tabi.Header.ToString() == "Fixed msg")
                                                        {
                                                            mess += " 33";
                                                            fixedOpen = true;
                                                            break;
                                                        }
                                                        mess += " 34";
                                                    }
                                                    mess += " 35";
                                                    if (fixedOpen)
                                                    {
                                                        mess += " 36";
                                                        App.fm.Refresh();
                                                    }
                                                    mess += " 37";
                                                    App.m.fillComboboxes();
                                                    mess += " 38";
                                                    App.mw.ShowPopup(null, "(!) Fixed messages updated!");
                                                    mess += " 39";
                                                    Settings.IsSyncing = false;
                                                    return true;
                                                }
                                                mess += " 40";
                                            }
                                            mess += " 41";
                                        }
                                        mess += " 42";
                                    }
                                }
                            }
                        }
                        mess += " 43";
                    }
                    mess += " 44";
                }
                // Every path that did not return true ends here and releases the flag, including a
                // failed or empty server reply.
                Settings.IsSyncing = false;
            }
            catch (Exception exc)
            {
                Settings.IsSyncing = false;
                mess += Environment.NewLine + Environment.NewLine + "Message: " + exc.Message + Environment.NewLine + "Full: " + exc.ToString()
                            + "(version:" + Settings.Version + ")";
                // The report is posted together with the MAC address to the debug endpoint; its
                // own outcome is not checked.
                string query = "&file=nofile_test.txt&debug=" + mess + "&mac=" + Settings.Mac;
                new MyWebRequest(false, false, false, Settings.Debug, query + "&mode=CONV");
            }
            return false;
        }

        /// <summary>
        /// Clears local files before the new phonebook is downloaded; File.Delete does not throw
        /// when the file itself is absent.
        /// </summary>
        void DoTele(bool showDialog)
        {
            try
            {
                if (File.Exists(Settings.FileNameFixedmsg))
                {
                    File.Delete(Settings.FileNameFixedmsg);
                }
                // The file holding queued actions is deleted before Telephone_sync.Start is
                // called.
                if (File.Exists(Settings.FileNameSyncer))
                {
                    File.Delete(Settings.FileNameSyncer);
                    Telephone_sync.Start();
                }

                File.Delete(Settings.FileNameTelephonebook);
                DownloadTele(showDialog); // downloads telephonebook
            }
            catch (Exception exc)
            {
                Logging.Log("tele send dotele", exc);
            }
        }

        /// <summary>
        /// Does nothing unless this instance holds the flag. Without showDialog the method returns
        /// at once and the completion handler finishes the UI work later.
        /// </summary>
        public void DownloadTele(bool showDialog)
        {
            try
            {
                if (doSync)
                {
                    BackgroundWorker MyWorker = new BackgroundWorker();
                    MyWorker.DoWork += new DoWorkEventHandler(MyWorkerTele_DoWork);
                    MyWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MyWorkerTele_RunWorkerCompleted);
                    MyWorker.RunWorkerAsync();

                    if (showDialog)
                    {
                        pd = new ProgressDialog("Loading file ...");
                        pd.ShowDialog();
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.Log("Telephone_send downloadTele", exc);
            }
        }

        /// <summary>
        /// Runs on the thread that started the worker, the UI thread for a WPF caller, so it can
        /// touch controls.
        /// </summary>
        void MyWorkerTele_RunWorkerCompleted(object Sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (pd != null)
                {
                    // Keeps the dialog visible for one more second before closing it.
                    Thread.Sleep(1000);
                    pd.Close();
                }

                App.m.fillComboboxes();

                // remove tele costum notes from notesCollection
                foreach (Notes bi in App.mn.NotesCollection.ToList())
                {
                    // Notes whose id has ten or more characters are removed, and shorter, manual
                    // ids stay; looping over a ToList copy allows removal from the collection
                    // during the loop.
                    if (bi.Note_id.Length >= 10) // no manual
                    {
                        App.mn.NotesCollection.Remove(bi);
                    }
                }

                bool telebook_open = false;
                foreach (TabItem tabi in App.mw.tabcontrol.Items)
                {
                    if (tabi.Header.ToString() == "Phonebook")
                    {
                        telebook_open = true;
                        break;
                    }
                }

                // An open Phonebook tab is refreshed directly; otherwise only the sync counter is
                // updated.
                if (telebook_open)
                {
                    App.t.Refresh();
                    App.t.RefreshNotes();
                    App.t.CountSyncItems();
                }
                else // check manually...
                {
                    App.mw.CheckSyncer(Telephone_sync.SyncerCount);
                }
                if (showPopup)
                {
                    App.mw.ShowPopup(null, "(!) Phonebook updated!");
                }
                else
                {
                    App.mw.ShowPopup(null, "(!) Synchronizing successful");
                }
                Settings.IsSyncing = false;
            }
            catch (Exception exc)
            {
                Logging.Log("tele send workertele complete", exc);
            }
        }

        /// <summary>
        /// Builds the phonebook on the worker thread; errors are logged only when no connection
        /// problem is flagged, and the completion handler runs either way.
        /// </summary>
        void MyWorkerTele_DoWork(object Sender, DoWorkEventArgs e)
        {
            try
            {
                App.mt = new MakeTelephonebook(true);
            }
            catch (Exception exc)
            {
                if (!Settings.ConnectionProblem)
                {
                    Logging.Log("Telephonebook send dowork tele", exc);
                }
            }
        }

        /// <summary>
        /// Whole seconds between 1970-01-01 and date, truncated, as text; for example, 2000-01-01
        /// 00:00:30 gives "946684830". The subtraction ignores DateTime.Kind, so the callers pass
        /// UTC times.
        /// </summary>
        private static string TimeStamp(DateTime date)
        {
            return ((Int64)(date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Upload worker completion: waits a second, closes the dialog and releases the flag before
        /// Start goes on to CheckTimeStamp.
        /// </summary>
        void MyWorker_RunWorkerCompleted(object Sender, RunWorkerCompletedEventArgs e)
        {
            Thread.Sleep(1000);
            if (pd != null)
            {
                pd.Close();
            }
            Settings.IsSyncing = false;
        }

        void MyWorker_DoWork(object Sender, DoWorkEventArgs e)
        {
            GetAttribs();
        }

        /// <summary>
        /// Walks every /syncer/action node in Telephone_sync.doc and sends each one as a separate
        /// request. An action is removed from the document and the syncer file only when the server
        /// accepts it, so failed actions stay for a later run. Runs on a worker thread when Start
        /// shows a dialog.
        /// </summary>
        void GetAttribs()
        {
            try
            {
                XmlNodeList nodeList = null;
                if (Telephone_sync.doc != null) //syncerdoc
                {
                    nodeList = Telephone_sync.doc.SelectNodes("/syncer/action");
                }

                if (nodeList != null)
                {
                    int i = 0;
                    // nummer counts attempts in this run and labels failure lines, while i is the
                    // position in the current node list.
                    int nummer = 0;
                    bool ok = false;
                    result = "";
                    for (; i < nodeList.Count; i++)
                    {
                        if (nodeList.Count == 0)
                        {
                            break;
                        }
                        
                        attribs = "";
                        newGroup = false;
                        newContact = false;
                        // Every action node must carry a name attribute; otherwise the exception
                        // ends the whole loop through the catch below.
                        attribs = attribs + "&action=" + nodeList[i].Attributes["name"].Value;

                        int j = 0;
                        while (j < nodeList[i].ChildNodes.Count)
                        {
                            // add_fixed and update_fixed children are dropped when the action's
                            // first child (index 0, not j) has ten-character text.
                            if (nodeList[i].ChildNodes[j].Name == "add_fixed" || nodeList[i].ChildNodes[j].Name == "update_fixed")
                            {
                                if (nodeList[i].ChildNodes[0].InnerText.Length == 10)
                                {
                                    j++;
                                    continue;
                                }
                            }

                            // The local id of a new contact is kept so that the server's id can
                            // replace it after a successful send.
                            if (nodeList[i].Attributes["name"].Value == "add_contact" && nodeList[i].ChildNodes[j].Name == "contact_id")
                            {
                                newContact = true;
                                contact_idOld = nodeList[i].ChildNodes[j].InnerText;
                            }

                            if (nodeList[i].Attributes["name"].Value == "add_group")
                            {
                                newGroup = true;
                            }

                            if (nodeList[i].ChildNodes[j].Name == "contact_id")
                            {
                                // Ten-character contact ids are left out of the request.
                                if (nodeList[i].ChildNodes[j].InnerText.Length == 10)
                                {
                                    j++;
                                    continue;
                                }
                            }

                            if (nodeList[i].ChildNodes[j].Name == "note_id")
                            {
                                // New notes are sent without a note_id.
                                if (nodeList[i].Attributes["name"].Value == "add_note")
                                {
                                    j++;
                                    continue;
                                }
                            }

                            if (nodeList[i].ChildNodes[j].Name == "contact_grid")
                            {
                                contact_gridOld = nodeList[i].ChildNodes[j].InnerText;
                            }

                            if (!newGroup || !newContact)
                            {
                                // Each forwarded child becomes "&name=value" with a URL-encoded
                                // value; an update_contact action with a child name of "A B" gives
                                // "&action=update_contact&name=A+B".
                                attribs = attribs + "&" + nodeList[i].ChildNodes[j].Name + "=" + HttpUtility.UrlEncode(nodeList[i].ChildNodes[j].InnerText);
                            }
                            else if (nodeList[i].ChildNodes[j].Name != "contact_grid" && newGroup)
                            {
                                attribs = attribs + "&" + nodeList[i].ChildNodes[j].Name + "=" + HttpUtility.UrlEncode(nodeList[i].ChildNodes[j].InnerText);
                            }
                            else if (nodeList[i].ChildNodes[j].Name != "contact_id" && newContact)
                            {
                                attribs = attribs + "&" + nodeList[i].ChildNodes[j].Name + "=" + HttpUtility.UrlEncode(nodeList[i].ChildNodes[j].InnerText);
                            }

                            j++;
                        }

                        // For a new group or contact, the server-assigned id goes to
                        // Telephone_sync, and nodeList is reselected from the document afterwards.
                        if (newGroup)
                        {
                            if (ok = Send())
                            {
                                Telephone_sync.AddGrid(contact_grid, contact_gridOld);
                                nodeList = Telephone_sync.doc.SelectNodes("/syncer/action");
                            }
                        }
                        else if (newContact)
                        {
                            if (ok = Send())
                            {
                                Telephone_sync.AddIdNote(contact_id, contact_idOld);
                                nodeList = Telephone_sync.doc.SelectNodes("/syncer/action");
                            }
                        } 
                        else
                        {
                            ok = Send();
                        }
                        
                        if (!ok)
                        {
                            // Each failure adds two lines to result, such as "0) Query (add_note)
                            // is: FALSE" followed by the retry hint.
                            result += nummer + ") Query (" + nodeList[i].Attributes["name"].Value + ") is: " + ok.ToString().ToUpper() + Environment.NewLine;
                            result += " (!)Retry sync." + Environment.NewLine;
                        }

                        if (ok)
                        {
                            // The accepted action is removed and the syncer file rewritten,
                            // ignoring save errors; i is then decremented so that the loop's
                            // increment keeps it on the same index, which now holds the next
                            // action. Example: with three actions and the first accepted, i
                            // returns to 0 and points at the former second action.
                            nodeList[i].ParentNode.RemoveChild(nodeList[i]);
                            try{Telephone_sync.doc.Save(Settings.FileNameSyncer);}
                            catch{}

                            nodeList = Telephone_sync.doc.SelectNodes("/syncer/action");
                            i--;
                        }

                        nummer++;
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.Log("Telephonebook_send getattribs", exc);
            }
        }

        /// <summary>
        /// Posts attribs to the phonebook sync endpoint and returns true only for a non-empty
        /// response whose resultcode is "10". For a new group or contact it then stores
        /// resultmessage as the new id and clears the flag. A missing resultcode node throws, is
        /// logged unless a connection problem is flagged, and yields false; the request itself is
        /// made outside the try.
        /// </summary>
        private bool Send()
        {
            MyWebRequest r = new MyWebRequest(true, true, true, Settings.SyncTelephonebook, attribs);
            XmlDocument remoteDoc = r.GetDoc;

            try
            {
                if (remoteDoc != null && !remoteDoc.InnerText.Trim().Equals(""))
                {
                    XmlNode resultNode = remoteDoc.SelectSingleNode("/response/status/resultcode");
                    if (resultNode.InnerText == "10")
                    {
                        if (newGroup)
                        {
                            newGroup = false;
                            contact_grid = remoteDoc.SelectSingleNode("/response/status/resultmessage").InnerText;
                        }
                        if (newContact)
                        {
                            newContact = false;
                            contact_id = remoteDoc.SelectSingleNode("/response/status/resultmessage").InnerText;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                if (!Settings.ConnectionProblem)
                {
                    Logging.Log("Telephonebook_send send", exc);
                }
            }
            return false;
        }
    }
}
