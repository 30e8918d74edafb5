/*
 * An INI document held in memory: [Section] headers and Key=Value lines, loaded from text and
 * saved in windows-1251, as Power.ini and the key texts are kept. Section and key names compare
 * without regard to case, as in Windows INI files; sections and keys keep their file order.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace MSSQLDrvDotNet
{
    public class IniFile
    {
        /// <summary>
        /// Holds the sections in file order. Save writes them in this order, and GetSection returns
        /// the first one whose name matches without regard to case.
        /// </summary>
        private readonly ArrayList FSections = new ArrayList();

        public class IniSection
        {
            private readonly ArrayList FKeys = new ArrayList();

            public class IniKey
            {
                public string Name;
                public string Value = "";

                public IniKey(string AName)
                {
                    Name = AName;
                }
            }

            public string Name;

            public IniSection(string AName)
            {
                Name = AName;
            }

            public ICollection Keys { get => FKeys; }

            /// <summary>
            /// Searches the keys one by one. AddKey does not check for duplicates, so a second
            /// AddKey of the same name leaves the earlier key as the one found here.
            /// </summary>
            public IniKey GetKey(string AName)
            {
                foreach (IniKey k in FKeys)
                    if (string.Equals(k.Name, AName, StringComparison.OrdinalIgnoreCase))
                        return k;
                return null;
            }

            public IniKey AddKey(string AName)
            {
                IniKey k = new IniKey(AName);
                FKeys.Add(k);
                return k;
            }

            public void RemoveKey(IniKey AKey)
            {
                FKeys.Remove(AKey);
            }
        }

        /// <summary>
        /// Replaces all content. Sections are cleared first, then lines are split on CRLF or LF and
        /// trimmed. A repeated header, such as [Main] after [main], keeps filling the first
        /// section.
        /// </summary>
        public void Load(string AText)
        {
            FSections.Clear();
            IniSection section = null;
            foreach (string raw in AText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2);
                    section = GetSection(name) ?? AddSection(name);
                    continue;
                }
                int eq = line.IndexOf('=');
                // Drops lines before any header, blank lines, and lines where '=' is missing or
                // comes first, so "=x" is skipped.
                if (section == null || eq < 1)
                    continue;
                // Only the key is trimmed again, so "a = b" gives key "a" and value " b". A
                // repeated key keeps its first position and takes the last value.
                string key = line.Substring(0, eq).Trim();
                IniSection.IniKey k = section.GetKey(key) ?? section.AddKey(key);
                k.Value = line.Substring(eq + 1);
            }
        }

        /// <summary>
        /// Writes each section as its header, its keys and one blank line, all ending in CRLF, and
        /// overwrites the file at APath.
        /// </summary>
        public void Save(string APath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IniSection s in FSections)
            {
                sb.Append("[").Append(s.Name).Append("]\r\n");
                foreach (IniSection.IniKey k in s.Keys)
                    sb.Append(k.Name).Append("=").Append(k.Value).Append("\r\n");
                sb.Append("\r\n");
            }
            File.WriteAllText(APath, sb.ToString(), Encoding.GetEncoding("windows-1251"));
        }

        public IniSection GetSection(string AName)
        {
            foreach (IniSection s in FSections)
                if (string.Equals(s.Name, AName, StringComparison.OrdinalIgnoreCase))
                    return s;
            return null;
        }

        public IniSection AddSection(string AName)
        {
            IniSection s = new IniSection(AName);
            FSections.Add(s);
            return s;
        }

        public void RemoveSection(IniSection ASection)
        {
            FSections.Remove(ASection);
        }

        /// <summary>
        /// Returns an empty string both for a missing section or key and for an empty stored value.
        /// </summary>
        public string GetKeyValue(string ASection, string AKey)
        {
            IniSection.IniKey k = GetSection(ASection)?.GetKey(AKey);
            return k == null ? "" : k.Value;
        }
    }
}
