/*
 * Fetches the balance XML through MyWebRequest while a MakeChart is being constructed, and turns
 * each month element into a Chart row of credits and received and sent counts in an observable
 * collection. Bind runs only from the constructor, so the collection is already filled when a
 * caller first reads ChartCollection. Any exception is logged, and rows added before it stay in
 * the collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml;

namespace EvdaTia
{
    class Chart
    {
        public string Month { get; set; }
        public double Credits { get; set; }
        public int Received { get; set; }
        public int Send { get; set; }
    }

    class MakeChart
    {
        public XmlDocument doc { get; set; }
        private ObservableCollection<Chart> charts = new ObservableCollection<Chart>();

        public MakeChart()
        {
            Bind();
        }

        public ObservableCollection<Chart> ChartCollection
        {
            get
            {
                return charts;
            }
        }

        private void Bind()
        {
            try
            {
                MyWebRequest request = new MyWebRequest(false, true, true, Settings.Balance, null);
                doc = request.GetDoc;

                if (doc.DocumentElement != null)
                {
                    XmlNodeList months = doc.GetElementsByTagName("month");

                    if (months != null)
                    {
                        for (int i = 0; i < months.Count; i++ )
                        {
                            double credits = 0;
                            int received = 0;
                            int send = 0;

                            // Child order is fixed, and the first child is the credit amount,
                            // parsed with the invariant culture so that "12.5" reads as 12.5 under
                            // any locale; a failed parse leaves 0.
                            double.TryParse(months[i].ChildNodes[0].InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out credits);
                            // The received and sent counts are parsed with the current culture,
                            // and unparsable text leaves 0.
                            int.TryParse(months[i].ChildNodes[1].InnerText, out received);
                            int.TryParse(months[i].ChildNodes[2].InnerText, out send);

                            // A month without a name attribute throws here, which ends the loop
                            // and is logged.
                            charts.Add(new Chart
                            {
                                Month = months[i].Attributes["name"].Value,
                                Credits = credits,
                                Received = received,
                                Send = send
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Log("MakeChart Bind", e);
            }
        }
    }
}
