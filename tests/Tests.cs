/*
 * Drives the real window against throwaway game folders in the temp directory, each holding a
 * small Data/Everything.stuff archive written by NewGame. Open points Program.config at a fresh
 * file and sets Program.form, which WriteLine logs through, then waits for the listing. Background
 * work only reaches the window through Invoke, so Until pumps the message loop while it waits.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
namespace unSTUFFgui
{
    public class Tests
    {
        static string NewDir()
        {
            string d = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(d);
            return d;
        }
        // A game folder whose Data/Everything.stuff holds these entries: the bytes, the 268-byte
        // records, the index offset.
        static string NewGame(params string[] names)
        {
            string d = NewDir();
            Directory.CreateDirectory(Path.Combine(d, "Data"));
            MemoryStream index = new MemoryStream();
            BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(d, "Data", "Everything.stuff")));
            BinaryWriter iw = new BinaryWriter(index);
            foreach (string n in names)
            {
                byte[] name = new byte[256];
                // The name is zero-padded to 256 bytes; a name longer than that makes GetBytes
                // throw.
                Encoding.ASCII.GetBytes(n, 0, n.Length, name, 0);
                iw.Write(name);
                // Each record is 256 name bytes, a uint offset, an int length and a zero uint: 268
                // bytes. With names "A" and "BB", the data takes bytes 0 to 2, the index starts at
                // 3 and takes 536 bytes, and the trailing int 3 makes the file 543 bytes.
                iw.Write((uint)w.BaseStream.Position);
                iw.Write(n.Length);
                iw.Write(0u);
                w.Write(Encoding.ASCII.GetBytes(n)); // each entry's bytes are its own name
            }
            int at = (int)w.BaseStream.Position;
            w.Write(index.ToArray());
            w.Write(at);
            w.Close();
            return d;
        }
        // The window as Main opens it, its game folder chosen.
        static MainForm Open(string game)
        {
            // A new settings file keeps the real one untouched and starts each test with no folder
            // set.
            Program.config = new Config(Path.Combine(NewDir(), "unSTUFFgui.cfg"));
            Program.form = new MainForm();
            Program.form.Show();
            Program.form.Game(game);
            // Show fires Load, which lists once with no folder yet, and Game lists again, so this
            // waits until some listing has filled the box.
            Until(() => Program.form.list.Items.Count > 0);
            return Program.form;
        }
        static void Until(Func<bool> done)
        {
            // Tries up to 1000 times, 10 ms apart, for about ten seconds; DoEvents runs the Invoke
            // calls queued by worker threads, which would otherwise wait on this thread.
            for (int i = 0; i < 1000 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done());
        }
        [Fact]
        public void SettingsKeepAValueAcrossANewLoad()
        {
            string file = Path.Combine(NewDir(), "unSTUFFgui.cfg");
            new Config(file).SetValue(Program.dir, "C:\\a=b\\");
            Assert.Equal("C:\\a=b\\", new Config(file).GetValue(Program.dir));
            Assert.Equal("", new Config(file).GetValue("other"));
        }
        [Fact]
        public void WindowListsEachEntryOnceUpperCased()
        {
            // The second name differs only in case, so the listing is expected to drop it and keep
            // the others in archive order.
            MainForm f = Open(NewGame("DATA\\TEXT\\A.TXT", "data\\text\\a.txt", "DATA\\B.BIN"));
            Assert.Equal(new[] { "DATA\\TEXT\\A.TXT", "DATA\\B.BIN" }, f.list.Items.Cast<string>());
        }
        [Fact]
        public void CleanUpDeletesLooseCopiesOnly()
        {
            string game = NewGame("TEXT\\A.TXT", "TEXT\\B.BIN");
            Directory.CreateDirectory(Path.Combine(game, "TEXT"));
            // KEEP.TXT has no entry in the archive, so cleanup is expected to leave it alone.
            foreach (string n in new[] { "A.TXT", "B.BIN", "KEEP.TXT" })
                File.WriteAllText(Path.Combine(game, "TEXT", n), n);
            MainForm f = Open(game);
            f.cleanup.PerformClick();
            Until(() => Directory.GetFiles(Path.Combine(game, "TEXT")).Length == 1);
            Assert.True(File.Exists(Path.Combine(game, "TEXT", "KEEP.TXT")));
            Assert.Contains("Deleting ", f.log.Text);
        }
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExtractWritesTheSelectedEntries(bool keepFolders)
        {
            MainForm f = Open(NewGame("DATA\\TEXT\\A.TXT", "DATA\\B.BIN", "DATA\\C.TXT", "..\\EVIL.TXT", "ROOT.TXT"));
            // Selects A.TXT, B.BIN, ..\EVIL.TXT and ROOT.TXT, leaving C.TXT out; the indexes rely
            // on the list keeping archive order.
            foreach (int i in new[] { 0, 1, 3, 4 })
                f.list.SetSelected(i, true);
            f.keep.Checked = keepFolders;
            string top = NewDir(), to = Path.Combine(top, "out");
            Directory.CreateDirectory(to);
            f.Extract(to);
            Until(() => f.log.Text.Contains("Done."));
            string a = keepFolders ? Path.Combine(to, "DATA", "TEXT", "A.TXT") : Path.Combine(to, "A.TXT");
            string b = keepFolders ? Path.Combine(to, "DATA", "B.BIN") : Path.Combine(to, "B.BIN");
            Assert.Equal("DATA\\TEXT\\A.TXT", File.ReadAllText(a));
            Assert.Equal("DATA\\B.BIN", File.ReadAllText(b));
            Assert.Equal("ROOT.TXT", File.ReadAllText(Path.Combine(to, "ROOT.TXT"))); // a name with no folder
            // With folders kept, the ".." entry adds no file under the output folder, so three
            // files are written; written flat it becomes EVIL.TXT, the fourth.
            Assert.Equal(keepFolders ? 3 : 4, Directory.GetFiles(to, "*", SearchOption.AllDirectories).Length);
            Assert.Equal(new[] { to }, Directory.GetFileSystemEntries(top)); // nothing outside
            if (!keepFolders)
                Assert.Equal("..\\EVIL.TXT", File.ReadAllText(Path.Combine(to, "EVIL.TXT")));
        }
    }
}
