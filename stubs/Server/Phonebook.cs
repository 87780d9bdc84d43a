// Stand-in for the SMS gateway of the Qualarix Conversation Client (not available):
// the phonebook address: downloads of groups/contacts/notes, fixed messages, inbox options,
// and the client's queued changes to them.
using System.Xml.Linq;

namespace Server
{
    public static partial class Gateway
    {
        private static readonly string[] Languages = { "NL", "FR", "EN", "DE", "O" };

        private static Reply Phonebook(State s, Account a, Form f)
        {
            string action = f["action"] ?? "";
            long now = State.Now();
            switch (action)
            {
                case "last_phonebook_update":
                    return Status(10, a.PhonebookChanged.ToString());
                case "last_fixed_update":
                    return Status(10, a.FixedChanged.ToString());
                case "download_phonebook":
                    return Status(10, "Phonebook.",
                        a.Groups.Select(g => X("group",
                            X("contact_grid", g.Id),
                            X("contact_grname", g.Name),
                            X("contact_grdesc", g.Desc),
                            X("last_grid_update", g.Updated))),
                        a.Contacts.Select(c => X("contact",
                            X("contact_id", c.Id),
                            X("contact_grid", c.Grid),
                            X("contact_name", c.Name),
                            X("contact_number", c.Number),
                            X("recipient_color", c.Color),
                            X("hash", c.Hash),
                            X("tta", c.Tta),
                            X("imei", c.Imei),
                            X("asxvalidanapp", c.Asxvalidanapp),
                            X("asxpinanapp", c.Asxpinanapp),
                            X("drivernranapp", c.Drivernranapp),
                            X("last_contact_update", c.Updated))),
                        a.Notes.Select(n => X("note",
                            X("note_id", n.Id),
                            X("contact_id", n.ContactId),
                            X("note_desc", n.Text))));
                case "download_fixed":
                    return Status(10, "Fixed messages.",
                        a.Fixed.Select(x => X("fixed",
                            X("fixed_id", x.Id),
                            X("fixed_lng", x.Lng),
                            X("fixed_msg", x.Msg),
                            X("last_fixed_update", x.Updated))));
                case "download_inbox_options":
                    return Status(10, "Inbox options.",
                        X("inbox_options",
                            X("autoresponse_status", a.Autoresponse ? 1 : 0),
                            X("autorespond_message", a.AutoresponseMessage)));
                case "update_autoresp":
                    if (f["autoresp_act"] != null)
                    {
                        a.Autoresponse = f["autoresp_act"] == "1";
                    }
                    a.AutoresponseMessage = f["autoresp_desc"] ?? a.AutoresponseMessage;
                    return Status(10, "Inbox options saved.");
            }
            Reply refused = Change(s, a, f, action, now, out string newId);
            if (refused != null)
            {
                return refused;
            }
            if (action.EndsWith("_fixed"))
            {
                a.FixedChanged = now;
            }
            else
            {
                a.PhonebookChanged = now;
            }
            return Status(10, newId ?? "Saved.");
        }

        // Applies one change; answers null when done (newId: the id of a new group/contact/note/fixed).
        private static Reply Change(State s, Account a, Form f, string action, long now, out string newId)
        {
            newId = null;
            switch (action)
            {
                case "add_group":
                case "update_group":
                {
                    var g = action == "add_group" ? new Group() : a.Groups.FirstOrDefault(x => x.Id == f["contact_grid"]);
                    if (g == null)
                    {
                        return Unknown("group", f["contact_grid"]);
                    }
                    string name = f["contact_grname"] ?? g.Name;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return Missing("contact_grname");
                    }
                    if (g.Id == null)
                    {
                        g.Id = newId = s.NewId();
                        a.Groups.Add(g);
                    }
                    g.Name = name;
                    g.Desc = f["contact_grdesc"] ?? g.Desc;
                    g.Updated = Time(f["last_grid_update"], now);
                    return null;
                }
                case "delete_group":
                {
                    var g = a.Groups.FirstOrDefault(x => x.Id == f["contact_grid"]);
                    if (g == null)
                    {
                        return Unknown("group", f["contact_grid"]);
                    }
                    var gone = a.Contacts.Where(c => c.Grid == g.Id).Select(c => c.Id).ToList();
                    a.Notes.RemoveAll(n => gone.Contains(n.ContactId));
                    a.Contacts.RemoveAll(c => c.Grid == g.Id);
                    a.Groups.Remove(g);
                    return null;
                }
                case "add_contact":
                case "update_contact":
                {
                    var c = action == "add_contact" ? new Contact() : a.Contacts.FirstOrDefault(x => x.Id == f["contact_id"]);
                    if (c == null)
                    {
                        return Unknown("contact", f["contact_id"]);
                    }
                    string grid = string.IsNullOrEmpty(f["contact_grid"]) ? c.Grid : f["contact_grid"];
                    string name = f["contact_name"] ?? c.Name;
                    string number = f["contact_number"] != null ? Digits(f["contact_number"]) : c.Number;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return Missing("contact_name");
                    }
                    if (number == "")
                    {
                        return Missing("contact_number");
                    }
                    if (grid == "0" && !a.Groups.Any(g => g.Id == "0"))
                    {
                        a.Groups.Insert(0, new Group { Id = "0", Name = "Uncategorized", Desc = "", Updated = now });
                    }
                    if (!a.Groups.Any(g => g.Id == grid))
                    {
                        return Unknown("group", grid);
                    }
                    if (c.Id == null)
                    {
                        c.Id = newId = s.NewId();
                        a.Contacts.Add(c);
                    }
                    c.Grid = grid;
                    c.Name = name;
                    c.Number = number;
                    c.Color = f["recipient_color"] ?? c.Color;
                    c.Asxvalidanapp = string.IsNullOrEmpty(f["asxvalidanapp"]) ? c.Asxvalidanapp : f["asxvalidanapp"];
                    c.Asxpinanapp = string.IsNullOrEmpty(f["asxpinanapp"]) ? c.Asxpinanapp : f["asxpinanapp"];
                    c.Drivernranapp = string.IsNullOrEmpty(f["drivernranapp"]) ? c.Drivernranapp : f["drivernranapp"];
                    if (a.Uploads.Remove(number, out string hash))
                    {
                        c.Hash = hash;
                    }
                    c.Updated = Time(f["last_contact_update"], now);
                    return null;
                }
                case "delete_contact":
                case "delete_imei":
                {
                    var c = a.Contacts.FirstOrDefault(x => x.Id == f["contact_id"]);
                    if (c == null)
                    {
                        return Unknown("contact", f["contact_id"]);
                    }
                    if (action == "delete_imei")
                    {
                        c.Imei = "";
                        c.Updated = now;
                    }
                    else
                    {
                        a.Contacts.Remove(c);
                        a.Notes.RemoveAll(n => n.ContactId == c.Id);
                    }
                    return null;
                }
                case "add_note":
                {
                    if (!a.Contacts.Any(x => x.Id == f["contact_id"]))
                    {
                        return Unknown("contact", f["contact_id"]);
                    }
                    if (string.IsNullOrWhiteSpace(f["note_desc"]))
                    {
                        return Missing("note_desc");
                    }
                    var n = new Note { Id = s.NewId(), ContactId = f["contact_id"], Text = f["note_desc"] };
                    a.Notes.Add(n);
                    newId = n.Id;
                    return null;
                }
                case "delete_note":
                {
                    var n = a.Notes.FirstOrDefault(x => x.Id == f["note_id"]);
                    if (n == null)
                    {
                        return Unknown("note", f["note_id"]);
                    }
                    a.Notes.Remove(n);
                    return null;
                }
                case "add_fixed":
                case "update_fixed":
                {
                    var x = action == "add_fixed" ? new Fixed() : a.Fixed.FirstOrDefault(y => y.Id == f["fixed_id"]);
                    if (x == null)
                    {
                        return Unknown("fixed", f["fixed_id"]);
                    }
                    string msg = f["fixed_msg"] ?? x.Msg;
                    string lng = (f["fixed_lng"] ?? x.Lng).ToUpperInvariant();
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        return Missing("fixed_msg");
                    }
                    if (!Languages.Contains(lng))
                    {
                        return Status(30, "Invalid field fixed_lng (NL, FR, EN, DE or O).");
                    }
                    if (x.Id == null)
                    {
                        x.Id = newId = s.NewId();
                        a.Fixed.Add(x);
                    }
                    x.Msg = msg;
                    x.Lng = lng;
                    x.Updated = Time(f["last_fixed_update"], now);
                    return null;
                }
                case "delete_fixed":
                {
                    if (a.Fixed.RemoveAll(y => y.Id == f["fixed_id"]) == 0)
                    {
                        return Unknown("fixed", f["fixed_id"]);
                    }
                    return null;
                }
                default:
                    return Status(40, action == "" ? "No action." : "Unknown action " + action + ".");
            }
        }

        private static long Time(string value, long now)
        {
            return long.TryParse(value, out long t) && t > 0 ? t : now;
        }

        private static Reply Missing(string field)
        {
            return Status(30, "Missing field " + field + ".");
        }

        private static Reply Unknown(string what, string id)
        {
            return Status(50, "Unknown " + what + " id " + (id ?? "(none)") + ".");
        }
    }
}
