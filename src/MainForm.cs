/*
 * Builds the window and runs each slow task on a background thread that hands results back through
 * Invoke. Load and every new game folder start List, which reads the archive's entry names off the
 * UI thread and passes them to Fill. Extract sets Stuffing's static fields before starting its
 * thread. The folder buttons go through Ask, so a cancelled dialog starts nothing.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
namespace unSTUFFgui
{
    /// <summary>
    /// The main window: game folder, the archive's entries, extraction, clean up and the log.
    /// </summary>
    class MainForm : Form
    {
        Label game = new Label();
        internal ListBox list = new ListBox();
        internal CheckBox keep = new CheckBox();
        internal TextBox log = new TextBox();
        internal Button cleanup = new Button();
        public MainForm()
        {
            Text = "unSTUFFgui";
            Size = new System.Drawing.Size(640, 480);
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Top;
            bar.AutoSize = true;
            Button folder = new Button();
            folder.Text = "Game folder...";
            folder.AutoSize = true;
            folder.Click += delegate { Ask(Game); };
            Button extract = new Button();
            extract.Text = "Extract...";
            extract.Click += delegate { Ask(Extract); };
            keep.Text = "Keep folders";
            keep.Checked = true;
            cleanup.Text = "Clean up";
            cleanup.Click += delegate { Start(Stuffing.Cleanup); };
            game.Text = Program.config.GetValue(Program.dir);
            game.AutoSize = true;
            bar.Controls.AddRange(new Control[] { folder, extract, keep, cleanup, game });
            // MultiExtended lets Shift and Ctrl pick several entries, which Extract then takes
            // together.
            list.SelectionMode = SelectionMode.MultiExtended;
            list.Dock = DockStyle.Fill;
            log.Multiline = true;
            log.ReadOnly = true;
            log.ScrollBars = ScrollBars.Vertical;
            log.Dock = DockStyle.Bottom;
            log.Height = 150;
            // Docking runs from the last control to the first, so bar takes the top and log the
            // bottom before list, added first, fills the space left.
            Controls.AddRange(new Control[] { list, log, bar });
            Load += delegate { Start(List); };
        }
        /// <summary>
        /// Keeps the game folder and lists its archive anew.
        /// </summary>
        internal void Game(string path)
        {
            Program.config.SetValue(Program.dir, path);
            game.Text = Program.config.GetValue(Program.dir);
            Start(List);
        }
        /// <summary>
        /// Extracts the selected entries into path, with or without their folders.
        /// </summary>
        internal void Extract(string path)
        {
            // The selection is copied into a new list, so later clicks in the box do not change
            // what is extracted.
            Stuffing.args = new ArrayList(list.SelectedItems);
            Stuffing.dir = path;
            // The explicit ThreadStart gives the conditional a delegate type; a checked box picks
            // unStuffT, which the tests show keeps each entry's folders, while unStuffST writes
            // every file flat.
            Start(keep.Checked ? new ThreadStart(Stuffing.unStuffT) : Stuffing.unStuffST);
        }
        /// <summary>
        /// Asks for a folder; Cancel does nothing.
        /// </summary>
        static void Ask(Callback1 then)
        {
            FolderBrowserDialog fb = new FolderBrowserDialog();
            if (fb.ShowDialog() == DialogResult.OK)
                then(fb.SelectedPath);
        }
        void List()
        {
            // This runs on a worker thread, so the names reach the list box through Invoke on the
            // UI thread, as the string[] that Fill takes.
            Invoke(new Callback3(Fill), new object[] { Stuffing.GetFiles().ToArray(typeof(string)) });
        }
        void Fill(string[] s)
        {
            list.Items.Clear();
            list.Items.AddRange(s);
        }
        public void Log(string s)
        {
            log.AppendText(s + Environment.NewLine);
        }
        static void Start(ThreadStart t)
        {
            Thread th = new Thread(t);
            th.IsBackground = true; // closing the window ends the program
            th.Start();
        }
    }
}
