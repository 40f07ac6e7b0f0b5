using System;
using System.Collections;
using System.IO;
namespace unSTUFFgui
{
    /// <summary>
    /// The settings: key=value lines in a text file, read once at start and saved on every change.
    /// </summary>
    class Config
    {
        Hashtable values = new Hashtable();
        String file;
        public Config(String file)
        {
            this.file = file;
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] kv = line.Split(new char[] { '=' }, 2); // the value may hold '=' itself
                    if (kv.Length == 2)
                        values[kv[0]] = kv[1];
                }
        }
        public string GetValue(string key)
        {
            return (values[key] as string) ?? ""; // "" while unset
        }
        public void SetValue(string key, string value)
        {
            values[key] = value;
            ArrayList lines = new ArrayList();
            foreach (DictionaryEntry e in values)
                lines.Add(e.Key + "=" + e.Value);
            File.WriteAllLines(file, (string[])lines.ToArray(typeof(string)));
        }
    }
}
