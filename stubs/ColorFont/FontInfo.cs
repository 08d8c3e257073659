// Stand-in for the outside ColorFont library (not served by NuGet): a font with its colour, read from and
// put on a control or a stretch of rich text, as CustomTextBox and CustomRichTextBox use it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ColorFont
{
    public class FontInfo
    {
        public FontFamily Family { get; set; }
        public double Size { get; set; }
        public FontStyle Style { get; set; }
        public FontStretch Stretch { get; set; }
        public FontWeight Weight { get; set; }
        public SolidColorBrush BrushColor { get; set; }

        /// <summary>
        /// The control's font; a foreground that isn't one colour reads as black.
        /// </summary>
        public static FontInfo GetControlFont(Control control)
        {
            return new FontInfo
            {
                Family = control.FontFamily,
                Size = control.FontSize,
                Style = control.FontStyle,
                Stretch = control.FontStretch,
                Weight = control.FontWeight,
                BrushColor = control.Foreground as SolidColorBrush ?? Brushes.Black
            };
        }

        public static void ApplyFont(Control control, FontInfo font)
        {
            control.FontFamily = font.Family;
            control.FontSize = font.Size;
            control.FontStyle = font.Style;
            control.FontStretch = font.Stretch;
            control.FontWeight = font.Weight;
            control.Foreground = font.BrushColor;
        }

        public static void ApplyFont(TextRange text, FontInfo font)
        {
            text.ApplyPropertyValue(TextElement.FontFamilyProperty, font.Family);
            text.ApplyPropertyValue(TextElement.FontSizeProperty, font.Size);
            text.ApplyPropertyValue(TextElement.FontStyleProperty, font.Style);
            text.ApplyPropertyValue(TextElement.FontStretchProperty, font.Stretch);
            text.ApplyPropertyValue(TextElement.FontWeightProperty, font.Weight);
            text.ApplyPropertyValue(TextElement.ForegroundProperty, font.BrushColor);
        }
    }
}
