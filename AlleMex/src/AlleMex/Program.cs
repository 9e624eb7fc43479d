/*
 * Program entry point: turns on visual styles and GDI+ text rendering, then builds the AlleMex
 * form from the command-line arguments and runs it.
 */
using System;
using System.Windows.Forms;

namespace AlleMex
{
    static class Program
    {
        public static AlleMex m_AlleMex;
        /// <summary>
        /// 应用程序的主进入点。
        /// </summary>
        [STAThread]
        static void Main(string[] Argus)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            m_AlleMex = new AlleMex(Argus);
            Application.Run(m_AlleMex);
        }
    }
}
