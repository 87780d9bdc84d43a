// Stand-in for the Xceed WPF Toolkit's ColorPicker (not available here): a button showing the selected colour that opens the Windows colour dialog.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.White, OnSelectedColorChanged));

        private readonly Rectangle swatch = new Rectangle { Height = 16, Stroke = Brushes.Gray, Fill = Brushes.White };

        public ColorPicker()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Content = swatch;
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).swatch.Fill = new SolidColorBrush((Color)e.NewValue);
        }

        /// <summary>
        /// This opens the Windows Forms colour dialog and keeps only red, green and blue, so the
        /// result is always opaque. The Xceed ColorPicker instead opens its own drop-down palette
        /// and can keep an alpha channel.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();

            Color color = SelectedColor;

            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.FullOpen = true;
                dialog.Color = System.Drawing.Color.FromArgb(color.R, color.G, color.B);

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedColor = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
        }
    }
}
