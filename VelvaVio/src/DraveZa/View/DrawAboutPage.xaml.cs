/*
 * A window that shows the executing assembly's version number in its verlab label once its
 * components load.
 */
using System.Reflection;
using System.Windows;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for DrawAboutPage.xaml
    /// </summary>
    public partial class DrawAboutPage : Window
    {
        public DrawAboutPage()
        {
            InitializeComponent();
            this.verlab.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
