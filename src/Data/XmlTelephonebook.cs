/*
 * Static helpers that normalise text. parseInput capitalises a word and keeps only ASCII letters,
 * digits, dot and underscore. ParseInteger reduces a phone number to digits, replaces a leading
 * zero with Settings.CountryCode and caps the result at 16 characters.
 */
using System;
using System.Text;

namespace EvdaTia
{
    public static class XmlTelephonebook
    {
        /// <summary>
        /// Returns whole seconds since the Unix epoch as decimal text; the long cast drops the
        /// fraction.
        /// </summary>
        private static string TimeStamp()
        {
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
            var timestamp = (long)(DateTime.UtcNow - unixEpoch).TotalSeconds;
            return timestamp.ToString();
        }

        //uppercase first letter, lowercase the rest and remove special characters
        public static string parseInput(string text)
        {
            // An empty string makes Substring throw. Case is changed before filtering, so "mr.
            // o'neil" becomes "Mr. o'neil" and then "Mr.oneil".
            var textFirstLetter = text.Substring(0, 1).ToUpper();
            var allBut1St = text.Substring(1, text.Length - 1).ToLower();
            text = textFirstLetter + allBut1St;
            text = RemoveSpecialCharacters(text);
            return text;
        }

        public static string RemoveSpecialCharacters(string str)
        {
            var sb = new StringBuilder();
            foreach (var c in str)
            {
                if (c >= '0' && c <= '9' || c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string ParseInteger(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }

                //Remove all non-digit characters
                var builder = new StringBuilder();
                foreach (var c in value)
                {
                    if ('0' <= c && c <= '9')
                    {
                        builder.Append(c);
                    }
                }
                // Input with no digits returns an empty string, while null or empty input is
                // returned unchanged.
                if (builder.ToString().Length == 0)
                {
                    return "";
                }
                value = builder.ToString();

                // Example: "(06) 123-45" gives the digits "0612345", which become CountryCode
                // followed by "612345".
                if (value.Substring(0, 1) == "0")
                {
                    value = Settings.CountryCode + value.Substring(1, value.Length - 1);
                }
                // The cap is applied after the country code is added, so its digits count toward
                // the 16.
                if (value.Length > 16)
                {
                    value = value.Substring(0, 16);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and value is returned as it stood when
                // the failure happened.
                Logging.Log("xmltelephonebook parseinteger", ex);
            }
            return value;
        }
    }
}
