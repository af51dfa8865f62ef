/*
 * Starts the program by running the main window on an STA thread, as Windows Forms requires.
 */
using System;
using System.Windows.Forms;

namespace IR_generator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmMain());
        }
    }
}
