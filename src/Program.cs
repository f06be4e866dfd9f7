using System;
using System.Reflection;
using System.Windows.Forms;

namespace AppsTool
{
    static class Program
    {
        /// <summary>
        /// The window's title carries the assembly's name and version, so it tells which build runs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            Application.Run(new Main(name.Name + " " + name.Version));
        }
    }
}
