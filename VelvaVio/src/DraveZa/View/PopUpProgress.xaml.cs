/*
 * A progress window owned by the application's main window and centered on it, whose bar and
 * status text are driven through update. The status text binds to Status using this window as its
 * DataContext. Each update sets Status, raises PropertyChanged, and then pushes the bar value
 * through the Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for PopUpProgress.xaml
    /// </summary>
    public partial class PopUpProgress : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Matches the shape of DependencyObject.SetValue(dp, value), so the bar's setter can be
        /// passed to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private UpdateProgressBarDelegate updatePbDelegate;
        private string _status;
        public string Status
        {
            get
            { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                }
            }
        }

        public PopUpProgress(double max)
        {
            _status = "Blank";
            this.Owner = App.Instance.MainWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.pbStatus.Maximum = max;
            this.textStatus.DataContext = this;
            this.updatePbDelegate = new UpdateProgressBarDelegate(this.pbStatus.SetValue);
        }
        public void update(double val, string text)
        {
            Status = text;
            // The Status setter raises no notification itself, so this call is what refreshes the
            // bound text.
            NotifyPropertyChanged("Status");
            // Invoke blocks until the delegate runs at Background priority, below Render, so
            // queued rendering happens first.
            this.Dispatcher.Invoke(
                this.updatePbDelegate,
                System.Windows.Threading.DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, val });
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handles the NotifyPropertyChanged event to tell bound items when stuff got updated.
        /// </summary>
        /// <param name="propertyName">Property that got updated.</param>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
