using System.ComponentModel;
using System.Windows.Controls;

namespace EasyLink.Program.UI
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings, and holds the status box
    /// the report parser writes to.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public static TextBox StatusTextBox;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
