using System.Windows;

namespace GrapeCity.Installers.VelteNorCleaner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
