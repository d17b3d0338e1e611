/*
 * Holds the fixup settings for one executable path and exposes them to WPF bindings. Each nullable
 * Inject or Use flag drives a matching Visibility property that is Visible only when the flag is
 * exactly true, so null and false both collapse the section. The path helpers split
 * ExeFilePathName at its last backslash to give the folder, the file name, and the name without
 * ".exe". Added and Deleted choose the action label, and IsProcessedIntoActionList hides the item
 * once it has been processed.
 */
using PsfTooling.UserControlComponents;
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling
{
    public class PsfExe
    {
        /// <summary>
        /// Can be a full path or a bare name. The Get* path helpers below all derive from this
        /// value and return a value with no backslash unchanged.
        /// </summary>
        public string ExeFilePathName { get; set; }
        /// <summary>
        /// GetAddDel checks Added before Deleted, so if both are true the label is "Add Fixups".
        /// </summary>
        public bool Added { get; set; } = false;
        public bool Deleted { get; set; } = false;

        public Psf_Configs PsfConfigs { get; set; } = new Psf_Configs();

        public List<RegLegacyItem> RegLegacyItems { get; set; } = new List<RegLegacyItem>();
        /// <summary>
        /// Each nullable flag here counts as on only when it equals true. Null means unset and
        /// hides its section, just as false does.
        /// </summary>
        public bool? UsePsfLaunch { get; set; }

        public bool? InjectTrace { get; set; }
        public bool? TraceUsesETW { get; set; }

        public bool? InjectMonitor { get; set; }
        public bool? InjectFileRedirection { get; set; }
        public bool? InjectDynamicLibrary { get; set; }
        public bool? InjectRegLegacy { get; set; }
        public bool? InjectEnvVar { get; set; }
        public bool? EnvVarIsReadOnly { get; set; }
        public bool? InjectWaitForDebugger { get; set; }


        /// <summary>
        /// IsFrfVisibility depends only on InjectFileRedirection, not on any of these FRF_* values.
        /// </summary>
        public bool? FRF_IsExclusion { get; set; }
        public bool? FRF_IsAppDataRoaming { get; set; }
        public bool? FRF_IsAppDataLocal { get; set; }
        public bool? FRF_IsGeneral { get; set; }
        public string FRF_base { get; set; }
        public string FRF_pattern { get; set; }
        public string FRF_redirectTargetBase { get; set; }
        public bool? FRF_IsReadOnly { get; set; }


        public bool IsProcessedIntoActionList { get; set; }

        /// <summary>
        /// New entries start as not yet processed, so IsNotProcessedIntoActionVisibility shows them
        /// until the flag is set.
        /// </summary>
        public PsfExe(string filename) 
        {
            ExeFilePathName = filename;
            IsProcessedIntoActionList = false;
        }

        public Visibility IsLaunchVisibility
        {
            get
            {
                // Comparing a bool? with true yields false for null, so an unset flag collapses
                // the element.
                if (UsePsfLaunch == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsTraceVisibility
        {
            get
            {
                if (InjectTrace == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsMonitorVisibility
        {
            get
            {
                if (InjectMonitor == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsFrfVisibility
        {
            get
            {
                if (InjectFileRedirection == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsDynDllVisibility
        {
            get
            {
                if (InjectDynamicLibrary == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsRegLegacyVisibility
        {
            get
            {
                if (InjectRegLegacy == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsEnvVarVisibility
        {
            get
            {
                if (InjectEnvVar == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsWaitForDebuggerVisibility
        {
            get
            {
                if (InjectWaitForDebugger == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsNotProcessedIntoActionVisibility
        {
            get
            {
                if (!IsProcessedIntoActionList) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }


        public string GetExePathFolder
        {
            get
            {
                // Example: "C:\App\bin\tool.exe" gives "C:\App\bin". Substring stops before
                // LastIndexOf, so the trailing backslash is dropped.
                if (ExeFilePathName != null && ExeFilePathName.Contains("\\"))
                {
                    return ExeFilePathName.Substring(0, ExeFilePathName.LastIndexOf("\\"));
                }
                else return ExeFilePathName;
            }
        }
        public string GetExeJustFilename
        {
            get
            {
                if (ExeFilePathName != null && ExeFilePathName.Contains("\\"))
                {
                    // Example: "C:\App\bin\tool.exe" gives "tool.exe". The +1 skips the backslash
                    // itself.
                    return ExeFilePathName.Substring(ExeFilePathName.LastIndexOf("\\") + 1);
                }
                return ExeFilePathName;
            }
        }
        public string GetExeJustFilenameNoExe
        {
            get
            {
                string s = ExeFilePathName;
                if (ExeFilePathName != null && ExeFilePathName.Contains("\\"))
                {
                    s = ExeFilePathName.Substring(ExeFilePathName.LastIndexOf("\\") + 1);
                }
                
                // The extension check ignores case, so "TOOL.EXE" becomes "TOOL". Other extensions
                // such as ".dll" are kept.
                if (s.ToLower().EndsWith(".exe")) s = s.Substring(0, s.Length - 4);
                return s;
            }
        }
        public string GetAddDel
        {
            get
            {
                // When neither flag is set, a single space is returned rather than an empty
                // string.
                if (Added) return "Add Fixups";
                else if (Deleted) return "Remove Exe";
                else return " ";
            }
        }



    }
}
