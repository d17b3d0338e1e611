/*
 * Shared, stateless helpers: regex checking with matching control styling, loading .lnk and .url
 * shortcut files through the Windows Script Host COM object, registry lookups for default icons,
 * and small string rewrites for DLL names, script paths and backslashes. The public icon lookups
 * search HKCU before HKLM, both through the 64-bit registry view.
 */
using IWshRuntimeLibrary;
using Microsoft.Win32;
using PsfTooling.UserControlComponents;
using PsfTooling.Windows;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PsfTooling
{
    public static class Statics
    {

        /// <summary>
        /// Only checks that the pattern compiles under ECMAScript rules and can run against one
        /// sample path; the matches are never used. Any exception, including one from a null
        /// pattern, gives false.
        /// </summary>
        public static bool IsValidRegEx(string pattern)
        {
            try
            {
                Regex r = new Regex(pattern, RegexOptions.ECMAScript);
                var matches = r.Matches("C:\\some text.fileext");

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each good variant resets exactly the properties its bad variant changes, so either one
        /// can be applied over the other.
        /// </summary>
        public static void SetUI_BadRegEx(TextBox tb)
        {
            tb.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0xE0, 0xE0));
            tb.FontWeight = FontWeights.SemiBold;
        }
        public static void SetUI_GoodRegEx(TextBox tb)
        {
            tb.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            tb.FontWeight = FontWeights.Normal;
        }
        public static void SetUI_BadRegEx(Label lab)
        {
            lab.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC0, 0, 0));
        }
        public static void SetUI_GoodRegEx(Label lab)
        {
            lab.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
        }

        /// <summary>
        /// WshShell.CreateShortcut returns a shortcut object loaded from the file at path if that
        /// file exists; nothing is written unless Save is called on the result.
        /// </summary>
        public static IWshShortcut ReadShortcutFile(string path)
        {
            WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshShortcut lnkShortcut = (IWshShortcut)shell.CreateShortcut(path);
            return lnkShortcut;
        }
        public static IWshURLShortcut ReadUrlFile(string path)
        {
            WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshURLShortcut urlShortcut = (IWshURLShortcut)shell.CreateShortcut(path);
            return urlShortcut;
        }

        /// <summary>
        /// Uses the InternetShortcut DefaultIcon key from HKCU, or from HKLM only when HKCU has no
        /// such key, and returns that key's default value. If neither key exists or a registry call
        /// throws, the result is "".
        /// </summary>
        public static string GetDefaultBrowserIcon()
        {
            try
            {
                RegistryKey registryKey;
                RegistryKey cuUrlDefIconKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                registryKey = cuUrlDefIconKey.OpenSubKey(@"Software\Classes\InternetShortcut\DefaultIcon");
                if (registryKey == null)
                {
                    RegistryKey lmUrlDefIconKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    registryKey = lmUrlDefIconKey.OpenSubKey(@"Software\Classes\InternetShortcut\DefaultIcon");
                }
                if (registryKey != null)
                {
                    // Disposes whichever of the two subkeys was found.
                    using (registryKey)
                    {
                        string def = (string)registryKey.GetValue("");
                        return def;
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Example: for ".txt", a null or empty result from HKCU makes the same search run in HKLM,
        /// and a null result from HKLM is turned into "".
        /// </summary>
        public static string GetDefaultIconForExt(String dotExt)
        {

            string location = null;
            RegistryKey registryKey;
            RegistryKey userSettingsBase = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

            // First look in HKCU
            location = GetDefaultIconForExt(userSettingsBase, dotExt);

            // Poorly formatted uwp manifests like python put HKLM\Software\Classes defaulticon assignments only.
            if (location == null || location.Length == 0)
            {
                RegistryKey machineSettingsBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                location = GetDefaultIconForExt(machineSettingsBase, dotExt);
            }

            if (location == null) location = "";

            return location;
        }

        /// <summary>
        /// Stops at the first hit, in this order: a DefaultIcon value on the extension key, then
        /// the default value of its DefaultIcon subkey, then the same two checks on the key named
        /// by the extension's default value. Finding nothing, or any registry exception, gives
        /// null.
        /// </summary>
        internal static string GetDefaultIconForExt(RegistryKey baseKey, String dotExt)
        {
            
            string location = null;
            try
            {
                using RegistryKey ext_testKey = baseKey.OpenSubKey(@"Software\Classes\" + dotExt);
                if (ext_testKey != null)
                {
                    // Value names are compared without regard to case. A DefaultIcon value, or the
                    // default value of a DefaultIcon subkey, on the extension key wins before its
                    // ProgID is consulted.
                    foreach (string n in ext_testKey.GetValueNames())
                    {
                        if (n.ToLower().Equals("defaulticon")) // Exists or it doesn't, case insensitive.
                        {
                            return (String)ext_testKey.GetValue("DefaultIcon"); // whoops, we grab the icon, or we grab nothing, and the data is returned prior to looking at progids
                        }
                    }
                    using RegistryKey ext_iconKey = ext_testKey.OpenSubKey("DefaultIcon");
                    if (ext_iconKey != null && ext_iconKey.GetValue("") != null) return (String)ext_iconKey.GetValue("");

                    // The extension key's default value names the ProgID whose key is searched
                    // next.
                    string ext_targetProgId = (string)ext_testKey.GetValue("");
                    // if extension mismatches with PID, we will see the USERCHOICE entry compare FileExt does not equal ProgId - but the others get ignored          
                    using RegistryKey pid_testKey = baseKey.OpenSubKey(@"Software\Classes\" + ext_targetProgId);
                    if (pid_testKey != null)
                    {
                        foreach (string n in pid_testKey.GetValueNames())
                        {
                            if (n.ToLower().Equals("defaulticon")) // Exists or it doesn't, case insensitive.
                            {
                                return (String)pid_testKey.GetValue("DefaultIcon");
                            }
                        }                           
                        using RegistryKey pid_iconKey = pid_testKey.OpenSubKey("DefaultIcon");
                        // Unlike the extension branch, an existing DefaultIcon subkey here returns
                        // its default value even when that value is null.
                        if (pid_iconKey != null) return (String)pid_iconKey.GetValue("");
                    }
                }
            }
            catch { }

            return location;
        }

        /// <summary>
        /// Matches only these four exact casings: "fooX64.dll" becomes "foo.dll", while
        /// "fooX64.DLL" comes back unchanged.
        /// </summary>
        public static string RemoveXBitFromString(string inputString)
        {
            if (inputString.EndsWith("X64.dll")) return inputString.Replace("X64.dll", ".dll");
            else if (inputString.EndsWith("X86.dll")) return inputString.Replace("X86.dll", ".dll");
            else if (inputString.EndsWith("x64.dll")) return inputString.Replace("x64.dll", ".dll");
            else if (inputString.EndsWith("x86.dll")) return inputString.Replace("x86.dll", ".dll");
            else return inputString;
        }

        /// <summary>
        /// Takes the text from the first "c:\" through the first ".ps1", found case-insensitively
        /// but cut from the original string. Example: "-File C:\s\run.ps1 -x" gives "C:\s\run.ps1"
        /// (start 6, end 14, length 12). Returns null when either marker is missing or the ".ps1"
        /// comes first.
        /// </summary>
        public static string FindTargetPs1File(string arguments)
        {
            int startBegin = arguments.ToLower().IndexOf(@"c:\");
            int startEnd = arguments.ToLower().IndexOf(".ps1");
            if (startBegin != -1 && startEnd > startBegin)
            {
                return arguments.Substring(startBegin, startEnd - startBegin + 4);
            }
            return null;
        }

        /// <summary>
        /// Example: C:\a\b becomes C:\\a\\b.
        /// </summary>
        public static string DoubleUpBackslashes(string input)
        {
            return input.Replace(@"\", @"\\");
        }
    }
}
