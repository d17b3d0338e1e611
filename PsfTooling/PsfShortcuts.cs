/*
 * Groups the four forms one shortcut can take in a package, Existing, Modified, Added and Removed,
 * together with the fixup choices applied to it, and turns them into values for WPF display. The
 * shortcut's state comes from which slots are filled: IsDuplicate, IsModified, IsNew and IsRemoved
 * each test a pair of slots. The ultimate target is read from Existing when it is present, with a
 * System-to-SysWOW64 fallback for missing files, and otherwise from PsfUltimateTarget. The folder,
 * exe and bare-name helpers all derive from that target, and the script summaries check Existing
 * before Modified.
 */
using PsfTooling.UserControlComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PsfTooling
{
    public class PsfShortcuts
    {
        public PsfShortcut Existing { get; set; } //usually shortcut files in system folders we are not directly fixing
        public PsfShortcut Modified { get; set; } //usually shortcut files in the package we are modifying
        public PsfShortcut Added { get; set; }    //new shortcuts we are adding
        public PsfShortcut Removed { get; set; }  //usually shortcut files in the package we are removing
        /// <summary>
        /// Returns the FullName of the first non-null slot, in the order Existing, Modified, Added,
        /// Removed, or an empty string when all four are null.
        /// </summary>
        public string ShortcutSourceName
        {
            get
            {
                if (Existing != null) return Existing.FullName;
                else if (Modified != null) return Modified.FullName;
                else if (Added != null) return Added.FullName;
                else if (Removed != null) return Removed.FullName;
                else return "";
            }
        }
        public bool IsProcessedIntoActionList { get; set; } = false;

        /// <summary>
        /// Used as the target only when Existing is null. See GetUltimateTargetFullPath.
        /// </summary>
        public string PsfUltimateTarget { get; set; }    //If not in Existing, the modified shortcut the user picked.
        public string PsfUltimateArguments { get; set; } //asbove if argument, but not yet applied
        public string PsfComponentTargetDir { get; set; }     // the first shortcut's folder

        public Psf_Configs PsfConfigs { get; set; } = new Psf_Configs();

        /// <summary>
        /// As elsewhere, a bool? counts as on only when it equals true, and null hides its section.
        /// </summary>
        public bool? UsePsfLaunch { get; set; }
        public bool? ForceCwdToTargetFolder { get; set; }
        public bool? LauncherWaitForDebug { get; set; } = false;

        public bool? InjectTrace { get; set; }
        /// <summary>
        /// ETW tracing starts selected, while InjectTrace itself starts null.
        /// </summary>
        public bool? TraceUsesEtw { get; set; } = true;

        public bool? InjectMonitor { get; set; }
        public bool? InjectFileRedirection { get; set; }
        public bool? InjectDynamicLibrary { get; set; } = false;
        public bool? InjectRegLegacy { get; set; } = false;
        public List<RegLegacyItem> RegLegacyItems { get; set; } = new List<RegLegacyItem>();
        public bool? InjectEnvVarFixup { get; set; } = false;
        public bool? EnvVar_IsReadOnly { get; set; } = false;
        public bool? InjectWaitForDebugger { get; set; } = false;

        /// <summary>
        /// Drives IsIconVisibility only. Get_ICON_Tooltip does not read it.
        /// </summary>
        public bool? InjectIconIntoLauncher { get; set; } = false;

        public PsfShortcuts()
        {
            IsProcessedIntoActionList = false;
        }

        public bool IsDuplicate
        {
            get
            {
                // A duplicate is an existing shortcut that is also being added. Modified and
                // Removed play no part in this check.
                if (Existing != null)
                {
                    if (Added != null) return true;
                }
                return false;
            }
        }
        public bool IsModified
        {
            get
            {
                // Needs both Existing and Modified. A Modified entry with no Existing does not
                // count as modified.
                if (Existing != null)
                {
                    if (Modified != null) return true;
                }
                return false;
            }
        }
        public bool IsNew
        {
            get
            {
                // New means Added with no Existing. Added alongside Existing is classed by
                // IsDuplicate instead.
                if (Existing == null)
                {
                    if (Added != null) return true;
                }
                return false;
            }
        }
        public bool IsRemoved
        {
            get
            {
                // Removed counts only when Existing is null. A shortcut with just Existing and
                // Removed set matches none of the four state checks.
                if (Existing == null)
                    if (Removed != null) return true;
                return false;
            }
        }

        /// <summary>
        /// These values feed Get_FRF_Tooltip. IsFrfVisibility depends only on
        /// InjectFileRedirection.
        /// </summary>
        public bool? FRF_IsExclusion { get; set; }
        public bool? FRF_IsAllKnownFolders { get; set; }
        public bool? FRF_IsAppDataRoaming { get; set; }
        public bool? FRF_IsAppDataLocal { get; set; }
        public bool? FRF_IsGeneral { get; set; }
        public string FRF_base { get; set; }
        public string FRF_pattern { get; set; }
        public string FRF_redirectTargetBase { get; set; }
        public bool? FRF_IsReadOnly { get; set; }


        public string Get_FRF_Tooltip
        {
            get
            {
                // Each of the three mode flags that is true adds its own "Mode:" line, and the
                // copy-on-reference line is appended regardless of the flags. Example: with
                // FRF_IsReadOnly false, the text ends with "Retarget Type: " and nothing after it.
                string Results = "Inject FileRedirectionFixup\n";
                Results += "Base: " + FRF_base + "\n";
                Results += "Pattern: " + FRF_pattern + "\n";
                // FRF_IsAllKnownFolders and FRF_IsGeneral do not affect the text. Only the three
                // flags checked here add mode lines.
                if (FRF_IsExclusion == true)
                {
                    Results += "Mode: AddExclusion\n";
                }
                if (FRF_IsAppDataRoaming == true)
                {
                    Results += "Mode: Add RoamingAppdata\n";
                }
                if (FRF_IsAppDataLocal == true)
                {
                    Results += "Mode: Add LocalAppdata\n";
                }
                Results += "Mode: Copy-on-reference\n";
                Results += "RedirectBase: " + FRF_redirectTargetBase + "\n";
                Results += "Retarget Type: ";
                if (FRF_IsReadOnly == true)
                {
                    Results += " Copies are ReadOnly";
                }
                return Results;
            }

        }

        public string Get_DynDll_Tooltip
        {
            get
            {
                string Results = "Inject DynamicLibraryFixup\n";
                // Nullable bool ToString gives "True" or "False", or an empty string when the
                // value is null, so the second line can be blank.
                Results += InjectDynamicLibrary.ToString() + "\n";
                return Results;
            }
        }
        public string Get_RegLegacy_Tooltip
        {
            get
            {
                string Results = "Inject RegLegacyFixups\n";
                Results += InjectRegLegacy.ToString() + "\n";
                return Results;
            }
        }
        public string Get_EnvVar_Tooltip
        {
            get
            {
                string Results = "Inject EnvVarFixup\n";
                Results += InjectEnvVarFixup.ToString() + "\n";
                return Results;
            }
        }
        public string Get_WaitForDebugger_Tooltip
        {
            get
            {
                string Results = "Inject WaitForDebuggerFixup\n";
                Results += InjectWaitForDebugger.ToString() + "\n";
                return Results;
            }
        }
        
        public string Get_ICON_Tooltip
        {
            get
            {
                // Fixed text that does not read InjectIconIntoLauncher.
                return "PsfLauncher is injected with an icon.";
            }

        }

        public string Get_StartScriptVisibility
        {
            get
            {
                // Despite the name, this returns tooltip text, not a Visibility. Existing wins
                // when it has a start script, Modified is consulted only otherwise, and the result
                // is empty when neither qualifies. Example: an Existing with InjectScripts true
                // and Inject_StartScript null falls through to Modified, because null is not true.
                string Result = "";
                if ((Existing != null && Existing.InjectScripts == true && Existing.Inject_StartScript == true))
                {
                    Result = "Has a StartScript Configured\n";
                    Result += Existing.StartScript_ScriptPath + " " + Existing.StartScript_scriptArguments;
                }
                else
                {
                    if (Modified != null && Modified.InjectScripts == true && Modified.Inject_StartScript == true)
                    {
                        Result = "Has a StartScript Configured\n";
                        Result += Modified.StartScript_ScriptPath + " " + Modified.StartScript_scriptArguments;
                    }
                }
                    return Result;
            }

        }

        public string Get_EndScriptVisibility
        {
            get
            {
                string Result = "";
                // Follows the same pattern as Get_StartScriptVisibility using the end-script
                // fields, with Existing taking priority over Modified.
                if ((Existing != null && Existing.InjectScripts == true && Existing.Inject_EndScript == true))
                {
                    Result = "Has an EndScript Configured\n";
                    Result += Existing.EndScript_ScriptPath + " " + Existing.EndScript_scriptArguments;
                }
                else
                {
                    if (Modified != null && Modified.InjectScripts == true && Modified.Inject_EndScript == true)
                    {
                        Result = "Has an EndScript Configured\n";
                        Result += Modified.EndScript_ScriptPath + " " + Modified.EndScript_scriptArguments;
                    }
                }
                return Result;
            }

        }

        public Visibility IsExistingVisible
        {
            get
            {
                // The four slot visibilities are independent, so several can show at once, such as
                // Existing and Modified for a modified shortcut.
                if (Existing != null) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsModifiedVisible
        {
            get
            {
                if (Modified != null) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsAddedVisible
        {
            get
            {
                if (Added != null) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility IsRemovedVisible
        {
            get
            {
                if (Removed != null) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility IsLaunchVisibility
        {
            get
            {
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
                if (InjectEnvVarFixup == true) return Visibility.Visible;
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

        public Visibility IsIconVisibility
        {
            get
            {
                if (InjectIconIntoLauncher == true) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }


        public Visibility IsScriptsVisibility
        {
            get
            {
                // Visible when either Existing or Modified has InjectScripts exactly true. The
                // start and end script choices are not checked here.
                if ((Existing != null && Existing.InjectScripts == true) ||
                    (Modified != null && Modified.InjectScripts == true)) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Like IsEndScriptVisibility, shown only when a start script is injected.
        /// </summary>
        public Visibility IsStartScriptVisibility
        {
            // Unlike the text property, either slot qualifying is enough, so Modified can make
            // this Visible even when Existing has scripts turned off.
            get
            {
                if ((Existing != null && Existing.InjectScripts == true && Existing.Inject_StartScript == true) ||
                    (Modified != null && Modified.InjectScripts == true && Modified.Inject_StartScript == true)) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility IsEndScriptVisibility
        {
            get
            {
                if ((Existing != null && Existing.InjectScripts == true && Existing.Inject_EndScript == true) ||
                    (Modified != null && Modified.InjectScripts == true && Modified.Inject_EndScript == true)) return Visibility.Visible;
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


        public string GetUltimateTargetFullPath
        {
            get
            {
                if (Existing != null)
                {
                    // When Existing is present, PsfUltimateTarget is ignored, even if it is set.
                    string possActual = Existing.TargetPath;
                    //Sometimes the shortcuts are set to ...SysWow64 and the OS redirects them
                    //The file directory check will fail if it doesn't exist, so let's correct the target
                    if (!System.IO.File.Exists(possActual))
                    {
                        // The prefix test ignores case and also requires something after the
                        // System folder path, so the bare folder path itself is not remapped.
                        if (possActual.ToUpper().StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System).ToUpper()) &&
                            possActual.Length > Environment.GetFolderPath(Environment.SpecialFolder.System).Length)
                        {
                            //let's try the system32 folder
                            //possActual gets set to ...?system32?...
                            //We need to assume for now the user was going towards Sys64 or we do nothing. There is a limit in that some apps clear these shortcuts out and compile two versions (one 64 one 32)
                            // So if a shortcut points to c:\windows\system32\xyz.exe and it doesn't exist, we 
                            // should try if filedirectrory exists for c:\windows\syswow64\xyz.exe.

                            string system32_copy = @"C:\Windows\SysWOW64" + possActual.Substring(Environment.GetFolderPath(Environment.SpecialFolder.System).Length);
                            // Example: a missing "C:\Windows\System32\app.exe", where the System
                            // folder is "C:\Windows\System32", is retried as
                            // "C:\Windows\SysWOW64\app.exe". That path replaces the original only
                            // if the file exists there.
                            if (System.IO.File.Exists(system32_copy))
                            {
                                possActual = system32_copy;
                            }
                        }
                    }

                    // When neither location has the file, the original missing path is still
                    // returned, so callers cannot assume it exists.
                    return possActual;
                }
                else return PsfUltimateTarget;
            }

        }
        public string GetUltimateTargetFolder
        {
            get
            {
                string test = GetUltimateTargetFullPath;
                // Null passes through unchanged. Example: "C:\App\bin\tool.exe" gives
                // "C:\App\bin".
                if (test != null)
                {
                    if (test.Contains('\\'))
                        return test.Substring(0, test.LastIndexOf('\\'));
                    else
                        return test;
                }
                else return test;
            }
        }
        public string GetUltimateTargetExe
        {
            get
            {
                string test = GetUltimateTargetFullPath;
                if (test != null)
                {
                    // Example: "C:\App\bin\tool.exe" gives "tool.exe". A value with no backslash
                    // is returned as is.
                    if (test.Contains('\\'))
                        return test.Substring(test.LastIndexOf('\\') + 1);
                    else
                        return test;
                }
                else return test;
            }
        }

        public string GetUlimateTargetJustName
        {
            get
            {
                string test = GetUltimateTargetExe;
                // Cuts at the last dot, so "tool.v2.exe" becomes "tool.v2", and a name without a
                // dot is kept whole.
                if (test != null) if (test.Contains('.')) return test.Substring(0, test.LastIndexOf('.'));
                return test;
            }
        }

        public string GetStopOnScriptError
        {
            get
            {
                // Gives lowercase text, and either Existing or Modified being exactly true is
                // enough to return "true".
                if ((Existing != null && Existing.StopOnScriptError == true) ||
                    (Modified != null && Modified.StopOnScriptError == true)) return "true";
                return "false";
            }
        }

 

    }



}
