/*
 * Keeps a queue of pending sync actions in an XML file at Settings.FileNameSyncer, whose root
 * element "syncer" holds "action" elements tagged with a name attribute such as add_contact,
 * update_group, delete_fixed or update_autoresp. Start must run first: it creates the shared
 * static doc and either loads the file or writes a fresh empty one. Nearly every other method
 * reloads the file into doc, edits it and saves it back, so the file rather than memory is the
 * source each call works from. Deletes and edits are merged with earlier queued entries: removing
 * an item whose add is still queued just drops that add instead of queueing a delete. Errors are
 * caught and logged, except in CheckDeleteNotes, which lets them reach its caller.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace EvdaTia
{
    public static class Telephone_sync
    {
        /// <summary>
        /// Shared by every method; each Load replaces its whole content, so an edit made in memory
        /// but not yet saved is lost as soon as another method reloads.
        /// </summary>
        public static XmlDocument doc;
        /// <summary>
        /// Written only by SyncerCount, which recomputes it on each read, so it never holds a value
        /// that outlives that getter.
        /// </summary>
        private static int syncCount;

        /// <summary>
        /// Until this runs, doc is null: SyncerCount then catches the resulting exception and
        /// returns 0, and the other methods log the failure and change nothing.
        /// </summary>
        public static void Start()
        {
            try
            {
                doc = new XmlDocument();
                // When the file is missing, MakeFile writes it, but doc stays an empty document
                // until some method reloads the file, so SyncerCount returns 0 until then.
                if (!File.Exists(Settings.FileNameSyncer))
                {
                    MakeFile();
                }
                else
                {
                    try
                    {
                        // A file that exists but cannot be parsed is deleted and rewritten empty,
                        // so its queued actions are dropped rather than blocking every later load.
                        doc.Load(Settings.FileNameSyncer);
                    }
                    catch (Exception)
                    {
                        File.Delete(Settings.FileNameSyncer);
                        MakeFile();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephone sync start", ex);
            }
        }

        /// <summary>
        /// Writes an XML declaration marked standalone and an empty syncer root, indented by two
        /// spaces, creating Settings.Folder first if it does not exist. Failures such as a denied
        /// folder are logged and leave no file, so later loads will fail and be logged too.
        /// </summary>
        private static void MakeFile()
        {
            try
            {
                if (!Directory.Exists(Settings.Folder))
                {
                    Directory.CreateDirectory(Settings.Folder);
                }

                // Opening the writer on the path creates or overwrites the file; Close at the end
                // flushes it and releases the handle so later Load calls can open it.
                var xWrite = new XmlTextWriter(Settings.FileNameSyncer, Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented, Indentation = 2 };
                xWrite.WriteStartDocument(true);
                xWrite.WriteStartElement("syncer");
                xWrite.WriteEndElement();
                xWrite.WriteEndDocument();
                xWrite.Close();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync makefile", ex);
            }
        }

        /// <summary>
        /// Counts action elements in the in-memory doc without reloading the file, so the value
        /// reflects whatever the last method here loaded or built. Any exception, such as doc still
        /// being null before Start, yields 0.
        /// </summary>
        public static int SyncerCount
        {
            get
            {
                try
                {
                    XmlNodeList Read = doc.SelectNodes("/syncer/action");
                    syncCount = Read.Count;
                }
                catch (Exception)
                {
                    syncCount = 0;
                }
                return syncCount;
            }
        }

        /// <summary>
        /// Hands the current count to App.mw.CheckSyncer and then returns it; the getter runs
        /// twice, and both reads give the same number because nothing reloads doc between them.
        /// </summary>
        public static int SyncCount()
        {
            App.mw.CheckSyncer(SyncerCount);
            return SyncerCount;
        }

        /// <summary>
        /// Removes every queued add_contact and add_note for the contact. If an add_contact was
        /// among them, the contact was never sent, so no delete_contact is queued; otherwise one is
        /// appended. Example: with add_contact and add_note for id 5 queued, both go and nothing is
        /// added; with only an add_note for id 5, that note goes and delete_contact 5 is appended.
        /// Queued update_contact entries for the id are left in place.
        /// </summary>
        public static void Delete(string contact_id)
        {
            try
            {
                var del = false;
                doc.Load(Settings.FileNameSyncer);
                XmlNodeList Read = doc.SelectNodes("/syncer/action");
                for (var i = 0; i < Read.Count; i++)
                {
                    // Attributes[0] is read as the action name, which holds for every action
                    // element this class creates, since name is the only attribute each one gets.
                    if (Read[i].Attributes[0].InnerText == "add_contact" || Read[i].Attributes[0].InnerText == "add_note")
                    {
                        if (Read[i].SelectSingleNode("contact_id").InnerText == contact_id)
                        {
                            // Stays true once any removed entry was an add_contact; a removed
                            // add_note alone does not set it.
                            del = del || Read[i].Attributes[0].InnerText == "add_contact";
                            doc.SelectSingleNode("/syncer").RemoveChild(Read[i]);
                        }
                    }
                }

                if (!del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "delete_contact");
                    var ele1 = doc.CreateElement("contact_id");
                    ele1.InnerText = contact_id;
                    el.AppendChild(ele1);
                    ss.AppendChild(el);
                    doc.Save(Settings.FileNameSyncer);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync delete", ex);
            }
        }

        /// <summary>
        /// Queues a delete_imei for the contact only when none is queued yet, so repeated calls
        /// leave a single entry. The check reloads doc from the file, so the new element is
        /// appended to current file contents.
        /// </summary>
        public static void DeleteAsxImei(string contact_id)
        {
            try
            {
                if (!DeleteAsxImeiCheck(contact_id))
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "delete_imei");
                    var ele1 = doc.CreateElement("contact_id");
                    ele1.InnerText = contact_id;
                    el.AppendChild(ele1);
                    ss.AppendChild(el);
                    doc.Save(Settings.FileNameSyncer);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync delete asx imei", ex);
            }
        }

        /// <summary>
        /// Reloads the file and returns true on the first delete_imei whose contact_id matches. A
        /// load failure or an action missing its contact_id child is logged and reported as false.
        /// </summary>
        public static bool DeleteAsxImeiCheck(string contact_id)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);
                XmlNodeList Read = doc.SelectNodes("/syncer/action");
                for (var i = 0; i < Read.Count; i++)
                {
                    if (Read[i].Attributes[0].InnerText == "delete_imei" && Read[i].SelectSingleNode("contact_id").InnerText == contact_id)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync delete asx imei check", ex);
            }
            return false;
        }

        /// <summary>
        /// Always appends a new add_contact without looking for an existing one for the same id.
        /// The children are written in a fixed order, and the color is normalised by ConvertToRgb.
        /// The three asx fields are added only when asxvalid is not null, empty or whitespace, so
        /// an add_contact entry may lack them. This is why CheckEntry reads them only from
        /// update_contact entries.
        /// </summary>
        public static void Add(string name, string number, string contact_grid, string last_contact_update, string contact_id, string contact_grname, string contact_grdesc, string color, string asxvalid, string asxpin, string asxdrivernr)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);

                XmlNode ss = doc.SelectSingleNode("/syncer");
                var el = doc.CreateElement("action");
                el.SetAttribute("name", "add_contact");

                var id = doc.CreateElement("contact_id");
                id.InnerText = contact_id;
                el.AppendChild(id);

                var id2 = doc.CreateElement("contact_grid");
                id2.InnerText = contact_grid;
                el.AppendChild(id2);

                var id3 = doc.CreateElement("contact_grname");
                id3.InnerText = contact_grname;
                el.AppendChild(id3);

                var id4 = doc.CreateElement("contact_grdesc");
                id4.InnerText = contact_grdesc;
                el.AppendChild(id4);

                var ele1 = doc.CreateElement("last_contact_update");
                ele1.InnerText = last_contact_update;
                el.AppendChild(ele1);

                var ele2 = doc.CreateElement("contact_name");
                ele2.InnerText = name;
                el.AppendChild(ele2);

                var ele3 = doc.CreateElement("contact_number");
                ele3.InnerText = number;
                el.AppendChild(ele3);

                // The action is attached to the root before its color child exists; since the
                // element is now part of doc, children appended below are still saved with it.
                ss.AppendChild(el);

                var ele5 = doc.CreateElement("recipient_color");
                ele5.InnerText = ConvertToRgb(color);
                el.AppendChild(ele5);


                if (!string.IsNullOrWhiteSpace(asxvalid))
                {
                    var asxElement = doc.CreateElement("asxvalidanapp");
                    asxElement.InnerText = asxvalid;
                    el.AppendChild(asxElement);

                    var asxpinElement = doc.CreateElement("asxpinanapp");
                    asxpinElement.InnerText = asxpin;
                    el.AppendChild(asxpinElement);

                    var asxdriverNrElement = doc.CreateElement("drivernranapp");
                    asxdriverNrElement.InnerText = asxdrivernr;
                    el.AppendChild(asxdriverNrElement);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync add", ex);
            }
        }

        /// <summary>
        /// Strips '#', parses the rest as a hex int, builds an ARGB color from it and keeps only
        /// red, green and blue. Example: "#80FF3366" parses to alpha 0x80, R 0xFF, G 0x33, B 0x66,
        /// and returns "#FF3366". A six-digit value such as "#FF3366" comes back unchanged.
        /// </summary>
        private static string ConvertToRgb(string color)
        {
            try
            {
                Color kleur = Color.FromArgb(int.Parse(color.Replace("#", ""), NumberStyles.HexNumber));
                return ColorTranslator.ToHtml(Color.FromArgb(kleur.R, kleur.G, kleur.B));
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync converttorgb", ex);
            }
            // Reached only when parsing fails, for example on non-hex text, more than eight hex
            // digits or a null color (Replace throws). The input is then returned unchanged, so a
            // null color yields null.
            return color;
        }

        /// <summary>
        /// Merges an edit with the queue based on the id length. For a 10-character id with a
        /// queued add_contact, that add is removed and re-queued through Add with the new values,
        /// so the server still sees one add. For any other length with a queued update_contact, the
        /// old update is removed and a fresh one appended. Only the first match is handled because
        /// of the break. A 10-character id that matches only an update_contact, or a shorter id
        /// that matches only an add_contact, removes nothing and gets a new update_contact.
        /// </summary>
        public static void Update(string name, string number, string contact_id, string contact_grid, string last_contact_update, string contact_grname, string contact_grdesc, string color, string asxvalid, string asxpin, string asxdrivernr)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);
                var del = false;
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "update_contact" || Read.Attributes[0].InnerText == "add_contact")
                    {
                        // Example: id "AB12345678" (10 characters) with a queued add_contact sets
                        // del, so the add is dropped here and rebuilt by Add at the end of the
                        // queue.
                        if (Read.Attributes[0].InnerText == "add_contact" && contact_id.Length == 10 && Read.SelectSingleNode("contact_id").InnerText == contact_id)
                        {
                            del = true;
                            Read.ParentNode.RemoveChild(Read);
                            break;
                        }

                        if (Read.Attributes[0].InnerText == "update_contact" && contact_id.Length != 10 && Read.SelectSingleNode("contact_id").InnerText == contact_id)
                        {
                            Read.ParentNode.RemoveChild(Read);
                            break;
                        }
                    }
                }

                if (!del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "update_contact");

                    var id = doc.CreateElement("contact_id");
                    id.InnerText = contact_id;
                    el.AppendChild(id);

                    var id2 = doc.CreateElement("contact_grid");
                    id2.InnerText = contact_grid;
                    el.AppendChild(id2);

                    var id3 = doc.CreateElement("contact_grname");
                    id3.InnerText = contact_grname;
                    el.AppendChild(id3);

                    var id4 = doc.CreateElement("contact_grdesc");
                    id4.InnerText = contact_grdesc;
                    el.AppendChild(id4);

                    var ele1 = doc.CreateElement("last_contact_update");
                    // The update entry always gets the current Unix time, and the
                    // last_contact_update parameter is ignored here; it is used only on the Add
                    // path below.
                    ele1.InnerText = TimeStamp();
                    el.AppendChild(ele1);

                    var ele2 = doc.CreateElement("contact_name");
                    ele2.InnerText = name;
                    el.AppendChild(ele2);

                    var ele3 = doc.CreateElement("contact_number");
                    ele3.InnerText = number;
                    el.AppendChild(ele3);

                    var ele5 = doc.CreateElement("recipient_color");
                    ele5.InnerText = ConvertToRgb(color);
                    el.AppendChild(ele5);

                    // Unlike Add, an update entry always carries all three asx fields, even when
                    // they are empty, so CheckEntry can read them from any update_contact.
                    var ele6 = doc.CreateElement("asxvalidanapp");
                    ele6.InnerText = asxvalid;
                    el.AppendChild(ele6);

                    var ele7 = doc.CreateElement("asxpinanapp");
                    ele7.InnerText = asxpin;
                    el.AppendChild(ele7);

                    var ele8 = doc.CreateElement("drivernranapp");
                    ele8.InnerText = asxdrivernr;
                    el.AppendChild(ele8);

                    ss.AppendChild(el);
                    doc.Save(Settings.FileNameSyncer);
                }
                else
                {
                    // Saving before Add matters because Add reloads the file; without this save
                    // the removal of the old add_contact would be lost and two adds would remain.
                    doc.Save(Settings.FileNameSyncer);
                    Add(name, number, contact_grid, last_contact_update, contact_id, contact_grname, contact_grdesc, color, asxvalid, asxpin, asxdrivernr);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync update", ex);
            }
        }

        /// <summary>
        /// Renames a group id inside queued add_contact and update_contact entries, from
        /// contact_gridOld to contact_grid. Other kinds of action that carry contact_grid, such as
        /// add_group or update_group, keep the old value. Every matching entry is changed, not only
        /// the first.
        /// </summary>
        public static void AddGrid(string contact_grid, string contact_gridOld)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);

                XmlNodeList Read = doc.SelectNodes("/syncer/action/contact_grid");

                for (var i = 0; i < Read.Count; i++)
                {
                    if (Read[i].InnerText == contact_gridOld)
                    {
                        // The action's name is read here by attribute name rather than by
                        // position.
                        if (Read[i].ParentNode.Attributes["name"].Value == "add_contact" || Read[i].ParentNode.Attributes["name"].Value == "update_contact")
                        {
                            Read[i].InnerText = contact_grid;
                        }
                    }
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync addgrid", ex);
            }
        }

        /// <summary>
        /// Replaces contact_idOld with contact_id only in queued add_note entries. Contact actions
        /// with the old id keep it.
        /// </summary>
        public static void AddIdNote(string contact_id, string contact_idOld)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);

                XmlNodeList Read = doc.SelectNodes("/syncer/action/contact_id");

                for (var i = 0; i < Read.Count; i++)
                {
                    if (Read[i].InnerText == contact_idOld && Read[i].ParentNode.Attributes["name"].Value == "add_note")
                    {
                        Read[i].InnerText = contact_id;
                    }
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync addidnote", ex);
            }
        }

        /// <summary>
        /// Folds a group edit into every queued add_group or add_contact for that grid by
        /// overwriting contact_grname in place. If no matching add_group exists, the group is
        /// already on the server, so an update_group with the current time is appended as well. The
        /// last_grid_update already stored in a matched add_group is not changed.
        /// </summary>
        public static void EditGroup(string contact_grid, string contact_grname, string contact_grdesc)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);
                var del = false;
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "add_group" || Read.Attributes[0].InnerText == "add_contact")
                    {
                        if (Read.SelectSingleNode("contact_grid").InnerText == contact_grid)
                        {
                            Read.SelectSingleNode("contact_grname").InnerText = contact_grname;
                            // An entry without a description gets one built from the argument,
                            // which may be empty.
                            if (Read.SelectSingleNode("contact_grdesc") == null)
                            {
                                var grndesc = doc.CreateElement("contact_grdesc");
                                grndesc.InnerText = contact_grdesc;
                                Read.AppendChild(grndesc);
                            }
                            // An empty description never overwrites a stored one. Example: an
                            // add_group stored with description "old" keeps "old" when the edit
                            // passes "".
                            if (contact_grdesc != "")
                            {
                                Read.SelectSingleNode("contact_grdesc").InnerText = contact_grdesc;
                            }
                            // Only a matched add_group suppresses the update_group; matches among
                            // add_contact entries alone still lead to one being appended.
                            del = del || Read.Attributes[0].InnerText == "add_group";
                        }
                    }
                }

                if (!del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "update_group");

                    var id2 = doc.CreateElement("contact_grid");
                    id2.InnerText = contact_grid;
                    el.AppendChild(id2);

                    var id3 = doc.CreateElement("contact_grname");
                    id3.InnerText = contact_grname;
                    el.AppendChild(id3);

                    var id4 = doc.CreateElement("contact_grdesc");
                    id4.InnerText = contact_grdesc;
                    el.AppendChild(id4);

                    var id6 = doc.CreateElement("last_grid_update");
                    id6.InnerText = TimeStamp();
                    el.AppendChild(id6);

                    ss.AppendChild(el);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync editgroup", ex);
            }
        }

        /// <summary>
        /// Removes every queued add_group and add_contact for the grid. del starts true and turns
        /// false once a removed entry is an add_group, in which case the group never reached the
        /// server and no delete_group is queued. Example: add_group G plus two add_contact G leaves
        /// none of them and appends nothing; only add_contact G is removed and delete_group G
        /// appended. Queued update_contact and update_group entries for G stay.
        /// </summary>
        public static void DeleteGroup(string contact_grid)
        {
            try
            {
                var del = true;
                doc.Load(Settings.FileNameSyncer);
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "add_group" || Read.Attributes[0].InnerText == "add_contact")
                    {
                        if (Read.SelectSingleNode("contact_grid").InnerText == contact_grid)
                        {
                            del = del && Read.Attributes[0].InnerText != "add_group";
                            Read.ParentNode.RemoveChild(Read);
                        }
                    }
                }
                if (del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "delete_group");

                    // An empty grid still queues a delete_group, but without any contact_grid
                    // child.
                    if (contact_grid != "")
                    {
                        var id2 = doc.CreateElement("contact_grid");
                        id2.InnerText = contact_grid;
                        el.AppendChild(id2);
                    }
                    ss.AppendChild(el);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync deletegroup", ex);
            }
        }

        /// <summary>
        /// Appends an add_group unconditionally, even if one for the same grid is already queued.
        /// The timestamp comes from the caller, unlike update_group, which EditGroup stamps itself.
        /// </summary>
        public static void NewGroup(string contact_grid, string contact_grname, string contact_grdesc, string last_grid_update)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);

                XmlNode ss = doc.SelectSingleNode("/syncer");
                var el = doc.CreateElement("action");
                el.SetAttribute("name", "add_group");

                var id2 = doc.CreateElement("contact_grid");
                id2.InnerText = contact_grid;
                el.AppendChild(id2);

                var id3 = doc.CreateElement("contact_grname");
                id3.InnerText = contact_grname;
                el.AppendChild(id3);

                var id4 = doc.CreateElement("contact_grdesc");
                id4.InnerText = contact_grdesc;
                el.AppendChild(id4);

                var id6 = doc.CreateElement("last_grid_update");
                id6.InnerText = last_grid_update;
                el.AppendChild(id6);

                ss.AppendChild(el);
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync newgroup", ex);
            }
        }

        /// <summary>
        /// Appends an add_fixed unconditionally; EditFixed and DeleteFixed later find it by
        /// fixed_id.
        /// </summary>
        public static void AddFixed(string fixed_id, string fixed_msg, string fixed_lng, string last_fixed_update)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);

                XmlNode ss = doc.SelectSingleNode("/syncer");
                var el = doc.CreateElement("action");
                el.SetAttribute("name", "add_fixed");

                var id = doc.CreateElement("fixed_id");
                id.InnerText = fixed_id;
                el.AppendChild(id);

                var id2 = doc.CreateElement("fixed_msg");
                id2.InnerText = fixed_msg;
                el.AppendChild(id2);

                var id3 = doc.CreateElement("fixed_lng");
                id3.InnerText = fixed_lng;
                el.AppendChild(id3);

                var id4 = doc.CreateElement("last_fixed_update");
                id4.InnerText = last_fixed_update;
                el.AppendChild(id4);

                ss.AppendChild(el);
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync addfixed", ex);
            }
        }

        /// <summary>
        /// Follows the same length rule as Update. A 10-character fixed_id with a queued add_fixed
        /// is removed and re-added through AddFixed. Any other length replaces a queued
        /// update_fixed with a new one. Only the first match is acted on. Unlike Update, the
        /// update_fixed entry keeps the caller's last_fixed_update rather than the current time.
        /// </summary>
        public static void EditFixed(string fixed_id, string fixed_msg, string fixed_lng, string last_fixed_update)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);
                var del = false;
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "update_fixed" || Read.Attributes[0].InnerText == "add_fixed")
                    {
                        if (Read.Attributes[0].InnerText == "add_fixed" && fixed_id.Length == 10 && Read.SelectSingleNode("fixed_id").InnerText == fixed_id)
                        {
                            del = true;
                            Read.ParentNode.RemoveChild(Read);
                            break;
                        }

                        if (Read.Attributes[0].InnerText == "update_fixed" && fixed_id.Length != 10 && Read.SelectSingleNode("fixed_id").InnerText == fixed_id)
                        {
                            Read.ParentNode.RemoveChild(Read);
                            break;
                        }
                    }
                }

                if (!del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "update_fixed");

                    var id = doc.CreateElement("fixed_id");
                    id.InnerText = fixed_id;
                    el.AppendChild(id);

                    var id2 = doc.CreateElement("fixed_msg");
                    id2.InnerText = fixed_msg;
                    el.AppendChild(id2);

                    var id3 = doc.CreateElement("fixed_lng");
                    id3.InnerText = fixed_lng;
                    el.AppendChild(id3);

                    var id4 = doc.CreateElement("last_fixed_update");
                    id4.InnerText = last_fixed_update;
                    el.AppendChild(id4);

                    ss.AppendChild(el);

                    doc.Save(Settings.FileNameSyncer);
                }
                else
                {
                    // Saved first so the removal survives AddFixed's own reload of the file.
                    doc.Save(Settings.FileNameSyncer);
                    AddFixed(fixed_id, fixed_msg, fixed_lng, last_fixed_update);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync updatefixed", ex);
            }
        }

        /// <summary>
        /// Removes every queued add_fixed and update_fixed for the id. A delete_fixed is appended
        /// only when none of the removed entries was an add_fixed. Example: add_fixed F plus
        /// update_fixed F are both removed and nothing is queued; update_fixed F alone is removed
        /// and delete_fixed F appended. An empty id queues a delete_fixed with no fixed_id child.
        /// </summary>
        public static void DeleteFixed(string fixed_id)
        {
            try
            {
                var del = true;
                doc.Load(Settings.FileNameSyncer);
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "add_fixed" || Read.Attributes[0].InnerText == "update_fixed")
                    {
                        if (Read.SelectSingleNode("fixed_id").InnerText == fixed_id)
                        {
                            del = del && Read.Attributes[0].InnerText != "add_fixed";
                            Read.ParentNode.RemoveChild(Read);
                        }
                    }
                }
                if (del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "delete_fixed");

                    if (fixed_id != "")
                    {
                        var id2 = doc.CreateElement("fixed_id");
                        id2.InnerText = fixed_id;
                        el.AppendChild(id2);
                    }
                    ss.AppendChild(el);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync deletefixed", ex);
            }
        }

        /// <summary>
        /// Returns true when a delete_note with both the note id and the contact id is queued, as
        /// DeleteNote writes it. There is no try here, so a load failure or a delete_note missing
        /// either child throws to the caller.
        /// </summary>
        public static bool CheckDeleteNotes(string note_id, string contactid)
        {
            doc.Load(Settings.FileNameSyncer);
            foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
            {
                if (Read.Attributes[0].InnerText == "delete_note" && Read.SelectSingleNode("note_id").InnerText == note_id && Read.SelectSingleNode("contact_id").InnerText == contactid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only the newest auto-responder setting by removing earlier update_autoresp entries
        /// before appending one. The status becomes "1" or "0", and the description defaults to an
        /// empty string.
        /// </summary>
        public static void SetAutoResponder(bool status, string message = "")
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);

                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "update_autoresp")
                    {
                        Read.ParentNode.RemoveChild(Read);
                    }
                }

                XmlNode ss = doc.SelectSingleNode("/syncer");
                var el = doc.CreateElement("action");
                el.SetAttribute("name", "update_autoresp");

                var id4 = doc.CreateElement("autoresp_act");
                id4.InnerText = status ? "1" : "0";
                el.AppendChild(id4);

                var id5 = doc.CreateElement("autoresp_desc");
                id5.InnerText = message;
                el.AppendChild(id5);

                ss.AppendChild(el);
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync set auto respond", ex);
            }
        }

        /// <summary>
        /// Looks for a queued contact by number and group id and turns the first match into a
        /// Conversation. When nr is null the search uses nr2. Both add_contact and update_contact
        /// entries count, whichever comes first in file order. It returns null when nothing
        /// matches, or when an error is logged, such as a matching entry without a recipient_color
        /// child.
        /// </summary>
        public static Conversation CheckEntry(string nr, string nr2, string grid)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);
                if (nr == null)
                {
                    nr = nr2;
                }
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "update_contact" || Read.Attributes[0].InnerText == "add_contact")
                    {
                        if (Read.SelectSingleNode("contact_number").InnerText == nr)
                        {
                            if (Read.SelectSingleNode("contact_grid").InnerText == grid)
                            {
                                // Recipient is built as name, group name and number; example: name
                                // "Desk", group "Sales", number "100" gives "Desk - Sales <+100>".
                                var newcont = new Conversation
                                {
                                    Recipient_color = Read.SelectSingleNode("recipient_color").InnerText,
                                    Recipient = Read.SelectSingleNode("contact_name").InnerText + " - " + Read.SelectSingleNode("contact_grname").InnerText + " <+" + Read.SelectSingleNode("contact_number").InnerText + ">"
                                };
                                // Only update_contact entries are sure to hold the asx children,
                                // because Add writes them only when asxvalid is set.
                                if (Read.Attributes[0].InnerText == "update_contact")
                                {
                                    newcont.AsxPinAnApp = Read.SelectSingleNode("asxpinanapp").InnerText;
                                    newcont.AsxValidAnApp = Read.SelectSingleNode("asxvalidanapp").InnerText;
                                }
                                return newcont;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephone_sync checkentry", ex);
            }
            return null;
        }

        /// <summary>
        /// Appends an add_note unconditionally. The contact id may later be rewritten by AddIdNote,
        /// and the whole entry dropped by Delete or DeleteNote.
        /// </summary>
        public static void AddNote(string note_id, string contactid, string note_msg)
        {
            try
            {
                doc.Load(Settings.FileNameSyncer);
                
                XmlNode ss = doc.SelectSingleNode("/syncer");
                var el = doc.CreateElement("action");
                el.SetAttribute("name", "add_note");

                var ele0 = doc.CreateElement("note_id");
                ele0.InnerText = note_id;
                el.AppendChild(ele0);

                var ele1 = doc.CreateElement("contact_id");
                ele1.InnerText = contactid;
                el.AppendChild(ele1);

                var ele2 = doc.CreateElement("note_desc");
                ele2.InnerText = note_msg;
                el.AppendChild(ele2);

                ss.AppendChild(el);
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("telephone_sync addnote", ex);
            }
        }

        /// <summary>
        /// Removes every queued add_note matching both the note id and the contact id. If any was
        /// removed, the note never reached the server and nothing more is queued; otherwise a
        /// delete_note with contact_id then note_id is appended. That entry is what
        /// CheckDeleteNotes looks for.
        /// </summary>
        public static void DeleteNote(string contactid, string noteid)
        {
            try
            {
                var del = false;
                doc.Load(Settings.FileNameSyncer);
                foreach (XmlNode Read in doc.SelectNodes("/syncer/action"))
                {
                    if (Read.Attributes[0].InnerText == "add_note")
                    {
                        if (Read.SelectSingleNode("note_id").InnerText == noteid && Read.SelectSingleNode("contact_id").InnerText == contactid)
                        {
                            del = true;
                            Read.ParentNode.RemoveChild(Read);
                        }
                    }
                }

                if (!del)
                {
                    XmlNode ss = doc.SelectSingleNode("/syncer");
                    var el = doc.CreateElement("action");
                    el.SetAttribute("name", "delete_note");

                    var ele1 = doc.CreateElement("contact_id");
                    ele1.InnerText = contactid;
                    el.AppendChild(ele1);

                    var ele2 = doc.CreateElement("note_id");
                    ele2.InnerText = noteid;
                    el.AppendChild(ele2);
                    ss.AppendChild(el);
                }
                doc.Save(Settings.FileNameSyncer);
            }
            catch (Exception ex)
            {
                Logging.Log("telephone_sync deletenote", ex);
            }
        }

        /// <summary>
        /// Returns whole seconds since 1970-01-01 UTC as a decimal string. The cast drops the
        /// fraction, so 1.9 seconds past the epoch gives "1". The epoch's unspecified Kind does not
        /// matter, since DateTime subtraction compares ticks only.
        /// </summary>
        private static string TimeStamp()
        {
            long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            return timestamp.ToString();
        }
    }
}
