// Stand-in for the BugReport library's feedback window (not available here): a small WinForms dialog asking for a feedback text.
using System.Drawing;
using System.Windows.Forms;

namespace BugReport
{
    internal static class FeedbackDialog
    {
        // Returns the text entered, or null when cancelled.
        public static string Ask()
        {
            // Disposing the form disposes the controls on it too.
            using (Form form = new Form())
            {
                TextBox text = new TextBox();
                Button ok = new Button();
                Button cancel = new Button();

                form.Text = "Feedback";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(400, 240);

                text.Multiline = true;
                text.AcceptsReturn = true;
                text.ScrollBars = ScrollBars.Vertical;
                text.Bounds = new Rectangle(10, 10, 380, 185);

                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Bounds = new Rectangle(230, 205, 75, 25);

                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.Bounds = new Rectangle(315, 205, 75, 25);

                form.Controls.AddRange(new Control[] { text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                return form.ShowDialog() == DialogResult.OK ? text.Text : null;
            }
        }

        public static void Tell(string message)
        {
            MessageBox.Show(message, "Feedback");
        }
    }
}
