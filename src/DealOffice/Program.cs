/*
 * Runs the WinForms message loop on an STA thread with wordForm as its window.
 */
using System;
using System.Windows.Forms;

namespace DealOffice
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new wordForm());
        }
    }
}
