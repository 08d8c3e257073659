/*
 * Shows a progress window over the main window, with a bar whose maximum is set at construction
 * and a status text. The text binds to `Status` through `DataContext` and `PropertyChanged`.
 * `Update` sets the bar value through `Dispatcher.Invoke` at Background priority, using a delegate
 * to the bar's `SetValue`. Because `Invoke` is synchronous and the priority is low, queued
 * higher-priority work such as rendering runs first. This lets the bar repaint while a long task
 * drives it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for PopUpProgress.xaml
    /// </summary>
    public partial class PopUpProgress : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shown until the first `Update` call that passes text.
        /// </summary>
        private string _status = "Blank";

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Only a real change raises `PropertyChanged`, so repeating the same text does not
                // refresh the binding.
                if (value != _status)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Matches the signature of `DependencyObject.SetValue(DependencyProperty, object)`, so it
        /// can wrap the bar's `SetValue`.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(
            System.Windows.DependencyProperty dp, Object value);

        private readonly UpdateProgressBarDelegate 
            updateProgressBarDelegate;

        /// <summary>
        /// Reads the bar directly, so it must be read on the window's thread.
        /// </summary>
        public double Value
        {
            get { return pbStatus.Value; }
        }

        /// <summary>
        /// Progress values are relative to `max`: with `max` 200, an update of 50 fills a quarter
        /// of the bar.
        /// </summary>
        public PopUpProgress(double max)
        {
            this.Owner = App.Instance.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            pbStatus.Maximum = max;
            textStatus.DataContext = this;
            updateProgressBarDelegate = new UpdateProgressBarDelegate(pbStatus.SetValue);
            
        }

        public void Update(double progress, string text)
        {

            // The status is set on the calling thread, unlike the bar value, which goes through
            // the dispatcher.
            Status = text;

            this.Dispatcher.Invoke(updateProgressBarDelegate, System.Windows.Threading.DispatcherPriority.Background, new object[] {ProgressBar.ValueProperty, progress }
                                                                                                 ) ;
        }

        /// <summary>
        /// Moves the bar while keeping the current status text.
        /// </summary>
        public void Update(double progress)
        {
            this.Dispatcher.Invoke(updateProgressBarDelegate, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, progress }
                                                                                                 );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)

        {

            // With no subscribers the event is null, and the notification does nothing.
            if (PropertyChanged != null)

            {

                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }

        }
    }
}
