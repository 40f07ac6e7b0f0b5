using System;
using System.Collections;
using System.Text;
using System.IO;
namespace unSTUFFgui
{
    /// <summary>
    /// Reads the Everything.stuff archive from the game's Data folder. Extracts entries, lists
    /// entry names, or deletes loose copies of those names from the game folder.
    /// </summary>
    class Stuffing
    {
        /// <summary>
        /// Thread entry points take no parameters, so the file list and target folder are handed
        /// over through these fields.
        /// </summary>
        public static ArrayList args;
        public static String dir;

        #region Unstuffing
        public static void unStuffT()
        {
            unStuff(args, dir);
        }
        public static void unStuffST()
        {
            unStuffnoStruc(args, dir);
        }
        public static void unStuff(ArrayList args, String Dir)
        {
            Dir += "\\";
            BinaryReader Everything = new BinaryReader(File.Open(Program.config.GetValue(Program.dir) + "\\Data\\" + "Everything.stuff", FileMode.Open)); // open the file or die
            // The last 4 bytes hold the offset of the index table. The table then runs to the end
            // of the file.
            Everything.BaseStream.Seek(-4, SeekOrigin.End);
            long index = Everything.ReadInt32(); // location of the current file's index
            Everything.BaseStream.Seek(index, SeekOrigin.Begin);
            // Each index record is 268 bytes: a 256-byte name, then address, size and timestamp.
            // Stopping 16 bytes short of the end leaves the trailing offset unread as a record.
            while (Everything.BaseStream.Position < Everything.BaseStream.Length - 16)
            {
                string fn = Encoding.ASCII.GetString(Everything.ReadBytes(256)); // The current name, null terminated, spaces can't be trimmed.
                uint fa = Everything.ReadUInt32(); // The current file's address
                int fs = Everything.ReadInt32(); // The current file's size
                uint ft = Everything.ReadUInt32(); // timestamp, can be anything in this implementation
                long np = Everything.BaseStream.Position; // save our current position so we can get back here to read the next file.
                string s = fn.Trim('\0'); // get just the string
                // Matching is against upper-cased names, so the caller's list must be upper case
                // too. An entry whose path would land outside the target folder is skipped.
                if(args.Contains(s.ToUpper()) && IsWithin(Dir, Dir + s))
                {
                    Program.WriteLine("Extracting " + fn.Trim('\0'));
                    Everything.BaseStream.Seek(fa, SeekOrigin.Begin); // go to the location of the file
                    // A name without a backslash sits at the root and has no folder to make.
                    if (s.Contains("\\") && !Directory.Exists(Dir + s.Substring(0, s.LastIndexOf('\\')))) // see if the directory exists
                        makeDir(Dir+s.Substring(0, s.LastIndexOf('\\'))); // make the directory

                    BinaryWriter output = new BinaryWriter(File.Open(Dir + s, FileMode.Create)); // open the output file
                    output.Write(Everything.ReadBytes(fs)); // write the files bytes
                    output.Close();
                    // Seeking back to the saved position resumes the index walk after the data
                    // read.
                    Everything.BaseStream.Seek(np, SeekOrigin.Begin);
                }
            }
            Program.WriteLine("Done.");
            Everything.Close();
        }
        public static void unStuffnoStruc(ArrayList args, String Dir)
        {
            Dir += "\\";
            BinaryReader Everything = new BinaryReader(File.Open(Program.config.GetValue(Program.dir) + "\\Data\\" + "Everything.stuff", FileMode.Open)); // open the file or die
            Everything.BaseStream.Seek(-4, SeekOrigin.End);
            long index = Everything.ReadInt32(); // location of the current file's index
            Everything.BaseStream.Seek(index, SeekOrigin.Begin);
            while (Everything.BaseStream.Position < Everything.BaseStream.Length - 16)
            {
                string fn = Encoding.ASCII.GetString(Everything.ReadBytes(256)); // The current name, null terminated, spaces can't be trimmed.
                uint fa = Everything.ReadUInt32(); // The current file's address
                int fs = Everything.ReadInt32(); // The current file's size
                uint ft = Everything.ReadUInt32(); // timestamp, can be anything in this implementation
                long np = Everything.BaseStream.Position; // save our current position so we can get back here to read the next file.
                string s = fn.Trim('\0'); // get just the string
                // Flat mode drops the folder part and writes every match straight into the target
                // folder. Two entries with the same file name therefore overwrite each other.
                if (args.Contains(s.ToUpper()))
                {
                    // The kept name follows the last backslash, e.g. "a\\b.txt" gives "b.txt"; a
                    // name without one is kept whole.
                    string name = s.Substring(s.LastIndexOf('\\') + 1);
                    if (!IsWithin(Dir, Dir + name))
                        continue;
                    Program.WriteLine("Extracting " + fn.Trim('\0'));
                    Everything.BaseStream.Seek(fa, SeekOrigin.Begin); // go to the location of the file


                    BinaryWriter output = new BinaryWriter(File.Open(Dir + name, FileMode.Create)); // open the output file
                    output.Write(Everything.ReadBytes(fs)); // write the files bytes
                    output.Close();
                    Everything.BaseStream.Seek(np, SeekOrigin.Begin);
                }
            }
            Program.WriteLine("Done.");
            Everything.Close();
        }
        #endregion
        #region Cleaning up
        public static ArrayList GetFiles()
        {
            while (Program.config.GetValue(Program.dir) == "") ;
            ArrayList names = new ArrayList();
            BinaryReader Everything = new BinaryReader(File.Open(Program.config.GetValue(Program.dir) + "\\Data\\" + "Everything.stuff", FileMode.Open)); // open the file or die
            Everything.BaseStream.Seek(-4, SeekOrigin.End);
            long index = Everything.ReadInt32(); // location of the current file's index
            Everything.BaseStream.Seek(index, SeekOrigin.Begin);
            while (Everything.BaseStream.Position < Everything.BaseStream.Length - 16)
            {
                string fn = Encoding.ASCII.GetString(Everything.ReadBytes(256)); // The current name, null terminated, spaces can't be trimmed.
                string s = fn.Trim('\0'); // get just the string
                uint fa = Everything.ReadUInt32(); // The current file's address
                int fs = Everything.ReadInt32(); // The current file's size
                uint ft = Everything.ReadUInt32(); // timestamp, can be anything in this implementation
                // The list holds each upper-cased name once, even if the index repeats it.
                if (!names.Contains(s.ToUpper()))
                    names.Add(s.ToUpper());
            }
            Everything.Close();
            return names;
        }
        #endregion
        #region Misc
        /// <summary>
        /// Checks that path resolves inside baseDir after ".." is resolved. The comparison ignores
        /// case, and an empty base counts as the current folder.
        /// </summary>
        private static bool IsWithin(string baseDir, string path)
        {
            // The trailing separator stops a sibling such as "C:\\Game2" from passing as inside
            // "C:\\Game".
            string root = Path.GetFullPath(baseDir.Length == 0 ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Very tieghtly knit class, this makes a s.Split('\\') directory structure.
        /// </summary>
        /// <param name="s">Directory to make, accepts the s.Split('\\') directory structres. Please use *NIX to win32 style.</param>
        public static void makeDir(string s)
        {
            // Each step creates the next prefix, e.g. "A\\B" creates "A\\" and then "A\\B\\".
            string[] dirs = s.Split('\\');
            string directory = "";
            foreach (string part in dirs)
            {
                if (!Directory.Exists(directory + part + "\\"))
                    Directory.CreateDirectory(directory + part + "\\");
                directory += part + "\\";
            }
        }
        /// <summary>
        /// This just removes all the stuff from the Everything.stuff file from the GTA Dir
        /// </summary>
        public static void Cleanup()
        {
            // Names come from the index table, so only files the archive also holds are deleted.
            // The path check keeps each deletion inside the game folder.
            ArrayList names = GetFiles();
            foreach(string s in names)
            {
                if(IsWithin(Program.config.GetValue(Program.dir), Program.config.GetValue(Program.dir) + "\\" + s) && File.Exists(Program.config.GetValue(Program.dir) + "\\" + s))
                {
                    Program.WriteLine("Deleting "+Program.config.GetValue(Program.dir)+"\\"+s+"...");
                    File.Delete(Program.config.GetValue(Program.dir) + "\\" + s);
                }
            }
        }
        #endregion
    }
}
