// Stand-in for the SMS gateway of the Qualarix Conversation Client (not available):
// the message addresses: conversation, send, incoming, balance, inbox, outbox.
using System.Globalization;
using System.Xml.Linq;

namespace Server
{
    public static partial class Gateway
    {
        // Messages whose time has come (scheduled ones still to come are left out), newest first.
        private static IEnumerable<Message> Past(Account a, long now)
        {
            return Newest(a).Where(m => m.Time <= now);
        }

        // newest first; of two at the same second the one added later comes first (the sort is stable)
        private static IEnumerable<Message> Newest(Account a)
        {
            return a.Messages.AsEnumerable().Reverse().OrderByDescending(m => m.Time);
        }

        private static bool Has(string text, string q)
        {
            return (text ?? "").Contains(q, StringComparison.OrdinalIgnoreCase);
        }

        private static string Money(int parts)
        {
            return parts.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static Reply Conversation(Account a, Form f)
        {
            string search = f["search"];
            string number = f["number"];
            var rows = Past(a, State.Now())
                .Where(m => string.IsNullOrEmpty(search) || Has(m.Text, search) || Has(m.Number, search))
                .Where(m => string.IsNullOrEmpty(number) || m.Number == Digits(number))
                .Select(m =>
                {
                    var c = a.ContactOf(m.Number);
                    bool isIn = m.Dir == "in";
                    return X("conversation",
                        X("msgid", m.Id),
                        X("readen", isIn ? m.Readen : 1),
                        X("replied", m.Replied),
                        X("number", m.Number),
                        X("timestamp", m.Time),
                        X("datetime", State.Local(m.Time)),
                        X("message", m.Text),
                        X("smstype", isIn ? "in" : "out"),
                        X("keyword", isIn ? m.Keyword : ""),
                        X("imei", c?.Imei ?? ""),
                        X("tta", c?.Tta ?? ""),
                        X("hash", c?.Hash ?? ""),
                        X("lastaddress", a.Tracking.TryGetValue(m.Number, out string where) ? where : ""),
                        X("asxvalidanapp", c?.Asxvalidanapp ?? ""),
                        X("asxpinanapp", c?.Asxpinanapp ?? ""),
                        X("drivernranapp", c?.Drivernranapp ?? ""));
                });
            return Status(10, "Conversation.", rows);
        }

        private static Reply Send(State s, Account a, Form f)
        {
            var numbers = (f["recipients"] ?? "").Split(',', ';').Select(Digits).Where(n => n != "").ToList();
            string text = f["message"];
            if (numbers.Count == 0)
            {
                return Status(30, "No recipient.");
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                return Status(30, "No message.");
            }
            int parts = Sms.Parts(text);
            if (a.Credits < parts * numbers.Count)
            {
                return Status(60, "Not enough credits.");
            }
            foreach (string number in numbers)
            {
                Out(s, a, number, text, parts);
                foreach (var m in a.Messages.Where(m => m.Dir == "in" && m.Number == number))
                {
                    m.Readen = 1;
                    m.Replied = 1;
                }
            }
            return Status(10, numbers.Count + " message(s) sent, " + a.Credits + " credits left.");
        }

        // an outgoing message sent now; its parts are paid from the account's credits
        private static void Out(State s, Account a, string number, string text, int parts)
        {
            a.Messages.Add(new Message
            {
                Id = s.NewId(),
                Dir = "out",
                Number = number,
                Text = text,
                Time = State.Now(),
                Status = "Delivered",
                Readen = 1,
                Parts = parts
            });
            a.Credits -= parts;
        }

        private static Reply Incoming(State s, Form f)
        {
            var a = string.IsNullOrEmpty(f["login"]) ? s.Accounts.FirstOrDefault() : s.Accounts.FirstOrDefault(x => x.Login == f["login"]);
            string number = Digits(f["number"]);
            string text = f["message"];
            if (a == null)
            {
                return Text("(!) Unknown user.");
            }
            if (number == "")
            {
                return Text("(!) No number.");
            }
            if (string.IsNullOrEmpty(text))
            {
                return Text("(!) No message.");
            }
            a.Messages.Add(new Message
            {
                Id = s.NewId(),
                Dir = "in",
                Number = number,
                Text = text,
                Time = State.Now(),
                Keyword = string.IsNullOrEmpty(f["keyword"]) ? a.Keywords.FirstOrDefault()?.Text ?? "" : f["keyword"]
            });
            string answer = a.AutoresponseMessage;
            if (a.Autoresponse && !string.IsNullOrEmpty(answer) && a.Credits >= Sms.Parts(answer))
            {
                Out(s, a, number, answer, Sms.Parts(answer));
            }
            return Text("ok");
        }

        private static Reply Balance(Account a)
        {
            var months = Past(a, State.Now())
                .GroupBy(m => DateTimeOffset.FromUnixTimeSeconds(m.Time).ToLocalTime().ToString("yyyy-MM", CultureInfo.InvariantCulture))
                .OrderByDescending(g => g.Key)
                .Select(g => X("month", new XAttribute("name", g.Key),
                    X("credits", Money(g.Where(m => m.Dir == "out").Sum(m => m.Parts))),
                    X("received", g.Count(m => m.Dir == "in")),
                    X("send", g.Count(m => m.Dir == "out"))));
            return Status(10, "Balance: " + a.Credits + " credits.", months);
        }

        private static Reply Inbox(Account a, Form f)
        {
            string q = f["q"];
            var rows = Past(a, State.Now())
                .Where(m => m.Dir == "in")
                .Where(m => string.IsNullOrEmpty(q) || Has(a.Display(m.Number), q) || Has(m.Text, q))
                .Select(m => X("sms",
                    X("smsrecv", State.Local(m.Time)),
                    X("sender", a.Display(m.Number)),
                    X("message", m.Text),
                    X("cost", Money(0))));
            return Status(10, "Inbox.", rows);
        }

        private static Reply Outbox(Account a, Form f)
        {
            string q = f["q"];
            long now = State.Now();
            bool scheduled = f["action"] == "scheduled";
            var rows = Newest(a)
                .Where(m => m.Dir == "out" && (scheduled ? m.Time > now : m.Time <= now))
                .Where(m => string.IsNullOrEmpty(q) || Has(a.Display(m.Number), q) || Has(m.Text, q))
                .Select(m => X("sms",
                    X("smsreq", State.Local(m.Time)),
                    X("smsrecv", scheduled ? "" : State.Local(m.Time)),
                    X("recipient", a.Display(m.Number)),
                    X("message", m.Text),
                    X("status", scheduled ? "Scheduled" : "Delivered"),
                    X("cost", Money(m.Parts))));
            return Status(10, scheduled ? "Scheduled." : "Outbox.", rows);
        }
    }
}
