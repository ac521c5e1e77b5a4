/*
 * Launches MsiExec.exe with /I and a fixed product code when the program starts.
 */
using System;

namespace UnistallApplication
{
    public class Uninstall
    {
        public Uninstall()
        {
            try
            {
                // Does not wait for MsiExec to exit, and a failed launch is ignored.
                System.Diagnostics.Process.Start("MsiExec.exe", "/I{BA4596AF-D024-4E2D-BFAA-EF03F30E5A84}");
            }
            catch (Exception)
            {
            }
        }

        [STAThread]
        static void Main()
        {
            new Uninstall();
        }
    }
}
