/*
 * Edits the text of a designer item whose content is a TextBlock: the constructor copies it into
 * the Comment box, and the button writes the edited text back into that TextBlock and closes.
 */
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for Comment_Screen.xaml
    /// </summary>
    public partial class CommentScreen : Window
    {
        DesignerItem commentItem;
        public CommentScreen(DesignerItem item)
        {
            Owner = (Window)App.Instance.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.commentItem = item;
            // The cast throws if the item's content is not a TextBlock.
            TextBlock toChange = (TextBlock)item.Content;
           
            Comment.Text = toChange.Text;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TextBlock toChange = (TextBlock)commentItem.Content;
            toChange.Text = Comment.Text;
            commentItem.Content = toChange;
            
            Close();
        }
    }
}
