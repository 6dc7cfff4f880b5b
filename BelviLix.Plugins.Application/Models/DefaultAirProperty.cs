/*
 * Holds one selectable value together with the list of values it may take. Setting Value raises
 * PropertyChanged so bound views refresh. Replacing the Values list raises nothing; only the
 * collection's own change events report edits to it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelviLix.Plugins.Application.Models
{
    public class DefaultAirProperty : INotifyPropertyChanged
    {

        private string value;
        /// <summary>
        /// Get or set current system value.
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                // The field needs this here because inside the setter the bare name value means
                // the incoming value, while the getter's bare value reads the field.
                this.value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get all possible system values.
        /// </summary>
        public ObservableCollection<string> Values { get; set; } = new ObservableCollection<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with "Value" when called from that setter, and the event
        /// fires even if the new value equals the old one.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
