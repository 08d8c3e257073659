/*
 * A TextBox with a context menu of cut, copy, paste and "Change Font". Unlike the rich text box,
 * the font item uses a Click handler instead of a routed command. That handler shows a
 * ColorFontDialog seeded with the control's font and applies any chosen font to the whole box,
 * because a plain TextBox has no per-range formatting.
 */
using System;
using System.Windows.Controls;

namespace DraveZa.View.Resources
{
    public class CustomTextBox : System.Windows.Controls.TextBox
    {
        public CustomTextBox()
        {
            this.ContextMenu = new System.Windows.Controls.ContextMenu();

            System.Windows.Controls.MenuItem cutMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem copyMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem pasteMenuItem = new System.Windows.Controls.MenuItem();
            System.Windows.Controls.MenuItem changeFont = new System.Windows.Controls.MenuItem();
            cutMenuItem.Command = System.Windows.Input.ApplicationCommands.Cut;
            copyMenuItem.Command = System.Windows.Input.ApplicationCommands.Copy;
            pasteMenuItem.Command = System.Windows.Input.ApplicationCommands.Paste;
            changeFont.Header = "Change Font";

            this.ContextMenu.Items.Add(cutMenuItem);
            this.ContextMenu.Items.Add(copyMenuItem);
            this.ContextMenu.Items.Add(pasteMenuItem);

            // The font item gets no Command, so Click is the only way it acts, and it has no
            // keyboard shortcut.
            changeFont.Click += changeFont_Click;
            this.ContextMenu.Items.Add(changeFont);

        }

        void changeFont_Click(object sender, EventArgs e) {

            ColorFont.ColorFontDialog fd = new ColorFont.ColorFontDialog();
            fd.Font = ColorFont.FontInfo.GetControlFont(this);
            // Only an explicit true result from the nullable ShowDialog leads to a font change.
            if (fd.ShowDialog() == true) {

                ColorFont.FontInfo font = fd.Font;
                if (font != null) 
                {
                    ColorFont.FontInfo.ApplyFont(this, font);
                }
            }
        }
    }
}
