/*
 * Lists, once per number, conversations from the current App.mc that carry a last known address,
 * and opens the selected one on OpenStreetMap. The list is rebuilt on activation only when App.mc
 * has been replaced. Closing clears App.brisanexMap, which CloseMain checks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvdaTia.Design
{
    /// <summary>
    /// The last known address of every number that has one, and the selected one on a map.
    /// </summary>
    public partial class BrisanexMap : Window
    {
        private MakeConversation shown;

        public BrisanexMap()
        {
            InitializeComponent();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // A reference comparison. A refresh that builds a new MakeConversation refreshes the
            // list, but changes inside the same collection do not.
            if (shown != App.mc)
            {
                shown = App.mc;
                // A snapshot taken with ToList. For each number it keeps the first conversation
                // with an address, in collection order.
                listAddresses.ItemsSource = App.mc.ConversationCollection.Where(c => !string.IsNullOrEmpty(c.LastAddress)).GroupBy(c => c.Number).Select(g => g.First()).ToList();
            }
        }

        private void listAddresses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Conversation conversation = listAddresses.SelectedItem as Conversation;
            if (conversation != null)
            {
                browser.Navigate(new Uri(WebBrowser1.MapUrl(conversation.LastAddress)));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // This lets App build a new map window next time, and tells CloseMain there is nothing
            // to close.
            App.brisanexMap = null;
        }
    }
}
