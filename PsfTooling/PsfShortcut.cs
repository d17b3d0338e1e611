/*
 * Represents one shortcut or a plain target path. The path constructor loads .lnk properties
 * through COM automation, while any other path becomes the target directly. The start and end
 * script settings carry defaults, such as running inside the virtual environment. ShortcutName
 * edits only the last path segment of FullName, and DisplayArguments hides the raw arguments when
 * they are flagged for migration.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PsfTooling
{
    public class PsfShortcut
    {
        public string FullName { get; set; }

        public string ShortcutName
        {
            get
            {
                // Example: FullName "C:\Menu\App.lnk" gives "App.lnk". A name with no backslash is
                // returned whole.
                if (FullName != null && FullName.Contains('\\'))
                {
                    return FullName.Substring(FullName.LastIndexOf('\\') + 1);
                }
                else
                {
                    return FullName;
                }
            }

            set
            {
                if (FullName != null && FullName.Contains('\\'))
                {
                    // Keeps the folder part with its trailing backslash, so setting "New.lnk" on
                    // "C:\Menu\App.lnk" yields "C:\Menu\New.lnk".
                    FullName = FullName.Substring(0, FullName.LastIndexOf('\\') + 1) + value;
                }
                else
                {
                    FullName = value;
                }
            }
        }

        public string Description { get; set; }
        public string Arguments { get; set; }

        public string DisplayArguments
        {
            get
            {
                // When migration is flagged, the placeholder text is shown in place of Arguments,
                // whatever Arguments holds.
                if (ArgumentsWillBeMigrated)
                    return " (Arguments will be migrated to config.json) ";
                else
                    return Arguments;
            }
        }
        public string Hotkey { get; set; }
        public string IconLocation { get; set; }
        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string WorkingDirectory { get; set; }

        public bool? StopOnScriptError { get; set; } = null;
        public bool? ExecuteScriptByPassMode { get; set; } = null;

        public bool? Inject_StartScript { get; set; } = null;
        public bool? Inject_EndScript { get; set; } = null;

        public bool? LauncherWaitForDebug { get; set; } = false;
        public bool? InjectScripts { get; set; } = false;

        public bool? StartScript_Wait { get; set; } = false;
        public bool? StartScript_RunOnce { get; set; } = false;
        public uint StartScript_Timeout { get; set; } = 300000;  //5 minutes to start
        public bool? StartScript_ShowWindow { get; set; } = false;
        public string StartScript_ScriptPath { get; set; } = "";
        public string StartScript_scriptArguments { get; set; } = "";
        public bool? StartScript_RunInVirtualEnvironment { get; set; } = true;

        public bool? EndScript_RunOnce { get; set; } = false;
        public bool? EndScript_ShowWindow { get; set; } = false;
        public string EndScript_ScriptPath { get; set; } = "";
        public string EndScript_scriptArguments { get; set; } = "";
        public bool? EndScript_RunInVirtualEnvironment { get; set; } = true;


        public bool ArgumentsWillBeMigrated { get; set; }

        public PsfShortcut()
        {
            ArgumentsWillBeMigrated = false;
        }
        public PsfShortcut(string shortcutPath)
        {
            ArgumentsWillBeMigrated = false;
            // An exception stops loading at the step that threw it. FullName is set first so it is
            // kept, while the fields after the failing step stay at their defaults.
            try
            {
                FullName = shortcutPath;
                // ToUpper makes the extension test case-insensitive, so ".lnk" and ".LNK" both
                // load link data.
                if (shortcutPath.ToUpper().EndsWith(".LNK"))
                {
                    // The object is created from its class ID and called through dynamic, so
                    // CreateShortcut is resolved at run time. The result is cast to IWshShortcut
                    // to read its fields, and since Save is never called the file is only read.
                    dynamic shellApplication = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                    IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shellApplication.CreateShortcut(shortcutPath);

                    Arguments = link.Arguments;
                    Description = link.Description;
                    Hotkey = link.Hotkey;
                    IconLocation = link.IconLocation;
                    TargetPath = link.TargetPath;
                    WindowStyle = link.WindowStyle;
                    WorkingDirectory = link.WorkingDirectory;
                }
                else
                {
                    // A non-.lnk path, such as an exe, becomes its own target, and the other link
                    // fields stay unset.
                    TargetPath = shortcutPath;
                }
            }
            catch { }

        }
    }
}
