// Stand-in for VMBase of the outside Welvidor.WPFAPI library: the base of view models.
using System.ComponentModel;

namespace Welvidor.WPFAPI.ViewModels
{
    /// <summary>
    /// Base of view models that WPF bindings watch for property changes.
    /// </summary>
    public abstract class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
