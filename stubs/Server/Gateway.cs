// Stand-in for the SMS gateway of the Qualarix Conversation Client (not available):
// builds the web app, reads the posted form, dispatches on the address and writes the answer.
// Also holds the small addresses: check, update, debug, avatar, upload.
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace Server
{
    public static partial class Gateway
    {
        public static WebApplication Build(string[] args, string seedFile = null)
        {
            seedFile ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            var state = State.Load(seedFile);
            string avatar = Path.Combine(AppContext.BaseDirectory, "standard_avatar.jpg");
            if (!File.Exists(avatar))
            {
                avatar = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedFile)), "standard_avatar.jpg");
            }
            state.StandardAvatar = File.Exists(avatar) ? File.ReadAllBytes(avatar) : null;

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            app.Run(context => Handle(context, state));
            return app;
        }

        private static async Task Handle(HttpContext context, State state)
        {
            var form = await Form.Read(context.Request);
            string address = context.Request.Path.Value.Trim('/').ToLowerInvariant();
            var remote = context.Connection.RemoteIpAddress;
            bool local = remote == null || IPAddress.IsLoopback(remote);
            Reply reply;
            lock (state)
            {
                reply = Dispatch(state, address, form, local);
            }
            context.Response.StatusCode = reply.Code;
            context.Response.ContentType = reply.Type;
            context.Response.ContentLength = reply.Body.Length;
            await context.Response.Body.WriteAsync(reply.Body);
        }

        private static Reply Dispatch(State s, string address, Form f, bool local)
        {
            switch (address)
            {
                case "update":
                    return Xml(X("response", X("cc",
                        X("latestversion", s.LatestVersion),
                        X("releasenotes", s.ReleaseNotes),
                        X("downloadurl", s.DownloadUrl))));
                case "debug":
                    s.DebugReports.Add(new DebugReport { Time = State.Now(), File = f["file"], Debug = f["debug"], Mac = f["mac"], Mode = f["mode"] });
                    return Text("ok");
                case "avatar":
                    return Avatar(s, f);
                case "upload":
                    return Upload(s, f);
                case "incoming":
                    return local ? Incoming(s, f) : Text("(!) Only accepted from this computer.", 403);
                case "tasks":
                    return Tasks(s, f);
            }
            var known = new[] { "check", "phonebook", "conversation", "send", "inbox", "outbox", "balance" };
            if (!known.Contains(address))
            {
                return Text("Unknown address.", 404);
            }
            var a = s.Find(f["username"], f["password"]);
            if (a == null)
            {
                return Status(20, "Wrong login or password.");
            }
            switch (address)
            {
                case "check":
                    return Status(10, "Login ok.",
                        X("keywords", a.Keywords.Select(k => X("keyword",
                            new XAttribute("type", k.Type), new XAttribute("number", k.Number), k.Text))),
                        X("trackid", a.Trackid),
                        X("ts", a.Ts),
                        X("dtasks", a.Dtasks));
                case "phonebook":
                    return Phonebook(s, a, f);
                case "conversation":
                    return Conversation(a, f);
                case "send":
                    return Send(s, a, f);
                case "inbox":
                    return Inbox(a, f);
                case "outbox":
                    return Outbox(a, f);
                default:
                    return Balance(a);
            }
        }

        private static Reply Avatar(State s, Form f)
        {
            string hash = f["hash"];
            if (string.IsNullOrEmpty(hash))
            {
                return s.StandardAvatar == null ? Text("No standard avatar.", 404) : new Reply("image/jpeg", s.StandardAvatar);
            }
            foreach (var a in s.Accounts)
            {
                if (a.Avatars.TryGetValue(hash, out byte[] image))
                {
                    return new Reply("image/jpeg", image);
                }
            }
            return Text("Unknown avatar " + hash + ".", 404);
        }

        private static Reply Upload(State s, Form f)
        {
            var a = s.Accounts.FirstOrDefault(x => x.Login == f["username"]);
            if (a == null)
            {
                return Text("(!) Unknown user.");
            }
            string hash = f["filename"] ?? "";
            if (hash.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                hash = hash.Substring(0, hash.Length - 4);
            }
            byte[] image;
            try
            {
                image = Convert.FromBase64String((f["base64"] ?? "").Replace(' ', '+'));
            }
            catch (FormatException)
            {
                image = null;
            }
            if (image == null || image.Length == 0 || hash == "")
            {
                return Text("(!) Invalid image.");
            }
            string prev = f["prev"];
            if (!string.IsNullOrEmpty(prev) && prev != hash)
            {
                a.Avatars.Remove(prev);
            }
            a.Avatars[hash] = image;
            string number = Digits(f["number"]);
            if (!a.Contacts.Any(c => c.Number == number))
            {
                a.Uploads[number] = hash;
            }
            foreach (var c in a.Contacts.Where(c => c.Number == number))
            {
                c.Hash = hash;
                c.Updated = State.Now();
            }
            a.PhonebookChanged = State.Now();
            return Text("ok");
        }

        public static string Digits(string text)
        {
            return new string((text ?? "").Where(char.IsAsciiDigit).ToArray());
        }

        private static XElement X(string name, params object[] content)
        {
            return new XElement(name, content);
        }

        private static Reply Status(int code, string message, params object[] content)
        {
            return Xml(X("response",
                X("status", X("resultcode", code), X("resultmessage", message)),
                content));
        }

        private static Reply Xml(XElement root)
        {
            var stream = new MemoryStream();
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                new XDocument(root).Save(writer);
            }
            return new Reply("text/xml; charset=utf-8", stream.ToArray());
        }

        private static Reply Text(string text, int code = 200)
        {
            return new Reply("text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text), code);
        }
    }

    public class Reply
    {
        public Reply(string type, byte[] body, int code = 200)
        {
            Type = type;
            Body = body;
            Code = code;
        }

        public string Type { get; }
        public byte[] Body { get; }
        public int Code { get; }
    }

    // The posted fields: the url-encoded body (read leniently), then the query string for what the body lacks.
    public class Form
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name] => values.TryGetValue(name, out string v) ? v : null;

        public static async Task<Form> Read(HttpRequest request)
        {
            var form = new Form();
            string body;
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }
            form.Add(QueryHelpers.ParseQuery(body));
            form.Add(QueryHelpers.ParseQuery(request.QueryString.Value));
            return form;
        }

        private void Add(Dictionary<string, Microsoft.Extensions.Primitives.StringValues> pairs)
        {
            foreach (var pair in pairs)
            {
                if (!values.ContainsKey(pair.Key))
                {
                    // drop characters XML cannot carry
                    string v = pair.Value[0] ?? "";
                    values[pair.Key] = new string(v.Where(c => c >= ' ' || c == '\t' || c == '\n' || c == '\r').Where(c => c != '\uFFFE' && c != '\uFFFF').ToArray());
                }
            }
        }
    }
}
