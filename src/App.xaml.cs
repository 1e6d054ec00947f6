using ServicePOS.Data;
using System.Windows;

namespace ServicePOS
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs before the start page loads: on a first run this creates the SQLite database and
        /// the admin account, which LoginWindow then announces.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DatabaseManager.InitializeDatabase();
        }
    }
}
