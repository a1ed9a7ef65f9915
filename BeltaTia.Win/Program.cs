/*
 * Entry point of the desktop client. It reads the connection string named ConnectionString from
 * the configuration file, then sets up and starts the XAF Windows application. Any exception
 * thrown during setup or start is passed to the application's own HandleException.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace BeltaTia.Win
{
    static class Program
    {
        /// <summary>
        /// Starts the Windows Forms application: modules set up, database updated, then the logon form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            BeltaTiaWindowsFormsApplication winApplication = new BeltaTiaWindowsFormsApplication();
            winApplication.ConnectionString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
            try
            {
                // Visual styles and the text-rendering default must be set before any form is
                // created, which is why they come ahead of Setup.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                winApplication.Setup();
                winApplication.Start();
            }
            catch (Exception e)
            {
                winApplication.HandleException(e);
            }
        }
    }
}
