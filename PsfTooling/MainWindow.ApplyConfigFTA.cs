/*
 * Turns one shell verb of a file type association into JSON configuration entries for the package.
 * ApplyConfigFTA derives a launcher path from the verb's command folder and looks for an existing
 * process entry for the same target. It then either leaves the verb alone, reuses an existing
 * application, or adds a new one, asking the user first when the existing entry's settings or
 * arguments differ. A new application gets monitor and script settings, and an empty process list
 * also gets a launcher entry and a catch-all entry carrying the chosen fixups. SkipFtaWarning and
 * the RememberedLocation fields carry state between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PsfJson;
using PsfTooling.PeInfo;
using System.Diagnostics;
using System.Windows.Forms;
using HKEY = System.UInt32;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The method returns nothing: its results are verb.ReplacementCommand,
        /// verb.ReplacementDoesntNeedPsfDlls and the entries it adds to the shared config, which
        /// must be non-null. FtaType and index only shape the launcher file name. EnvVarlist may be
        /// null, in which case no environment variable fixup is written.
        /// </summary>
        private void ApplyConfigFTA(PsfShellVerb verb, string FtaType, int index, Psf_FTA item, List<Psf_EnvVar>? EnvVarlist)
        {
            Debug.WriteLine("PsfTooling: Start ApplyConfigFTA: " + item.DottedExt + " " + verb.Name);
            // An empty or missing PVAD text falls back to the system folder as the base that paths
            // are made relative to.
            string? PVAD2 = PVAD.Text;
            if (PVAD2 == null || PVAD2.Length == 0)
                PVAD2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            string OT, OT_Folder;
            // Quotes are dropped first so the folder is cut at the last backslash of the bare
            // path. The command must contain a backslash; otherwise LastIndexOf returns -1 and
            // Substring throws.
            OT = DropExternalQuotes(verb.Command);
            OT_Folder = OT.Substring(0, OT.LastIndexOf('\\'));
            string FC;
            // Example: a command "C:\App\app.exe" with FtaType "X" and index 2 gives folder
            // "C:\App" and launcher "C:\App\PsfLaunchX2.exe".
            FC = OT_Folder + "\\PsfLaunch" + FtaType + index.ToString() + ".exe";
            // Set before any decision is made; DoNothing sets it back to the original command, and
            // ReplaceUsingOld overwrites it only when a matching application is found.
            verb.ReplacementCommand = FC;
            // PsfLaunchFTA stays unconverted. Its full name becomes the new application's path,
            // and its name without extension is the source of the JSON id.
            cFileName PsfLaunchFTA = new cFileName(FC);
            cFileName FullPsfLaunchFTA = new cFileName(FC);
            if (item.PsfConfigs.UseVFSRef == false) FullPsfLaunchFTA.ConvertToRelative(PVAD2);
            else FullPsfLaunchFTA.ConvertToVFS();

            // The target and the working directory below are converted the same way, chosen by
            // UseVFSRef. When it is false, paths are made relative to PVAD2; otherwise they are
            // turned into VFS form. Their converted full names are what go into the JSON.
            cFileName Target = new cFileName(OT);
            if (item.PsfConfigs.UseVFSRef == false) Target.ConvertToRelative(PVAD2);
            else Target.ConvertToVFS();
            cFileName WorkingDirectory = new cFileName(OT_Folder);
            if (item.PsfConfigs.UseVFSRef == false) WorkingDirectory.ConvertToRelative(PVAD2);
            else WorkingDirectory.ConvertToVFS();
            // TargetExe is the target's name and extension passed through DetoxifyRegEx. It is
            // used only to look up an existing process entry by executable name.
            string TargetExe = DetoxifyRegEx(Target.GetNameExt());

            // This is the default decision. With no existing process entry for the target, the
            // code goes straight to adding a new application and never shows the dialog.
            VerbModification vm = VerbModification.NewReplacement;
            JConfig_Process? jcp = config!.FindProcessByExecutableName(TargetExe);
            if (jcp != null)
            {
                // Both checks must pass to reuse the existing entry. The argument check is given
                // the converted target name together with the verb's arguments.
                bool ConfigsAreSameish = AreConfigsSameish(jcp, item.PsfConfigs);
                bool ArgumentsAreSameish = AreArgumentsSameish(Target.GetNameExt(), verb.Arguments);
                if (ConfigsAreSameish && ArgumentsAreSameish)
                {
                    vm = VerbModification.ReplaceUsingOld;
                }
                else
                {
                    // Once SkipFtaWarning is set, the dialog is suppressed for the rest of the
                    // package and a mismatch quietly leads to a new application.
                    if (SkipFtaWarning == false)
                    {
                        string warning2 = "";

                        // The message is built from pieces. Differing configs alone give
                        // "...different configuration settings." plus the extra hint in warning2.
                        // Both differing give "...different configuration settings and arguments."
                        // Differing arguments alone give "...different arguments.".
                        string warning1 =
                            "The FTA Wizard FTA detection has found that the ultimate target executable\n    "
                            + verb.CommandWithQuotesIfNeeded
                            + "\nhas already been configured in the json with what looks like different";

                        if (ConfigsAreSameish == false)
                            warning1 += " configuration settings";

                        if ((ConfigsAreSameish == false) && (ArgumentsAreSameish == false))
                            warning1 += " and";

                        if (ArgumentsAreSameish == false)
                            warning1 += " arguments";

                        warning1 += ".  This other entry is probably due to a shortcut/executable wizard previously.";

                        // This second note is shown only when the settings differ but the
                        // arguments match.
                        if ((ConfigsAreSameish == false) && (ArgumentsAreSameish == true))
                            warning2 = "  In this case you may have forgotten to configure the actions; consider closing PsfTooling and restarting.";

                        PopupDialogWithIgnore pdwi = new PopupDialogWithIgnore("PsfTooling FTA Wizard",
                            warning1 + "\n\nIf you click OK:" +
                            "\n    The applications section of the json will be modified for this FTA using a new launcher." +
                            "\nIf you click Cancel:\n    This FTA command will not be modified. You many need to configure manually.",
                            warning2,
                            "Skip this warning for this application package.",
                            "OK", "Cancel");
                        // The dialog is modal, so IsCancel and NotInTheFuture are read only after
                        // it closes.
                        pdwi.ShowDialog();
                        if (pdwi.IsCancel)
                        {
                            vm = VerbModification.DoNothing;
                        }
                        else
                        {
                            vm = VerbModification.NewReplacement;
                        }
                        // This is stored whichever button was pressed, so ticking the box and then
                        // pressing Cancel still suppresses later warnings.
                        SkipFtaWarning = pdwi.NotInTheFuture;
                    }
                    else
                    {
                        vm = VerbModification.NewReplacement;
                    }
                }
            }
            // Each case writes only through verb and config, apart from the shared
            // RememberedLocation fields set while building fixups.
            switch (vm)
            {
                case VerbModification.DoNothing:

                    Debug.WriteLine("PsfTooling: \tApplyConfigFTA: DoNothing: "
                        + Target.GetNameExt() + " " + verb.Arguments);
                    // No launcher is added, so the verb keeps its original command.
                    verb.ReplacementCommand = verb.Command;

                    break;

                case VerbModification.ReplaceUsingOld:

                    Debug.WriteLine("PsfTooling: \tApplyConfigFTA: ReplaceUsingOld: "
                        + Target.GetNameExt() + " " + verb.Arguments);

                    // The existing application is looked up by the converted target name. If none
                    // is found, the replacement command keeps the launcher path set at the top of
                    // the method.
                    JConfig_Application? ja = config.FindApplicationByTargetProcessName(Target.GetNameExt());
                    if (ja != null)
                    {
                        verb.ReplacementCommand = ja.applicationPath;
                        // Within this method the flag is set here alone, and only when an existing
                        // application entry was found.
                        verb.ReplacementDoesntNeedPsfDlls = true;
                    }
                    break;

                case VerbModification.NewReplacement:

                    Debug.WriteLine("PsfTooling: \tApplyConfigFTA: NewReplacement: "
                        + Target.GetNameExt() + " " + verb.Arguments);

                    // The application path is the absolute launcher path, while executable is the
                    // target converted as chosen by UseVFSRef. waitForDebugger is true only when
                    // the nullable setting is exactly true.
                    JConfig_Application newapp = new JConfig_Application(PsfLaunchFTA.GetFullName())
                    {
                        id = config.ConvertNameToJsonID(PsfLaunchFTA.GetNameNoExt()),
                        executable = Target.GetFullName(),
                        arguments = verb.Arguments,
                        waitForDebugger = item.PsfConfigs.LaunchWaitForDebugger == true
                    };
                    // The empty-string fallback means the Length check in the monitor block never
                    // sees null.
                    if (WorkingDirectory.GetFullName() != null)
                        newapp.workingdirectory = WorkingDirectory.GetFullName();
                    else
                        newapp.workingdirectory = "";

                    if (item.PsfConfigs.InjectMonitor == true)
                    {
                        newapp.monitor = new JConfig_Monitor();
                        // Bitness is read from the PE analysis of OT, the unconverted command
                        // path. Need64Bit decides from the analyzed bitwin value, and any other
                        // outcome picks the x86 monitor.
                        AnalyzedPeInfo? api = new AnalyzedPeInfo(OT);
                        if (api != null && Need64Bit(api.bitwin))
                            newapp.monitor.executable = "PsfMonitorx64.exe";
                        else
                            newapp.monitor.executable = "PsfMonitorx86.exe";
                        // With a non-empty working directory, the monitor name is prefixed with
                        // it. For example, a working directory "App" gives
                        // "App\PsfMonitorx64.exe".
                        if (newapp.workingdirectory.Length > 0)
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                            newapp.monitor.executable = newapp.workingdirectory + "\\" + newapp.monitor.executable;
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                        // The monitor entry always requests elevation.
                        newapp.monitor.asadmin = true;
                    }

                    // Script settings are written only when InjectScripts is true. The start
                    // script and the end script each also need their own Inject flag.
                    if (item.PsfConfigs.InjectScripts == true)
                    {
                        // When the nullable setting is null, neither branch runs and
                        // stopOnScriptError keeps its default.
                        if (item.PsfConfigs.StopOnScriptError == true)
                        {
                            newapp.stopOnScriptError = true;
                        }
                        else if (item.PsfConfigs.StopOnScriptError == false)
                        {
                            newapp.stopOnScriptError = false;
                        }
                        if (item.PsfConfigs.ExecuteScriptByPassMode == true)
                        {
                            // ByPass mode is stored as a command-line fragment; any other setting,
                            // including null, stores an empty string.
                            newapp.scriptExecutionMode = "-ExecutionPolicy ByPass";
                        }
                        else
                        {
                            newapp.scriptExecutionMode = "";
                        }

                        if (item.PsfConfigs.Inject_StartScript == true)
                        {
                            newapp.startScript = new JConfig_StartScript();
                            if (item.PsfConfigs.StartScript_RunInVirtualEnvironment == true)
                            {
                                newapp.startScript.runInVirtualEnvironment = true;
                            }
                            else
                            {
                                newapp.startScript.runInVirtualEnvironment = false;
                            }
                            if (item.PsfConfigs.StartScript_RunOnce == true)
                            {
                                newapp.startScript.runOnce = true;
                            }
                            else
                            {
                                newapp.startScript.runOnce = false;
                            }
                            newapp.startScript.scriptArguments = item.PsfConfigs.StartScript_scriptArguments;
                            // FixUpScriptFileReference rebases the script path against the new
                            // application's executable, following UseVFSRef and ForceCWD. It is
                            // passed PVAD.Text directly, so the system-folder fallback held in
                            // PVAD2 does not apply here.
                            newapp.startScript.scriptPath =
                                FixUpScriptFileReference(
                                    item.PsfConfigs.StartScript_ScriptPath, newapp.executable,
                                    PVAD.Text, item.PsfConfigs.UseVFSRef, item.PsfConfigs.ForceCWD);
                            if (item.PsfConfigs.StartScript_ShowWindow == true)
                            {
                                newapp.startScript.showWindow = true;
                            }
                            else
                            {
                                newapp.startScript.showWindow = false;
                            }
                            // timeout is set only when waiting. A value that Convert.ToUInt32
                            // cannot turn into an unsigned 32-bit number, such as -5, falls back
                            // to 0.
                            if (item.PsfConfigs.StartScript_Wait == true)
                            {
                                newapp.startScript.wait = true;
                                try
                                {
                                    newapp.startScript.timeout = Convert.ToUInt32(item.PsfConfigs.StartScript_Timeout);
                                }
                                catch
                                {
                                    newapp.startScript.timeout = 0;
                                }
                            }
                            else
                            {
                                newapp.startScript.wait = false;
                            }
                        }

                        // The end script mirrors the start script's settings but has no wait or
                        // timeout values.
                        if (item.PsfConfigs.Inject_EndScript == true)
                        {
                            newapp.endScript = new JConfig_EndScript();
                            if (item.PsfConfigs.EndScript_RunInVirtualEnvironment == true)
                            {
                                newapp.endScript.runInVirtualEnvironment = true;
                            }
                            else
                            {
                                newapp.endScript.runInVirtualEnvironment = false;
                            }
                            if (item.PsfConfigs.EndScript_RunOnce == true)
                            {
                                newapp.endScript.runOnce = true;
                            }
                            else
                            {
                                newapp.endScript.runOnce = false;
                            }
                            // Arguments are copied as given, and the script path is rebased
                            // exactly as for the start script.
                            newapp.endScript.scriptArguments = item.PsfConfigs.EndScript_scriptArguments;
                            newapp.endScript.scriptPath =
                                FixUpScriptFileReference(
                                    item.PsfConfigs.EndScript_ScriptPath, newapp.executable,
                                    PVAD.Text, item.PsfConfigs.UseVFSRef, item.PsfConfigs.ForceCWD);
                            if (item.PsfConfigs.EndScript_ShowWindow == true)
                            {
                                newapp.endScript.showWindow = true;
                            }
                            else
                            {
                                newapp.endScript.showWindow = false;
                            }
                        }
                    }

                    // The logged index is the current count plus one, which is the position the
                    // new entry takes once it is added.
                    Debug.WriteLine("PsfTooling: \tApplyConfigFTA: AddApp[" + (config.GetAppCount + 1) + "]: " + newapp.applicationPath);
                    config.AddApplication(newapp);
                    // Process entries are considered only when the target had no process entry.
                    // Even then they are written only when the process list is empty, so a later
                    // verb handled by this method adds just its application.
                    if (jcp == null)
                    {
                        if (config.GetProcCount == 0)
                        {
                            // Added before the catch-all, so a launcher process is never given the
                            // fixups that follow. This assumes entries are matched in the order
                            // they were added. The pattern covers both PsfLauncherN.exe and the
                            // PsfLaunch + type + index launchers named above.
                            JConfig_Process psflaunch = new JConfig_Process()
                            {
                                executable = "^PsfLaunch.*"
                            };
                            config.AddProcess(psflaunch);

                            // The catch-all matches every executable. It gets a fixup list only
                            // when at least one Inject flag below is set; otherwise it is added
                            // with no fixups.
                            JConfig_Process catchall = new JConfig_Process()
                            {
                                executable = ".*"
                            };
                            if ((item.PsfConfigs.InjectTrace == true)
                                || (item.PsfConfigs.InjectFileRedirection == true)
                                || (item.PsfConfigs.InjectDynamicLibrary == true)
                                || (item.PsfConfigs.InjectRegLegacy == true)
                                || (item.PsfConfigs.InjectEnvVar == true)
                                || (item.PsfConfigs.InjectWaitForDebugger == true))
                            {
                                // Fixups are appended in a fixed order: trace, file redirection,
                                // dynamic library, registry legacy, environment variables, wait
                                // for debugger.
                                catchall.fixups = new List<JConfigFixup>();

                                if (item.PsfConfigs.InjectTrace == true)
                                {
                                    JConfigFixup jcf = new JConfigFixup()
                                    {
                                        dll = "TraceFixup.dll",
                                        config = new JConfig_FixupConfig() { trace = new JConfig_FixupConfig_Trace() }
                                    };
                                    // A non-empty remembered location is reused across calls,
                                    // passed through RemoveXBitFromString, so later entries point
                                    // at the same DLL path. Otherwise the path is built from the
                                    // working directory, converted by the UsePVADStyle checkbox
                                    // rather than UseVFSRef, and stored together with the plain
                                    // DLL name. The other fixups below follow the same scheme,
                                    // each with its own field.
                                    if (RememberedLocation_Trace.Length > 0)
                                    {
                                        jcf.dll = Statics.RemoveXBitFromString(RememberedLocation_Trace);
                                        Debug.WriteLine("PsfTooling Trace was remembered as " + jcf.dll);
                                    }
                                    else
                                    {
                                        // Example: a working directory converted to "App" makes
                                        // RememberedLocation_Trace "App\TraceFixup.dll".
                                        cFileName fn = WorkingDirectory;
                                        if (UsePVADStyle.IsChecked == true) fn.ConvertToRelative(PVAD.Text);
                                        else fn.ConvertToVFS();
                                        RememberedLocation_Trace = fn.GetFullName() + "\\" + jcf.dll;
                                        jcf.dll = RememberedLocation_Trace;
                                        Debug.WriteLine("PsfTooling Trace will now be remembered as " + jcf.dll);
                                    }
                                    // A true TraceUsesEtw selects the event log method; false or
                                    // null selects OutputDebugString.
                                    if (item.PsfConfigs.TraceUsesEtw == true)
                                        jcf.config.trace.traceMethod = JConfig_TraceMethodValues.eventlog;
                                    else
                                        jcf.config.trace.traceMethod = JConfig_TraceMethodValues.outputDebugString;
                                    // Only the default trace level is set, to always, since no
                                    // closer level exists.
                                    jcf.config.trace.tracelevels = new JConfig_TraceLevel()
                                    {
                                        Sdefault = JConfig_TraceValues.always,
                                    };
                                    // waitForDebugger is true only when the nullable setting is
                                    // exactly true.
                                    if (item.PsfConfigs.TraceWaitForDebugger == true)
                                        jcf.config.trace.waitForDebugger = true;
                                    else
                                        jcf.config.trace.waitForDebugger = false;
                                    catchall.fixups.Add(jcf);
                                }

                                if (item.PsfConfigs.InjectFileRedirection == true)
                                {
                                    JConfigFixup frf1 = new JConfigFixup()
                                    {
                                        dll = "FileRedirectionFixup.dll",
                                        config = new JConfig_FixupConfig() { frf = new JConfig_FixupConfig_RedirectedPaths() }
                                    };
                                    // This follows the same remembered-location scheme as the
                                    // trace fixup, kept in RememberedLocation_FileRedirection.
                                    if (RememberedLocation_FileRedirection.Length > 0)
                                    {
                                        frf1.dll = Statics.RemoveXBitFromString(RememberedLocation_FileRedirection);
                                        Debug.WriteLine("PsfTooling FRF was remembered as " + frf1.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = WorkingDirectory;
                                        if (UsePVADStyle.IsChecked == true) fn.ConvertToRelative(PVAD.Text);
                                        else fn.ConvertToVFS();
                                        RememberedLocation_FileRedirection = fn.GetFullName() + "\\" + frf1.dll;
                                        frf1.dll = RememberedLocation_FileRedirection;
                                        Debug.WriteLine("PsfTooling FRF will now be remembered as " + frf1.dll);
                                    }
                                    // packageRelative starts empty and gets up to two entries
                                    // below. The ! relies on the redirection config created just
                                    // above.
                                    frf1.config.frf!.packageRelative = new List<JConfig_PackageRelative>();

                                    // The exclusion entry uses FRF_base and a fixed list of
                                    // extension patterns. Each letter is written as a bracket pair
                                    // so matching ignores case. IsExclusion is copied from the
                                    // setting, which is always true inside this branch.
                                    if (item.PsfConfigs.FRF_IsExclusion == true)
                                    {
                                        JConfig_PackageRelative pr = new JConfig_PackageRelative()
                                        {
                                            Sbase = item.PsfConfigs.FRF_base,
                                            patterns = new List<string>()
                                        };
                                        pr.patterns.Add(".*\\.[eE][xX][eE]$");    // *.exe
                                        pr.patterns.Add(".*\\.[dD][lL][lL]$");    // *.dll
                                        pr.patterns.Add(".*\\.[tT][lL][bB]$");    // *.tlb
                                        pr.patterns.Add(".*\\.[oO][cC][xX]$");    // *.ocx
                                        pr.patterns.Add(".*\\.[cC][oO][mM]$");    // *.com
                                        pr.patterns.Add(".*\\.[fF][oO][nN]$");    // *.fon
                                        pr.patterns.Add(".*\\.[tT][tT][cC]$");    // *.ttc
                                        pr.patterns.Add(".*\\.[tT][tT][fF]$");    // *.ttf
                                        pr.patterns.Add(".*\\.[zZ][iI][pP].*");    // *.zip...
                                        pr.IsExclusion = item.PsfConfigs.FRF_IsExclusion;
                                        frf1.config.frf.packageRelative.Add(pr);
                                    }

                                    // prg is added only when FRF_IsGeneral is true. Its single
                                    // pattern, target base and read-only flag come from the item's
                                    // settings.
                                    JConfig_PackageRelative prg = new JConfig_PackageRelative();
                                    if (item.PsfConfigs.FRF_IsGeneral == true)
                                    {
                                        prg.Sbase = item.PsfConfigs.FRF_base;
                                        prg.patterns = new List<string>();
                                        prg.patterns.Add(item.PsfConfigs.FRF_pattern);
                                        prg.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                        prg.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                        frf1.config.frf.packageRelative.Add(prg);
                                    }

                                    // knownFolders is always created, and it stays empty when no
                                    // folder option is chosen.
                                    frf1.config.frf.knownFolders = new List<JConfig_KnownFolders>();

                                    // The all-known-folders option takes precedence and adds one
                                    // entry per VFS_Vars name using the user's pattern. Otherwise
                                    // LocalAppData wins over RoamingAppData, and both of those use
                                    // a match-all pattern instead of FRF_pattern.
                                    if (item.PsfConfigs.FRF_IsAllKnownFolders == true)
                                    {
                                        // VFS_Vars must already be filled before this runs; it is
                                        // asserted non-null with !.
                                        foreach (string v in VFS_Vars!)
                                        {
                                            JConfig_KnownFolders kf = new JConfig_KnownFolders()
                                            {
                                                id = v,
                                                relativePaths = new List<JConfig_KF_RelativePaths>()
                                            };
                                            JConfig_KF_RelativePaths p = new JConfig_KF_RelativePaths()
                                            {
                                                Sbase = "",
                                                patterns = new List<string>()
                                            };
                                            // Every known-folder entry shares the same pattern,
                                            // target base and read-only flag.
                                            p.patterns.Add(item.PsfConfigs.FRF_pattern);
                                            p.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                            p.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                            kf.relativePaths.Add(p);
                                            frf1.config.frf.knownFolders.Add(kf);
                                        }
                                    }
                                    else
                                    {
                                        if (item.PsfConfigs.FRF_IsAppDataLocal == true)
                                        {
                                            JConfig_KnownFolders kf = new JConfig_KnownFolders()
                                            {
                                                id = "LocalAppData",
                                                relativePaths = new List<JConfig_KF_RelativePaths>()
                                            };
                                            JConfig_KF_RelativePaths p = new JConfig_KF_RelativePaths()
                                            {
                                                Sbase = "",
                                                patterns = new List<string>()
                                            };
                                            p.patterns.Add(".*");  // *
                                            p.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                            p.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                            kf.relativePaths.Add(p);
                                            frf1.config.frf.knownFolders.Add(kf);
                                        }
                                        else if (item.PsfConfigs.FRF_IsAppDataRoaming == true)
                                        {
                                            JConfig_KnownFolders kf = new JConfig_KnownFolders()
                                            {
                                                id = "RoamingAppData",
                                                relativePaths = new List<JConfig_KF_RelativePaths>()
                                            };
                                            JConfig_KF_RelativePaths p = new JConfig_KF_RelativePaths()
                                            {
                                                Sbase = "",
                                                patterns = new List<string>()
                                            };
                                            p.patterns.Add(".*");  // *
                                            p.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                            p.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                            kf.relativePaths.Add(p);
                                            frf1.config.frf.knownFolders.Add(kf);
                                        }
                                    }


                                    catchall.fixups.Add(frf1);
                                }

                                // This follows the same remembered-location scheme, kept in
                                // RememberedLocation_DynamicLibrary.
                                if (item.PsfConfigs.InjectDynamicLibrary == true)
                                {
                                    JConfigFixup dlf = new JConfigFixup()
                                    {
                                        dll = "DynamicLibraryFixup.dll",
                                        config = new JConfig_FixupConfig() { dynlib = new JConfig_FixupConfig_DynamicLibraries() }
                                    };
                                    if (RememberedLocation_DynamicLibrary.Length > 0)
                                    {
                                        dlf.dll = Statics.RemoveXBitFromString(RememberedLocation_DynamicLibrary);
                                        Debug.WriteLine("PsfTooling DynamicLibrary was remembered as " + dlf.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = WorkingDirectory;
                                        if (UsePVADStyle.IsChecked == true) fn.ConvertToRelative(PVAD.Text);
                                        else fn.ConvertToVFS();
                                        RememberedLocation_DynamicLibrary = fn.GetFullName() + "\\" + dlf.dll;
                                        dlf.dll = RememberedLocation_DynamicLibrary;
                                        Debug.WriteLine("PsfTooling DynamicLibrary will now be remembered as " + dlf.dll);
                                    }

                                    if (item.PsfConfigs.InjectDynamicLibrary == true)
                                    {
                                        dlf.config.dynlib.forcePackageDllUse = true;
                                        // AddDllsToDynlib fills the dynlib config and is told
                                        // whether VFS references are in use.
                                        AddDllsToDynlib(dlf.config.dynlib, item.PsfConfigs.UseVFSRef == true);
                                    }
                                    else
                                    {
                                        dlf.config.dynlib.forcePackageDllUse = false;
                                    }
                                    catchall.fixups.Add(dlf);
                                }

                                if (item.PsfConfigs.InjectRegLegacy == true)
                                {
                                    JConfigFixup reg1 = new JConfigFixup()
                                    {
                                        dll = "RegLegacyFixups.dll",
                                        config = new JConfig_FixupConfig() { reglegacy = new JConfig_FixupConfig_RegLegacyFixups() }
                                    };
                                    // This follows the same remembered-location scheme, kept in
                                    // RememberedLocation_RegLegacy.
                                    if (RememberedLocation_RegLegacy.Length > 0)
                                    {
                                        reg1.dll = Statics.RemoveXBitFromString(RememberedLocation_RegLegacy);
                                        Debug.WriteLine("PsfTooling RegLegacy was remembered as " + reg1.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = WorkingDirectory;
                                        if (UsePVADStyle.IsChecked == true) fn.ConvertToRelative(PVAD.Text);
                                        else fn.ConvertToVFS();
                                        RememberedLocation_RegLegacy = fn.GetFullName() + "\\" + reg1.dll;
                                        reg1.dll = RememberedLocation_RegLegacy;
                                        Debug.WriteLine("PsfTooling RegLegacy will now be remembered as " + reg1.dll);
                                    }
                                    // Each RegLegacy item becomes one remediation carrying a
                                    // single pattern. An empty item list leaves the remediation
                                    // list empty, but the fixup is still added.
                                    reg1.config.reglegacy!.remediations = new List<JConfig_FixupConfig_RegLegacyFixups_Remediation>();
                                    for (int i = 0; i < item.PsfConfigs.RegLegacyItems.Count; i++)
                                    {
                                        JConfig_FixupConfig_RegLegacyFixups_Remediation rem = new JConfig_FixupConfig_RegLegacyFixups_Remediation();
                                        rem.type = item.PsfConfigs.RegLegacyItems[i].type;
                                        rem.hive = item.PsfConfigs.RegLegacyItems[i].hive;
                                        rem.patterns = new List<string>() { item.PsfConfigs.RegLegacyItems[i].pattern };
                                        rem.access = item.PsfConfigs.RegLegacyItems[i].access;
                                        reg1.config.reglegacy.remediations.Add(rem);
                                    }
                                    catchall.fixups.Add(reg1);
                                }

                                if (item.PsfConfigs.InjectEnvVar == true)
                                {
                                    // The flag alone is not enough; a null or empty list adds no
                                    // fixup and leaves RememberedLocation_EnvVar unchanged.
                                    if ((EnvVarlist != null) && (EnvVarlist.Count > 0))
                                    {
                                        JConfigFixup env1 = new JConfigFixup()
                                        {
                                            dll = "EnvVarFixup.dll",
                                            config = new JConfig_FixupConfig() { envvar = new JConfig_FixupConfig_EnvVarFixups() }
                                        };
                                        if (RememberedLocation_EnvVar.Length > 0)
                                        {
                                            env1.dll = Statics.RemoveXBitFromString(RememberedLocation_EnvVar);
                                            Debug.WriteLine("PsfTooling EnvVarlist was remembered as " + env1.dll);
                                        }
                                        else
                                        {
                                            cFileName fn = WorkingDirectory;
                                            if (UsePVADStyle.IsChecked == true) fn.ConvertToRelative(PVAD.Text);
                                            else fn.ConvertToVFS();
                                            RememberedLocation_EnvVar = fn.GetFullName() + "\\" + env1.dll;
                                            env1.dll = RememberedLocation_EnvVar;
                                            Debug.WriteLine("PsfTooling EnvVar will now be remembered as " + env1.dll);
                                        }

                                        // Each variable is copied with its name, value and
                                        // read-only flag. The remediation list is added to
                                        // directly, so a new env-var config must already provide
                                        // it.
                                        foreach (Psf_EnvVar env in EnvVarlist)
                                        {
                                            JConfig_FixupConfig_EnvVarFixups_Remediation rem = new JConfig_FixupConfig_EnvVarFixups_Remediation();
                                            rem.VariableName = env.VariableName;
                                            rem.VariableValue = env.VariableValue;
                                            rem.UseJsonReadOnly = env.UseJsonReadOnly;
                                            env1.config.envvar!.remediations.Add(rem);
                                        }
                                        catchall.fixups.Add(env1);
                                    }
                                }

                                if (item.PsfConfigs.InjectWaitForDebugger == true)
                                {
                                    // This fixup carries only a default configuration object and
                                    // the same remembered-location path scheme.
                                    JConfigFixup wfa = new JConfigFixup()
                                    {
                                        dll = "WaitForDebuggerFixup.dll",
                                        config = new JConfig_FixupConfig()
                                        {
                                            waitfordebugger = new JConfig_FixupConfig_WaitForDebuggerFixup()
                                        }
                                    };
                                    if (RememberedLocation_WaitFor.Length > 0)
                                    {
                                        wfa.dll = Statics.RemoveXBitFromString(RememberedLocation_WaitFor);
                                        Debug.WriteLine("PsfTooling WaitFor was remembered as " + wfa.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = WorkingDirectory;
                                        if (UsePVADStyle.IsChecked == true) fn.ConvertToRelative(PVAD.Text);
                                        else fn.ConvertToVFS();
                                        RememberedLocation_WaitFor = fn.GetFullName() + "\\" + wfa.dll;
                                        wfa.dll = RememberedLocation_WaitFor;
                                        Debug.WriteLine("PsfTooling WaitFor will now be remembered as " + wfa.dll);
                                    }

                                    catchall.fixups.Add(wfa);
                                }
                            }
                            Debug.WriteLine("PsfTooling: \tApplyConfigProgFTA: AddProc[" + (config.GetProcCount + 1) + "]: " + catchall.executable);
                            // The catch-all is added after the launcher entry, even when it has no
                            // fixups.
                            config.AddProcess(catchall);
                        }
                    }
                    else
                    {
                        // When the target already has a process entry, no process entries are
                        // added here, only the application.
                        Debug.WriteLine("PsfTooling: ApplyConfigFTA psf processes already present.");
                    }
                    break;
            }
            Debug.WriteLine("PsfTooling: End ApplyConfigFTA: ");
        }
    }

}
