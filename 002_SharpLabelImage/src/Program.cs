using SharpLabelImage.UI;
using System;
using System.Windows.Forms;

namespace SharpLabelImage
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before the first window is created, so it comes before FrmMain.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}
