/*
 * Enables visual styles before any form exists, then runs the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace WELLANO.GSatMicroToolkit
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new GSatMicroToolkitMainForm());
        }
    }
}
