// Stand-in for the outside ColorFont library (not served by NuGet): the dialog that CustomTextBox and
// CustomRichTextBox show to pick a font, its size, weight, slant and colour. Font goes in before
// ShowDialog and holds the choice when it returns true.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorFont
{
    public class ColorFontDialog : Window
    {
        private readonly ComboBox families = new ComboBox();
        private readonly TextBox size = new TextBox();
        private readonly ComboBox colors = new ComboBox();
        private readonly CheckBox bold = new CheckBox { Content = "Bold" };
        private readonly CheckBox italic = new CheckBox { Content = "Italic" };

        public ColorFontDialog()
        {
            Title = "Font";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            families.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            families.DisplayMemberPath = "Source";
            colors.ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => p.Name).ToList();

            Button ok = new Button { Content = "OK", IsDefault = true, Width = 70, Margin = new Thickness(4) };
            ok.Click += delegate
            {
                double points;
                if (families.SelectedItem == null || !double.TryParse(size.Text, out points) || points <= 0)
                {
                    return;
                }
                Font = new FontInfo
                {
                    Family = (FontFamily)families.SelectedItem,
                    Size = points,
                    Style = italic.IsChecked == true ? FontStyles.Italic : FontStyles.Normal,
                    Stretch = Font != null ? Font.Stretch : FontStretches.Normal,
                    Weight = bold.IsChecked == true ? FontWeights.Bold : FontWeights.Normal,
                    BrushColor = colors.SelectedItem == null
                        ? (Font != null ? Font.BrushColor : Brushes.Black)
                        : new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)colors.SelectedItem))
                };
                DialogResult = true;
            };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, Width = 70, Margin = new Thickness(4) };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(8), Width = 260 };
            panel.Children.Add(new Label { Content = "Font" });
            panel.Children.Add(families);
            panel.Children.Add(new Label { Content = "Size" });
            panel.Children.Add(size);
            panel.Children.Add(new Label { Content = "Colour" });
            panel.Children.Add(colors);
            panel.Children.Add(bold);
            panel.Children.Add(italic);
            panel.Children.Add(buttons);
            Content = panel;

            Loaded += delegate { ShowFont(); };
        }

        public FontInfo Font { get; set; }

        private void ShowFont()
        {
            if (Font == null)
            {
                return;
            }
            families.SelectedItem = families.Items.Cast<FontFamily>().FirstOrDefault(f => f.Source == Font.Family.Source);
            size.Text = Font.Size.ToString();
            colors.SelectedItem = colors.Items.Cast<string>().FirstOrDefault(c => ((Color)ColorConverter.ConvertFromString(c)) == Font.BrushColor.Color);
            bold.IsChecked = Font.Weight == FontWeights.Bold;
            italic.IsChecked = Font.Style == FontStyles.Italic;
        }
    }
}
