using System.Collections.Generic;
using System.IO;

namespace VidSettingEdit
{
    public static class IniFile
    {
        /// <summary>
        /// Reads the key=value lines of an .ini file; other lines are skipped and a missing file gives no entries.
        /// </summary>
        public static Dictionary<string, string> ReadIni(string path)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                return dict;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    dict[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }

            return dict;
        }
    }
}
