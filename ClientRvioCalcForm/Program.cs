using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ClientRvioCalcForm
{
	//	Main entry point for application
	static class Program
	{
		//	Import a library method for allowing single instance of
		//	application
		[DllImport("user32.dll")]
		public static extern Boolean SetForegroundWindow(IntPtr hWnd);

		//	Method for executing the calculator
		[STAThread]
		static void Main()
		{
			Boolean newInstance = true;

			//	Ensure only one instance of the calculator is running at a time
			using (Mutex mutex = new Mutex(true, "ClientRvioCalcForm", out newInstance))
			{
				if (newInstance)
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new Form1());
				}
				else
				{
					Process current = Process.GetCurrentProcess();

					// Brings the first other process with the same name to the front, then exits
					// without opening a second window.
					foreach (Process process in Process.GetProcessesByName(current.ProcessName))
					{
						if (process.Id != current.Id)
						{
							SetForegroundWindow(process.MainWindowHandle);
							break;
						}
					}
				}
			}
		}
	}
}
