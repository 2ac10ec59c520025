using System;
using System.Threading;
using System.Windows.Forms;

namespace Win10_CPUMonitor
{
    static class Program
    {
        /// <summary>
        /// Settings are loaded before the window is built, so a second start can end at once when
        /// singleInstance is set and the named mutex is already held.
        /// </summary>
        [STAThread]
        static void Main()
        {
            CommonFunctions.loadSettings();

            Boolean createdNew;
            using (Mutex instanceMutex = new Mutex(true, "Win10_CPUMonitor", out createdNew))
            {
                if (Form1.singleInstance && !createdNew)
                    return;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
    }
}
