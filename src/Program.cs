using System;
using System.IO;
using System.Windows.Forms;
namespace unSTUFFgui
{
    static class Program
    {
        /// <summary>
        /// The settings beside the program, and the key that holds the game folder.
        /// </summary>
        public static Config config = new Config(Path.Combine(Application.StartupPath, "unSTUFFgui.cfg"));
        public static String dir = "dir";
        public static MainForm form;
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(form = new MainForm());
        }
        /// <summary>
        /// Adds a line to the window's log, from any thread.
        /// </summary>
        public static void WriteLine(string s)
        {
            form.Invoke(new Callback1(form.Log), s);
        }
    }
}
