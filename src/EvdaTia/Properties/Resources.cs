using System.Drawing;
using System.IO;

namespace EvdaTia.Properties
{
    // The program's embedded resources: the tray icons (dtc, dtcsms) and the new-message sound (sms).
    // The original art is not here: dtc.ico and dtcsms.ico are blank placeholder icons, sms.wav is silent
    // (and map.png, the phonebook's map button, is a plain grey square).
    internal static class Resources
    {
        internal static Icon dtc
        {
            get { return new Icon(Open("dtc.ico")); }
        }

        internal static Icon dtcsms
        {
            get { return new Icon(Open("dtcsms.ico")); }
        }

        internal static Stream sms
        {
            get { return Open("sms.wav"); }
        }

        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("EvdaTia.Properties." + name);
        }
    }
}
