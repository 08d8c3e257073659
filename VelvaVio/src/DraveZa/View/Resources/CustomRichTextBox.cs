/*
 * A RichTextBox that builds its own context menu with cut, copy, paste and a "Change Font" entry,
 * and adds a font dialog behind the shared static routed command ChFont. The constructor binds
 * ChFont to this control, gives it Ctrl+F, fills the menu and hooks ContextMenuOpening. Each time
 * the menu opens, every MenuItem in it gets this box as its CommandTarget. ChFont opens a
 * ColorFontDialog seeded with the control's current font and applies the chosen font to the
 * selection, or to the whole control when nothing is selected.
 */
using System;
using ColorFont.Controls;
using System.Windows;
using ColorFont;
using System.Windows.Input;
using System.Windows.Controls;

namespace DraveZa.View.Resources
{
    public class CustomRichTextBox : System.Windows.Controls.RichTextBox
    {
        public CustomRichTextBox()
        {

            // The binding sits on this control, so ChFont routed through it runs ChFont_Execute,
            // and ChFont_Enabled makes it always available.
            this.CommandBindings.Add(new CommandBinding(ChFont, new ExecutedRoutedEventHandler(ChFont_Execute), new CanExecuteRoutedEventHandler(ChFont_Enabled)));
            ChFont.InputGestures.Add(new System.Windows.Input.KeyGesture(Key.F, ModifierKeys.Control));
            this.ContextMenu = new System.Windows.Controls.ContextMenu();

            System.Windows.Controls.MenuItem cutMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem copyMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem pasteMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem changeFont = new System.Windows.Controls.MenuItem();
            // Cut, Copy and Paste are the built-in WPF commands, so these items take their header
            // text from the command because no Header is set.
            cutMenuItem.Command = ApplicationCommands.Cut;
            copyMenuItem.Command = ApplicationCommands.Copy;
            pasteMenuItem.Command = ApplicationCommands.Paste;
            changeFont.Header = "Change Font";
            changeFont.Command = ChFont;

            this.ContextMenu.Items.Add(cutMenuItem);
            this.ContextMenu.Items.Add(copyMenuItem);
            this.ContextMenu.Items.Add(pasteMenuItem);
            this.ContextMenu.Items.Add(changeFont);
            this.ContextMenuOpening += CustomRichTextBox_ContextMenuOpening;

        }

        void CustomRichTextBox_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Pointing each item's CommandTarget at this box sends the commands here rather than
            // to whatever element WPF would otherwise pick while the menu is open.
            foreach (Object item in (sender as CustomRichTextBox).ContextMenu.Items)
            {
                System.Windows.Controls.MenuItem xContextMenuItem = item as System.Windows.Controls.MenuItem;
                // Non-MenuItem entries, such as a separator, give null from the as-cast and are
                // skipped by this check.
                if (item is System.Windows.Controls.MenuItem)
                    xContextMenuItem.CommandTarget = this;

            }
        }

        void ChFont_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ColorFontDialog fd = new ColorFontDialog();
            fd.Font = FontInfo.GetControlFont(this);
            // ShowDialog returns a nullable bool, so only an explicit true applies a font; cancel
            // or close leaves the text as it was.
            if (fd.ShowDialog() == true)
            {

                FontInfo font = fd.Font;
                if (font != null)
                {
                    // With an empty selection the font goes to the whole control; otherwise only
                    // the selected range changes.
                    if (base.Selection.IsEmpty)
                    {
                        FontInfo.ApplyFont(this, font);
                    }
                    else
                    {
                        FontInfo.ApplyFont(base.Selection, font);
                    }
                }
            }
        }
        void ChFont_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The command is static, so every CustomRichTextBox shares one command object and its
        /// gesture list.
        /// </summary>
        public static RoutedCommand ChFont = new RoutedCommand();
    }
}
