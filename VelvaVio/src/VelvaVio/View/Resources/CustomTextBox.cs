/*
 * Extends a plain text box with a right-click menu of Cut, Copy, Paste and Change Font. Change
 * Font is wired through a Click handler rather than a command, so nothing can disable it. It opens
 * a font dialog seeded with the box's current font. On OK with a non-null font, it applies that
 * font to the whole box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelvaVio.View.Resources
{
    public class CustomTextBox : TextBox
    {
        

        public CustomTextBox()
        {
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

            this.ContextMenu.Items.Add(cutMenuItem);
            this.ContextMenu.Items.Add(copyMenuItem);
            this.ContextMenu.Items.Add(pasteMenuItem);

            changeFontItem.Click += changeFont_Click;
            this.ContextMenu.Items.Add(changeFontItem);
        }

        // context menu change font item (for when text in being editted)
        void changeFont_Click(object sender, EventArgs e)
        {
            ColorFont.ColorFontDialog fontdialog = new ColorFont.ColorFontDialog();
            
            fontdialog.Font = ColorFont.FontInfo.GetControlFont(this);

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel and leaves the font unchanged.
            if (fontdialog.ShowDialog() == true)
            {
                var styleinfo = fontdialog.Font;

                if (styleinfo != null)
                {
                    ColorFont.FontInfo.ApplyFont(this, styleinfo);
                }
            }
        }
    }
}
