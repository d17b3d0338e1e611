using PsfTooling.Windows;
using System;
using System.Collections.Generic;

namespace PsfTooling
{
    /// <summary>
    /// A Windows path, file or folder, that the Convert methods rewrite in place, so every
    /// variable referring to the same object sees the change. Folders are held without a trailing
    /// backslash, e.g. "VFS\ProgramFilesX64\App".
    /// </summary>
    public class cFileName
    {
        private string FullName;

        /// <summary>
        /// Known folders tried in order, the first match wins: a folder comes before its parent
        /// (System32 and SysWOW64 before Windows, Common Files before Program Files). Each value
        /// ends with a backslash, so "C:\Program Files\" does not match "C:\Program Files (x86)".
        /// </summary>
        private static readonly List<FolderMap> VFSFolderMapping = InitializeVFSFolderMappings();

        public cFileName(string path)
        {
            FullName = path;
        }

        private static List<FolderMap> InitializeVFSFolderMappings()
        {
            List<FolderMap> maps = new List<FolderMap>();
            AddMap(maps, "SystemX86", Environment.SpecialFolder.SystemX86);
            AddMap(maps, "SystemX64", Environment.SpecialFolder.System);
            AddMap(maps, "Windows", Environment.SpecialFolder.Windows);
            AddMap(maps, "ProgramFilesCommonX86", Environment.SpecialFolder.CommonProgramFilesX86);
            AddMap(maps, "ProgramFilesX86", Environment.SpecialFolder.ProgramFilesX86);
            // A 32-bit process is given the x86 folders for these two, so they are mapped only in
            // a 64-bit one.
            if (Environment.Is64BitProcess)
            {
                AddMap(maps, "ProgramFilesCommonX64", Environment.SpecialFolder.CommonProgramFiles);
                AddMap(maps, "ProgramFilesX64", Environment.SpecialFolder.ProgramFiles);
            }
            AddMap(maps, "Local AppData", Environment.SpecialFolder.LocalApplicationData);
            AddMap(maps, "AppData", Environment.SpecialFolder.ApplicationData);
            AddMap(maps, "Common AppData", Environment.SpecialFolder.CommonApplicationData);
            return maps;
        }

        private static void AddMap(List<FolderMap> maps, string key, Environment.SpecialFolder folder)
        {
            // An unavailable folder comes back empty; it would match every path, so it is left out.
            string path = Environment.GetFolderPath(folder);
            if (path.Length > 0) maps.Add(new FolderMap(key, path.TrimEnd('\\') + "\\"));
        }

        /// <summary>
        /// Strips root, ignoring case, e.g. "C:\PVAD\App\a.exe" with root "C:\PVAD" or "C:\PVAD\"
        /// gives "App\a.exe", and root itself gives "". A path outside root is left unchanged.
        /// </summary>
        public void ConvertToRelative(string root)
        {
            if (FullName == null || string.IsNullOrEmpty(root)) return;
            string rootWithBackslash = root.TrimEnd('\\') + "\\";
            string probe = FullName.TrimEnd('\\') + "\\";
            if (probe.StartsWith(rootWithBackslash, StringComparison.OrdinalIgnoreCase))
                FullName = probe.Substring(rootWithBackslash.Length).TrimEnd('\\');
        }

        /// <summary>
        /// Replaces a known folder with its VFS folder, ignoring case, e.g.
        /// "C:\Program Files\App\a.exe" gives "VFS\ProgramFilesX64\App\a.exe" and "C:\Windows"
        /// gives "VFS\Windows". A path under no known folder, or already converted, is left
        /// unchanged.
        /// </summary>
        public void ConvertToVFS()
        {
            if (FullName == null) return;
            string probe = FullName.TrimEnd('\\') + "\\";
            foreach (FolderMap fm in VFSFolderMapping)
            {
                if (probe.StartsWith(fm.Value, StringComparison.OrdinalIgnoreCase))
                {
                    FullName = fm.MapValueToRelativeKeyPath(probe).TrimEnd('\\');
                    return;
                }
            }
        }

        /// <summary>
        /// The whole path as it now stands; null when constructed from null.
        /// </summary>
        public string GetFullName()
        {
            return FullName;
        }

        /// <summary>
        /// The part after the last backslash, e.g. "a.exe"; the whole path if it has none.
        /// </summary>
        public string GetNameExt()
        {
            string name = FullName ?? "";
            return name.Substring(name.LastIndexOf('\\') + 1);
        }

        /// <summary>
        /// The name without its last extension, e.g. "PsfLaunchX2" from "C:\App\PsfLaunchX2.exe".
        /// </summary>
        public string GetNameNoExt()
        {
            string name = GetNameExt();
            int dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }

        /// <summary>
        /// The extension without the dot and in its own case, e.g. "exe"; "" when there is none.
        /// </summary>
        public string GetExt()
        {
            string name = GetNameExt();
            int dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot + 1);
        }

        /// <summary>
        /// Everything before the last backslash, e.g. "VFS\ProgramFilesX64\App" from
        /// "VFS\ProgramFilesX64\App\a.exe"; "" when there is no backslash.
        /// </summary>
        public string GetParent()
        {
            string name = FullName ?? "";
            int slash = name.LastIndexOf('\\');
            return slash < 0 ? "" : name.Substring(0, slash);
        }
    }
}
