/*
 * Gives view models a PropertyChanged event and a helper that raises it. The helper uses the
 * caller's member name when no name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace iXInstallmanager.HelpClasses
{
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
