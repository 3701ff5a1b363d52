using System.Windows;

namespace iXInstallmanager
{
    public partial class App : Application
    {
    }
}
