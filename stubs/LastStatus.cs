// Stand-in for the utilities library's status keeping: KeyPair and LastStatus.
using System.Collections.Generic;
using System.IO;

namespace utilities
{
    public class KeyPair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// keeps the last key parameters of each status event by its name
    /// </summary>
    public class LastStatus
    {
        private readonly Dictionary<string, List<KeyPair>> _last = new Dictionary<string, List<KeyPair>>();

        /// <summary>
        /// true when keys hold the same keys and values, in order, as those last kept under name;
        /// otherwise keeps these and answers false
        /// </summary>
        public bool IsSameAsLastStatus(string name, List<KeyPair> keys)
        {
            List<KeyPair> last;
            if (_last.TryGetValue(name, out last) && last.Count == keys.Count)
            {
                bool same = true;
                for (int i = 0; i < keys.Count && same; i++)
                {
                    same = last[i].Key == keys[i].Key && last[i].Value == keys[i].Value;
                }
                if (same)
                {
                    return true;
                }
            }
            _last[name] = keys.ConvertAll(k => new KeyPair { Key = k.Key, Value = k.Value });
            return false;
        }

        /// <summary>
        /// reads kept statuses, one a line: the name, then key=value pairs, tab-separated
        /// </summary>
        public void load(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                if (string.IsNullOrWhiteSpace(parts[0]))
                {
                    continue;
                }
                List<KeyPair> keys = new List<KeyPair>();
                for (int i = 1; i < parts.Length; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    if (eq > 0)
                    {
                        keys.Add(new KeyPair { Key = parts[i].Substring(0, eq), Value = parts[i].Substring(eq + 1) });
                    }
                }
                _last[parts[0]] = keys;
            }
        }
    }
}
