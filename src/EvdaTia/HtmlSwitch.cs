/*
 * Turns a fixed set of HTML entities in text back into their characters, using a two-row table
 * where row 1 holds the encoded form and row 0 the replacement; "EUR" also becomes the euro sign.
 */
using System;

namespace EvdaTia
{
    public static class HtmlSwitch
    {
        private static string[,] myHtml;
        static HtmlSwitch()
        {

            myHtml = new string[2, 6];
            fillArray();

        }
        private static void fillArray()
        {
            myHtml[0, 0] = "<";
            myHtml[0, 1] = ">";
            myHtml[0, 2] = "€";
            myHtml[0, 3] = "'";
            myHtml[0, 4] = "\"";
            myHtml[0, 5] = "&";

            myHtml[1, 0] = "&lt;";
            myHtml[1, 1] = "&gt;";
            myHtml[1, 2] = "EUR";
            myHtml[1, 3] = "&apos;";
            myHtml[1, 4] = "&quot;";
            myHtml[1, 5] = "&amp;";

        }

        /// <summary>
        /// Replaces in table order with "&amp;amp;" last, so "&amp;amp;lt;" becomes "&amp;lt;"
        /// rather than "&lt;". A null text throws inside the try, is logged, and null is returned.
        /// </summary>
        public static string CheckString(string text)
        {
            try
            {
                for (int i = 0; i < 6; i++)
                {

                    if (text.Contains(myHtml[1, i]))
                    {
                        text = text.Replace(myHtml[1, i], myHtml[0, i]);
                    }


                }
            }
            catch (Exception e)
            {
                Logging.Log("HtmlSwitch checkstring",e);
            }

            return text;
        }
    }




}
