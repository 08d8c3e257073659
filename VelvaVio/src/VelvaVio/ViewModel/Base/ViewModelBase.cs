using System.ComponentModel;

namespace VelvaVio.ViewModel.Base
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the named property, so bindings to
    /// it read the new value.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
