// Stand-in for the NotificationWindow library's PopupNotifier (not available here): shows a small toast window at the bottom right of the screen.
using System;
using System.Drawing;

namespace NotificationWindow
{
    public class PopupNotifier
    {
        private PopupForm form;

        public string TitleText { get; set; } = "";
        public string ContentText { get; set; } = "";
        public Color BorderColor { get; set; } = SystemColors.WindowFrame;
        public Color HeaderColor { get; set; } = SystemColors.ControlDark;
        public Size Size { get; set; } = new Size(400, 100);
        public int Delay { get; set; } = 3000;
        public int HeaderHeight { get; set; } = 9;
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowGrip { get; set; } = true;

        public event EventHandler Click;

        public void Popup()
        {
            Hide();
            form = new PopupForm(this);
            form.Show();
        }

        public void Hide()
        {
            if (form != null && !form.IsDisposed)
            {
                form.Close();
            }
            form = null;
        }

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
