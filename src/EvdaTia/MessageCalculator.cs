using System;
using System.Linq;
using System.Windows.Controls;

namespace EvdaTia.Classes.Main
{
    /// <summary>
    /// Counts the characters and SMS parts of a message box's text and what it costs.
    /// </summary>
    public class MessageCalculator
    {
        private const int MaxParts = 6;
        private const string Gsm = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        private const string GsmExtension = "^{}\\[~]|€";

        // sender is the TextBox whose text changed; callback(message, buttonEnable, cost, counter) sets it again,
        // so it is called only when the text differs from previous
        public void Calculate(string previous, object sender, Action<string, bool, string, string> callback)
        {
            TextBox textBox = (TextBox)sender;
            string message = textBox.Text;
            if (message == previous)
            {
                return;
            }

            bool gsm = message.All(c => Gsm.IndexOf(c) != -1 || GsmExtension.IndexOf(c) != -1);
            int single = gsm ? 160 : 70;
            int part = gsm ? 153 : 67;
            bool tooLong = Length(message, gsm) > part * MaxParts;
            if (tooLong)
            {
                message = message.Substring(0, Math.Min(message.Length, part * MaxParts));
            }
            while (Length(message, gsm) > part * MaxParts)
            {
                message = message.Substring(0, message.Length - 1);
            }

            int length = Length(message, gsm);
            int parts = length == 0 ? 0 : length <= single ? 1 : (length + part - 1) / part;
            int caret = textBox.SelectionStart;

            callback(message, length > 0, parts + " credits", length + " characters / " + parts + " SMS");
            textBox.SelectionStart = Math.Min(caret, textBox.Text.Length);
        }

        // the characters of the GSM extension table take two
        private static int Length(string message, bool gsm)
        {
            return gsm ? message.Length + message.Count(c => GsmExtension.IndexOf(c) != -1) : message.Length;
        }
    }
}
