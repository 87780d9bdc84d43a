// Stand-in for the SMS gateway of the Qualarix Conversation Client (not available):
// the in-memory state (accounts, phonebook, messages, tasks), loaded from seed.json at start.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Server
{
    public class State
    {
        public string LatestVersion = "3.2.0";
        public string ReleaseNotes = "";
        public string DownloadUrl = "";
        public List<Account> Accounts = new List<Account>();

        [JsonIgnore]
        public List<DebugReport> DebugReports = new List<DebugReport>();

        [JsonIgnore]
        public byte[] StandardAvatar;

        private long nextId;

        public static State Load(string seedFile)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                PropertyNameCaseInsensitive = true,
                IncludeFields = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            };
            var state = JsonSerializer.Deserialize<State>(File.ReadAllText(seedFile), options);
            long now = Now();
            long max = 0;
            foreach (var a in state.Accounts)
            {
                a.PhonebookChanged = now;
                a.FixedChanged = now;
                foreach (var g in a.Groups)
                {
                    g.Updated = g.Updated == 0 ? now : g.Updated;
                    max = Math.Max(max, Num(g.Id));
                }
                foreach (var c in a.Contacts)
                {
                    c.Updated = c.Updated == 0 ? now : c.Updated;
                    max = Math.Max(max, Num(c.Id));
                }
                foreach (var f in a.Fixed)
                {
                    f.Updated = f.Updated == 0 ? now : f.Updated;
                    max = Math.Max(max, Num(f.Id));
                }
                foreach (var m in a.Messages)
                {
                    m.Time = Resolve(m.At);
                    m.Parts = m.Dir == "out" ? Sms.Parts(m.Text) : 0;
                    max = Math.Max(max, Num(m.Id));
                }
                a.Notes.ForEach(n => max = Math.Max(max, Num(n.Id)));
                a.Tasks.ForEach(t => max = Math.Max(max, Num(t["task_id"])));
            }
            state.nextId = max + 1;
            return state;
        }

        public string NewId()
        {
            return (nextId++).ToString(CultureInfo.InvariantCulture);
        }

        public Account Find(string login, string password)
        {
            return Accounts.FirstOrDefault(a => a.Login == login && a.Password == password);
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static string Local(long unix)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static long Num(string id)
        {
            return long.TryParse(id, out long n) ? n : 0;
        }

        // "-3d 10:15" = three days ago at 10:15 local time, "-25m" = 25 minutes ago, "+1d 09:00", "-2h".
        private static long Resolve(string at)
        {
            DateTime t = DateTime.Now;
            foreach (string part in (at ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.Contains(':'))
                {
                    t = t.Date + TimeSpan.Parse(part, CultureInfo.InvariantCulture);
                    continue;
                }
                int n = int.Parse(part.Substring(0, part.Length - 1), CultureInfo.InvariantCulture);
                t = part[part.Length - 1] switch
                {
                    'd' => t.AddDays(n),
                    'h' => t.AddHours(n),
                    _ => t.AddMinutes(n)
                };
            }
            return new DateTimeOffset(t).ToUnixTimeSeconds();
        }
    }

    public class Account
    {
        public string Login;
        public string Password;
        public int Credits;
        public List<Keyword> Keywords = new List<Keyword>();
        public int Trackid;
        public int Ts;
        public int Dtasks;
        public bool Autoresponse;
        public string AutoresponseMessage = "";
        public List<Group> Groups = new List<Group>();
        public List<Contact> Contacts = new List<Contact>();
        public List<Note> Notes = new List<Note>();
        public List<Fixed> Fixed = new List<Fixed>();
        // a task holds the fields as the client posts them, plus "task_id"
        public List<Dictionary<string, string>> Tasks = new List<Dictionary<string, string>>();
        public List<Message> Messages = new List<Message>();
        public Dictionary<string, string> Tracking = new Dictionary<string, string>();
        public Dictionary<string, byte[]> Avatars = new Dictionary<string, byte[]>();
        // number -> hash of an avatar uploaded before a contact had that number
        public Dictionary<string, string> Uploads = new Dictionary<string, string>();
        public long PhonebookChanged;
        public long FixedChanged;

        public Contact ContactOf(string number)
        {
            return Contacts.FirstOrDefault(c => c.Number == number);
        }

        // "name <+number>", or "? <+number>" for a number that is in no contact
        public string Display(string number)
        {
            return (ContactOf(number)?.Name ?? "?") + " <+" + number + ">";
        }
    }

    public class Keyword
    {
        public string Text = "";
        public string Type = "1";
        public string Number = "";
    }

    public class Group
    {
        public string Id;
        public string Name = "";
        public string Desc = "";
        public long Updated;
    }

    public class Contact
    {
        public string Id;
        public string Grid = "0";
        public string Name = "";
        public string Number = "";
        public string Color = "#000000";
        public string Hash = "";
        public string Tta = "";
        public string Imei = "";
        public string Asxvalidanapp = "";
        public string Asxpinanapp = "";
        public string Drivernranapp = "";
        public long Updated;
    }

    public class Note
    {
        public string Id;
        public string ContactId;
        public string Text = "";
    }

    public class Fixed
    {
        public string Id;
        public string Lng = "O";
        public string Msg = "";
        public long Updated;
    }

    public class Message
    {
        public string Id;
        public string Dir = "in";
        public string Number = "";
        public string Text = "";
        public string At;
        public long Time;
        public string Keyword = "";
        public int Readen;
        public int Replied;
        public string Status = "Delivered";
        public int Parts;
    }

    public class DebugReport
    {
        public long Time;
        public string File;
        public string Debug;
        public string Mac;
        public string Mode;
    }

    public static class Sms
    {
        private const string Gsm = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?"
            + "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        private const string Extension = "^{}\\[~]|€";

        // GSM text (an extension character counts twice): 1 part up to 160 chars, else 153 a part;
        // other text: 1 part up to 70, else 67 a part.
        public static int Parts(string text)
        {
            text = text ?? "";
            bool gsm = text.All(c => Gsm.IndexOf(c) >= 0 || Extension.IndexOf(c) >= 0);
            int len = gsm ? text.Length + text.Count(c => Extension.IndexOf(c) >= 0) : text.Length;
            int single = gsm ? 160 : 70;
            int multi = gsm ? 153 : 67;
            return len <= single ? 1 : (len + multi - 1) / multi;
        }
    }
}
