/*
 * Dialog for editing the text of a designer item whose content is a TextBlock. The constructor
 * copies that text into the Comment box, and the button writes the edited text back into the same
 * TextBlock and closes.
 */
using System.Windows;
using System.Windows.Controls;
using DraveZa.View.DesignerCanvas;

namespace DraveZa.View
{
    public partial class CommentScreen : Window
    {
        private DesignerItem commentItem;

        public CommentScreen(DesignerItem item )
        {
            Owner = (Window)DraveZa.App.Instance.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            commentItem = item;
            // The cast throws if the item's content is not a TextBlock.
            TextBlock tb = (TextBlock)item.Content;
            Comment.Text = tb.Text;
        }
        

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TextBlock tb = (TextBlock)commentItem.Content;
            tb.Text = Comment.Text;
            commentItem.Content = tb;
            Close();
        }
    }
}
