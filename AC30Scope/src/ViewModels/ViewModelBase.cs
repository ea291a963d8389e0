using System.ComponentModel;

namespace AC30Scope.ViewModels
{
    /// <summary>
    /// Base of the view models that raise change notices by property name.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name must match the property name exactly, or bindings to that property are not
        /// refreshed.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
