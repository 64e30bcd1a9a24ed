/*
 * With no arguments this opens the Windows Forms window, and with any argument it runs the console
 * pass that encrypts the registry credentials.
 */
namespace CryptoUtility
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new CryptoUtility());
            }
            else
            {
                CryptoConsole.Run();
            }
        }
    }
}
