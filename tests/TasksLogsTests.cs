/*
 * Checks that MakeTasks, MakeLogsInbox and MakeLogsOutbox build rows in the shape the task and log
 * views show. It covers time, weekday, status and recipient fields, sender and recipient labels,
 * scheduled versus sent outbox rows, and search filters passed as a query fragment.
 */
using System;
using System.Linq;
using EvdaTia;
using Xunit;

namespace EvdaTia.Tests
{
    public class TasksLogsTests : GatewayTest
    {
        [Fact]
        public void TasksComeInTheFormsTheTaskTabShows()
        {
            MakeTasks tasks = new MakeTasks();

            // The task with the highest Sort is the one checked here.
            Tasks weekend = tasks.tasksCollection.OrderByDescending(t => t.Sort).First();
            Assert.Equal("Weekend duty", weekend.Task_name);
            Assert.Equal("10:00", weekend.Beginhhmm);
            Assert.Equal("12:00", weekend.Endhhmm);
            // Weekdays come as a comma-joined list of short day names, in this case "Sun,Sat".
            Assert.Equal("Sun,Sat", weekend.Weekdays);
            Assert.Equal("Off", weekend.Status);
            Assert.Equal("32472334455,32474556677", weekend.Recipients_nok);
            Assert.True(DateTime.TryParse(weekend.StartExec, out DateTime start));
            // StartExec must parse to local midnight on the local date of Unix time 1796684400, so
            // it carries no time of day.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1796684400).LocalDateTime.Date, start);

            Tasks morning = tasks.tasksCollection.Single(t => t.Task_id == "41");
            Assert.Equal("Mon,Tue,Wed,Thu,Fri", morning.Weekdays);
            Assert.Equal("On", morning.Status);
        }

        [Fact]
        public void InboxRowsAndSearch()
        {
            // A null argument gives the unfiltered inbox. Passing "&q=late" narrows it to a single
            // row.
            MakeLogsInbox inbox = new MakeLogsInbox(null);

            Assert.Equal(8, inbox.logsInboxCollection.Count);
            Assert.Contains(inbox.logsInboxCollection, r => r.Sender == "Jan Peeters <+32470112233>");
            // A sender without a known name is shown as "?" followed by the number in angle
            // brackets.
            Assert.Contains(inbox.logsInboxCollection, r => r.Sender == "? <+32476998877>");

            LogsInbox late = Assert.Single(new MakeLogsInbox("&q=late").logsInboxCollection);
            Assert.Equal("Pieter Maes <+32474556677>", late.Sender);
        }

        [Fact]
        public void OutboxAndScheduledRows()
        {
            // false asks for the outbox rows and true for the scheduled rows. The second argument
            // filters the same way as in the inbox.
            MakeLogsOutbox outbox = new MakeLogsOutbox(false, null);
            Assert.Equal(5, outbox.logsOutboxCollection.Count);
            // Cost is kept as a string with two decimals.
            Assert.Equal("2.00", outbox.logsOutboxCollection.Single(r => r.Recipient == "Els Janssens <+32473445566>" && r.Message.StartsWith("The new price list")).Cost);

            MakeLogsOutbox scheduled = new MakeLogsOutbox(true, null);
            Assert.Equal(2, scheduled.logsOutboxCollection.Count);
            Assert.All(scheduled.logsOutboxCollection, r => Assert.Equal("Scheduled", r.Status));

            LogsOutbox review = Assert.Single(new MakeLogsOutbox(true, "&q=quarterly").logsOutboxCollection);
            Assert.Equal("Marc Dubois <+32472334455>", review.Recipient);
        }
    }
}
