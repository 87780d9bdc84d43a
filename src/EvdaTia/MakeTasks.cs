/*
 * Tasks is one display row for a gateway task. MakeTasks fetches the task list once in its
 * constructor and converts each task element into readable form: times as hh:mm, weekday numbers
 * as day names, the Unix start time as a local date, and status as On/Off. Sort is taken from the
 * numeric task_id. An exception in Bind stops the loop, keeps the rows already added, and is
 * logged unless the last request failed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace EvdaTia
{
    public class Tasks
    {
        public string Task_id { get; set; }
        public string Task_name { get; set; }
        public string Task_desc { get; set; }
        public string Keyword { get; set; }
        public string Beginhhmm { get; set; }
        public string Endhhmm { get; set; }
        public string Weekdays { get; set; }
        public string StartExec { get; set; }
        public string Status { get; set; }
        public string Recipients_ok { get; set; }
        public string Recipients_nok { get; set; }
        public string Text_ok { get; set; }
        public string Text_nok { get; set; }
        public int Sort { get; set; }
    }

    public class MakeTasks
    {
        /// <summary>
        /// Indexed by the gateway's weekday number, with 0 = Sun through 6 = Sat. Any other number
        /// makes Bind throw.
        /// </summary>
        private static readonly string[] days = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        public XmlDocument doc { get; set; }
        private ObservableCollection<Tasks> tasks = new ObservableCollection<Tasks>();

        public MakeTasks()
        {
            try
            {
                MyWebRequest request = new MyWebRequest(true, true, true, Settings.Tasks, null);
                doc = request.GetDoc;
                Bind();
            }
            catch (Exception e)
            {
                if (!Settings.ConnectionProblem)
                    Logging.Log("maketasks", e);
            }
        }

        public ObservableCollection<Tasks> tasksCollection
        {
            get { return tasks; }
        }

        // "0830" -> "08:30"
        private static string Time(string hhmm)
        {
            // Examples: "830" pads to "0830" and gives "08:30", and "" becomes "00:00". Input
            // longer than four characters keeps only its first four.
            hhmm = hhmm.PadLeft(4, '0');
            return hhmm.Substring(0, 2) + ":" + hhmm.Substring(2, 2);
        }

        private void Bind()
        {
            foreach (XmlNode task in doc.GetElementsByTagName("task"))
            {
                string weekdays = MyWebRequest.Read(task, "weekdays");
                long startexec;
                // A missing or non-numeric startexec leaves 0, which is 1970-01-01 UTC. After the
                // local conversion that can show as 1969-12-31 west of UTC.
                long.TryParse(MyWebRequest.Read(task, "startexec"), out startexec);
                int sort;
                // A task_id that is not numeric sorts as 0.
                int.TryParse(MyWebRequest.Read(task, "task_id"), out sort);

                tasks.Add(new Tasks
                {
                    Task_id = MyWebRequest.Read(task, "task_id"),
                    Task_name = HtmlSwitch.CheckString(MyWebRequest.Read(task, "tname")),
                    Task_desc = HtmlSwitch.CheckString(MyWebRequest.Read(task, "tdesc")),
                    Keyword = MyWebRequest.Read(task, "keyword"),
                    Beginhhmm = Time(MyWebRequest.Read(task, "beginhhmm")),
                    Endhhmm = Time(MyWebRequest.Read(task, "endhhmm")),
                    Weekdays = string.Join(",", weekdays.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => days[int.Parse(d)])),
                    StartExec = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(startexec).ToLocalTime().ToString("yyyy-MM-dd"),
                    Status = MyWebRequest.Read(task, "status") == "1" ? "On" : "Off",
                    Recipients_ok = MyWebRequest.Read(task, "recipients_ok"),
                    Recipients_nok = MyWebRequest.Read(task, "recipients_nok"),
                    Text_ok = HtmlSwitch.CheckString(MyWebRequest.Read(task, "text_ok")),
                    Text_nok = HtmlSwitch.CheckString(MyWebRequest.Read(task, "text_nok")),
                    Sort = sort
                });
            }
        }
    }
}
