/*
 * Extends a rich text box with a right-click menu of Cut, Copy, Paste and Change Font, and binds
 * Ctrl+F to Change Font. Change Font runs a routed command. Its handler opens a font dialog seeded
 * with the box's current font. If nothing is selected, the chosen font goes on the whole box;
 * otherwise it goes on the selection only. Before the menu opens, the command target of each menu
 * item is pointed at this box so that the commands act on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelvaVio.View.Resources
{
    public class CustomRichTextBox : RichTextBox
    {
        /// <summary>
        /// The command is static, so one command object is shared by every instance. Each instance
        /// attaches its own binding in the constructor.
        /// </summary>
        public static RoutedCommand ChFont = new RoutedCommand();

        public CustomRichTextBox()
        {
            

            this.CommandBindings.Add(new CommandBinding(ChFont, ChFont_Execute, ChFont_Enabled));
            ChFont.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));

            // create a context menu
            this.ContextMenu = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem cutMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem copyMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem pasteMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem changeFontItem = new System.Windows.Controls.MenuItem();

            cutMenuItem.Command = ApplicationCommands.Cut;
            copyMenuItem.Command = ApplicationCommands.Copy;
            pasteMenuItem.Command = ApplicationCommands.Paste;
            changeFontItem.Header = "Change Font";
            changeFontItem.Command = CustomRichTextBox.ChFont;

            this.ContextMenu.Items.Add(cutMenuItem);
            this.ContextMenu.Items.Add(copyMenuItem);
            this.ContextMenu.Items.Add(pasteMenuItem);
            this.ContextMenu.Items.Add(changeFontItem);

            this.ContextMenuOpening += CustomRichTextBox_ContextMenuOpening;

        }

        /// <summary>
        /// Setting CommandTarget sends Cut, Copy, Paste and Change Font to this box rather than to
        /// whatever element has keyboard focus. Entries that are not MenuItem objects are skipped.
        /// </summary>
        private void CustomRichTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            foreach (object item in (sender as CustomRichTextBox).ContextMenu.Items)
            {
                if (item is System.Windows.Controls.MenuItem)
                    (item as System.Windows.Controls.MenuItem).CommandTarget = this;
            }
        }

        private void ChFont_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ColorFont.ColorFontDialog fontdialog = new ColorFont.ColorFontDialog();

            // work with the FontInfo class as if it was the font being changed when the user chooses the font change context menu option
            fontdialog.Font = ColorFont.FontInfo.GetControlFont(this);
           
            if (fontdialog.ShowDialog() == true)
            {
                var styleinfo = fontdialog.Font;

                if (styleinfo != null)
                {
                    // With an empty selection there is no range to change, so the font goes on the
                    // control itself instead of on a zero-length range.
                    if (this.Selection.IsEmpty)
                    {
                        ColorFont.FontInfo.ApplyFont(this, styleinfo); // no text selected, so change the font of the whole box
                    }
                    else
                    {
                        ColorFont.FontInfo.ApplyFont(this.Selection, styleinfo); // apply the font to the selected text...its a property link to the text selected
                    }
                }
                
            }
        }

        private void ChFont_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

    }
}
