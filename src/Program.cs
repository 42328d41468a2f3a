/*
 * Runs the Windows Forms message loop with GPEdit as its main window.
 */
using System;
using System.Windows.Forms;

namespace TachyonLink
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new GPEdit());
        }
    }
}
