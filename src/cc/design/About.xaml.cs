using System;
using System.Windows;
using System.Windows.Controls;

namespace EvdaTia
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            this.Title = "About Qualarix Conversation Client";
            lblVersion.Content = "Qualarix Conversation Client" + Environment.NewLine + "Version: " + Settings.Version + Environment.NewLine + "Copyright 2020 - ZENNEVEL BV";
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("mailto:support@vendor.example");
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
