// Stand-in for the SMS gateway of the Qualarix Conversation Client (not available):
// the tasks address: the list of daily tasks (XML) and add/update/delete (one line of plain text).
using System.Xml.Linq;

namespace Server
{
    public static partial class Gateway
    {
        private static readonly string[] TaskFields =
        {
            "task_id", "tname", "tdesc", "keyword", "beginhhmm", "endhhmm", "weekdays", "startexec", "status",
            "recipients_ok", "recipients_nok", "text_ok", "text_nok"
        };

        private static Reply Tasks(State s, Form f)
        {
            string action = f["action"];
            var a = s.Find(f["username"], f["password"]);
            if (action == null)
            {
                if (a == null)
                {
                    return Status(20, "Wrong login or password.");
                }
                var tasks = a.Dtasks == 1 ? a.Tasks : new List<Dictionary<string, string>>();
                return Status(10, "Tasks.", tasks
                    .OrderByDescending(t => State.Num(t["task_id"]))
                    .Select(t => X("task", TaskFields.Select(n => X(n, t.GetValueOrDefault(n, ""))))));
            }
            if (a == null)
            {
                return Text("(!) Wrong login or password.");
            }
            if (a.Dtasks != 1)
            {
                return Text("(!) Daily tasks are not enabled for this account.");
            }
            string uid = f["uid"] ?? "";
            var task = a.Tasks.FirstOrDefault(t => t["task_id"] == uid);
            if (action != "add_task" && action != "update_task" && action != "delete_task")
            {
                return Text("(!) Unknown action " + action + ".");
            }
            if (action != "add_task" && task == null)
            {
                return Text("(!) Unknown task " + uid + ".");
            }
            if (action == "delete_task")
            {
                a.Tasks.Remove(task);
                return Text("Task " + uid + " deleted.");
            }
            task = action == "add_task" ? new Dictionary<string, string>() : task;
            if (string.IsNullOrWhiteSpace(f["tname"] ?? task.GetValueOrDefault("tname")))
            {
                return Text("(!) Task name required.");
            }
            foreach (string n in TaskFields.Skip(1).Where(n => f[n] != null))
            {
                task[n] = f[n];
            }
            if (action == "update_task")
            {
                return Text("Task " + task["tname"] + " updated.");
            }
            task["task_id"] = s.NewId();
            a.Tasks.Add(task);
            return Text("Task " + task["tname"] + " added.");
        }
    }
}
