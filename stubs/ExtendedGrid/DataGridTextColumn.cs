// Stand-in for ExtendedGrid's DataGridTextColumn (not available here): a column for an export, its header and the binding of its value.
using System.Windows.Data;

namespace ExtendedGrid.Microsoft.Windows.Controls
{
    public class DataGridTextColumn
    {
        public BindingBase Binding { get; set; }
        public object Header { get; set; }
    }
}
