/*
 * Pairs a folder prefix (Value) with a key and turns a full path under that prefix into a
 * VFS-relative path under the key.
 */
using PsfTooling.UserControlComponents;
using System.Windows;

namespace PsfTooling.Windows
{
    public class FolderMap
    {
        public string Key {  get; set; }
        public string Value { get; set; }
        public FolderMap(string key, string value) {
            Key = key;
            Value = value;
        }
        /// <summary>
        /// The prefix is removed by length alone, so fullvalue must be at least as long as Value;
        /// for example, Key "X", Value "C:\A\" and fullvalue "C:\A\b" give "VFS\X\b".
        /// </summary>
        public string MapValueToRelativeKeyPath(string fullvalue)
        {
            if (Key.EndsWith("\\") || fullvalue.StartsWith("\\")) return "VFS\\" + Key + fullvalue.Substring(Value.Length);
            return "VFS\\" + Key + "\\" + fullvalue.Substring(Value.Length);
        }
    }
}
