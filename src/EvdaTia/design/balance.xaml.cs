using System.Windows.Controls;

namespace EvdaTia
{
    /// <summary>
    /// The Balance tab: credits, received and sent per month.
    /// </summary>
    public partial class Balance : UserControl
    {
        public Balance()
        {
            InitializeComponent();
            dataGrid1.ItemsSource = new MakeChart().ChartCollection;
        }
    }
}
