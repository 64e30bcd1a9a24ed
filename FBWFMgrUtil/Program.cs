/*
 * Runs FBWFMgrForm as the main window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace FBWFMgrUtil
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FBWFMgrForm());
        }
    }
}
