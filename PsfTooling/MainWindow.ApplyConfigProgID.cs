/*
 * Builds the JSON launch configuration for one shell verb of a file-type ProgId. It derives a
 * per-verb launcher path from the verb's command and then makes one of three choices: reuse an
 * existing application entry, add a new one, or leave the verb alone. The outcome is recorded on
 * the verb's ReplacementCommand. AreConfigsSameish and AreArgumentsSameish drive that choice by
 * comparing the requested fixup kinds and arguments with entries already in the shared config
 * object. When a new application is added and the config has no processes yet, a launcher process
 * entry and a catch-all process entry carrying the chosen fixups are seeded. Fixup DLL paths are
 * cached in the RememberedLocation_* fields and the dialog choice in SkipFtaWarning, so earlier
 * calls shape later ones.
 */
namespace PsfTooling
{
    using Microsoft.Win32;
    using PsfJson;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles one verb of one ProgId using the wizard settings in item.PsfConfigs. RepType and
        /// index only shape the launcher file name, and EnvVarlist feeds the environment variable
        /// fixup. Nothing is returned; the method mutates verb and the shared config. Example:
        /// Command "C:\Pkg\App\app.exe" with RepType "Open" and index 2 gives the launcher path
        /// "C:\Pkg\App\PsfLaunchOpen2.exe".
        /// </summary>
        private void ApplyConfigProgID(Psf_RegisteredApplicationFTA regItem, PsfProgID item, PsfShellVerb verb, string RepType, int index, List<Psf_EnvVar> EnvVarlist)
        {
            Debug.WriteLine("PsfTooling: Start ApplyConfigProgID: " + item.Name + " " + verb.Name);

            // PVAD.Text is the package root that non-VFS paths are made relative to. When it is
            // null or empty, the Windows system folder is used instead, so the relative conversion
            // below still has a base.
            string UsePackageRootWithBackslash = PVAD.Text;
            if ((UsePackageRootWithBackslash == null) || (UsePackageRootWithBackslash.Length == 0)) UsePackageRootWithBackslash = System.Environment.GetFolderPath(Environment.SpecialFolder.System);

            // Outer quotes are removed before any path math. The command must contain a backslash:
            // with none, LastIndexOf returns -1 and the Substring call below throws
            // ArgumentOutOfRangeException.
            string fullpath = DropExternalQuotes(verb.Command); // full path!

            // The command's directory, without a trailing backslash; it is used both as the
            // launcher's location and as the working directory.
            string InPackageFolder = fullpath.Substring(0, fullpath.LastIndexOf('\\'));
            string InPkgfolder_PsfLaunchRep = InPackageFolder + "\\PsfLaunch" + RepType + index.ToString()+".exe";
            // This is set before any decision. DoNothing sets it back to the original command, and
            // ReplaceUsingOld overwrites it only when an existing application is found.
            verb.ReplacementCommand = InPkgfolder_PsfLaunchRep; // Always set replacemen even if we end up not using it, though, not monitor type.

            // Two objects hold the same launcher path: cfn_Replace_FromPkg keeps the full
            // in-package form used later for applicationPath, while cfn_Replace is converted like
            // the target and working directory.
            cFileName cfn_Replace_FromPkg = new cFileName(InPkgfolder_PsfLaunchRep);
            cFileName cfn_Replace = new cFileName(InPkgfolder_PsfLaunchRep);
            // The same rule applies to all three paths: UseVFSRef picks the VFS form, otherwise
            // the path is made relative to the package root chosen above.
            if (item.PsfConfigs.UseVFSRef == false) cfn_Replace.ConvertToRelative(UsePackageRootWithBackslash); else cfn_Replace.ConvertToVFS();

            cFileName cfn_Target = new cFileName(fullpath);
            if (item.PsfConfigs.UseVFSRef == false) cfn_Target.ConvertToRelative(UsePackageRootWithBackslash); else cfn_Target.ConvertToVFS();

            cFileName cfn_WorkDir = new cFileName(InPackageFolder);
            if (item.PsfConfigs.UseVFSRef == false) cfn_WorkDir.ConvertToRelative(UsePackageRootWithBackslash); else cfn_WorkDir.ConvertToVFS();

            // The process lookup uses the DetoxifyRegEx form of the target's file name, while the
            // application lookups further down use the plain name.
            string detoxified_nameext_first = DetoxifyRegEx(cfn_Target.GetNameExt());
            // NewReplacement is the default, so a target with no existing process entry gets a new
            // launcher without any dialog.
            VerbModification vmod = VerbModification.NewReplacement;

            // A null result means the target has no process entry yet; only in that case can the
            // process section be seeded further down.
            JConfig_Process existing_process = config.FindProcessByExecutableName(detoxified_nameext_first);
            if (existing_process != null) {
                // Reuse needs both checks to pass. For example, matching fixup kinds with
                // different arguments still falls through to the dialog, or to a new launcher.
                bool same_configs = AreConfigsSameish(existing_process, item.PsfConfigs);
                bool same_args = AreArgumentsSameish(cfn_Target.GetNameExt(), verb.Arguments);
                if (same_args && same_configs) {
                    vmod = VerbModification.ReplaceUsingOld;
                } else {

                    if (SkipFtaWarning == false) {
                        string Extended_Info = "";

                        // The message names whichever of the two checks failed, joined with "and"
                        // when both did.
                        string msg = "The FTA Wizard ProgId detection has found that the ultimate target executable\n    "+verb.Command+"\nhas already been configured in the json with what looks like different";
                        if (!same_configs) msg += " configuration settings";
                        if (!same_configs && !same_args) msg += " and";
                        if (!same_args) msg += " arguments";
                        msg += ".  This other entry is probably due to a shortcut/executable wizard previously.";

                        // This extra hint is given only when the arguments match but the fixup
                        // choices differ.
                        if (!same_configs && same_args) Extended_Info += "  In this case you may have forgotten to configure the actions; consider closing PsfTooling and restarting.";

                        // The dialog text explains both outcomes. The third argument is the
                        // extended hint, followed by the ignore checkbox caption and the two
                        // button labels.
                        PopupDialogWithIgnore diag = new PsfTooling.PopupDialogWithIgnore("PsfTooling FTA Wizard", msg + "\n\nIf you click OK:\n    The applications section of the json will be modified for this ProgId using a new launcher." +
                                                                                                            "\nIf you click Cancel:\n    This ProgId command will not be modified. You many need to configure manually.", Extended_Info, "Skip this warning for this application package.", "OK", "Cancel");
                        // ShowDialog blocks until the user answers, so vmod is settled before the
                        // switch runs.
                        diag.ShowDialog();

                        // Cancel leaves the verb unchanged. OK forces a new launcher even though a
                        // process entry exists; since existing_process is non-null, the process
                        // section is not touched later.
                        if (diag.IsCancel) vmod = VerbModification.DoNothing; else vmod = VerbModification.NewReplacement;
                        // The ignore checkbox is stored in SkipFtaWarning, so later calls for this
                        // package take the else branch and choose a new launcher without asking.
                        SkipFtaWarning = diag.NotInTheFuture;

                    } else {
                        vmod = VerbModification.NewReplacement; // Hooking up an existing might conflict with the next apps. 
                    }
                }
            }

            switch (vmod)
            {
                case VerbModification.DoNothing:
                    Debug.WriteLine("PsfTooling: \tApplyConfigProgID: DoNothing:" + verb.Name + " " + verb.CommandWithQuotesIfNeeded + " " + verb.Arguments);
                    // No launcher is added, so the verb keeps its original command.
                    verb.ReplacementCommand = verb.Command;
                    break;

                case VerbModification.ReplaceUsingOld:
                    Debug.WriteLine("PsfTooling: \tApplyConfigProgID: ReplaceUsingOld:" + verb.Name + " " + verb.CommandWithQuotesIfNeeded + " " + verb.Arguments);
                    // The existing application is found by the plain target file name. If none is
                    // found, nothing is added to the config in this branch.
                    JConfig_Application app = config.FindApplicationByTargetProcessName(cfn_Target.GetNameExt());
                    if (app != null)
                    {
                        verb.ReplacementCommand = app.applicationPath;
                        // ReplacementDoesntNeedPsfDlls is set only here, when the verb is pointed
                        // at an existing launcher's applicationPath.
                        verb.ReplacementDoesntNeedPsfDlls = true;

                    }
                    break;

                case VerbModification.NewReplacement:
                    Debug.WriteLine("PsfTooling: \tApplyConfigProgID: NewReplacement:" + verb.Name + " " + verb.CommandWithQuotesIfNeeded + " " + verb.Arguments);
                    // The application is keyed by the unconverted in-package launcher path. Its id
                    // is built by ConvertNameToJsonID from the launcher name without extension,
                    // for "PsfLaunchOpen2.exe" from "PsfLaunchOpen2".
                    JConfig_Application newapp = new JConfig_Application(cfn_Replace_FromPkg.GetFullName()); // Not the output of the previous function call!
                    newapp.id = config.ConvertNameToJsonID(cfn_Replace_FromPkg.GetNameNoExt()); // We'll do what the front end does.
                    // Unlike applicationPath, executable and workingdirectory take the converted
                    // (VFS or relative) forms.
                    newapp.executable = cfn_Target.GetFullName();
                    newapp.arguments = verb.Arguments;
                    newapp.waitForDebugger = item.PsfConfigs.LaunchWaitForDebugger == true;
                    // A null working directory is stored as an empty string, which the monitor
                    // step relies on when it tests Length.
                    if ((cfn_WorkDir.GetFullName()) != null) newapp.workingdirectory = cfn_WorkDir.GetFullName(); else newapp.workingdirectory = "";

                    // The monitor is added only when InjectMonitor is true, and it is always
                    // marked to run elevated through asadmin.
                    if (item.PsfConfigs.InjectMonitor == true)
                    {
                        newapp.monitor = new JConfig_Monitor();
                        // The target binary is read with AnalyzedPeInfo, and Need64Bit chooses the
                        // monitor's bitness from its bitwin value.
                        PsfTooling.PeInfo.AnalyzedPeInfo info = new PsfTooling.PeInfo.AnalyzedPeInfo(fullpath);
                        bool need64 = Need64Bit(info.bitwin);
                        if (need64) newapp.monitor.executable = "PsfMonitorx64.exe"; else newapp.monitor.executable = "PsfMonitorx86.exe";

                        // With a working directory D, the monitor becomes "D\PsfMonitorx64.exe"
                        // (or x86). With an empty working directory it stays a bare file name.
                        if (newapp.workingdirectory.Length > 0) newapp.monitor.executable = newapp.workingdirectory + "\\" + newapp.monitor.executable;
                        newapp.monitor.asadmin = true;
                    }

                    if (item.PsfConfigs.InjectScripts == true)
                    {
                        // Each option is copied only when it is explicitly true or false; any
                        // other value leaves the application's default in place.
                        if (item.PsfConfigs.StopOnScriptError == true) newapp.stopOnScriptError = true; else if (item.PsfConfigs.StopOnScriptError == false) newapp.stopOnScriptError = false;
                        // Bypass mode adds the PowerShell execution-policy switch; otherwise the
                        // mode is an empty string rather than left unset.
                        if (item.PsfConfigs.ExecuteScriptByPassMode == true) newapp.scriptExecutionMode = "-ExecutionPolicy ByPass";
                        else newapp.scriptExecutionMode = "";

                        if (item.PsfConfigs.Inject_StartScript == true)
                        {
                            // A start script entry is created only when Inject_StartScript is set
                            // inside InjectScripts; otherwise startScript is left unset.
                            newapp.startScript = new JConfig_StartScript();

                            if (item.PsfConfigs.StartScript_RunInVirtualEnvironment == true) newapp.startScript.runInVirtualEnvironment = true; else newapp.startScript.runInVirtualEnvironment = false;
                            if (item.PsfConfigs.StartScript_RunOnce == true) newapp.startScript.runOnce = true; else newapp.startScript.runOnce = false;
                            newapp.startScript.scriptArguments = item.PsfConfigs.StartScript_scriptArguments;
                            // The script path is resolved against the target executable and
                            // PVAD.Text, with UseVFSRef and ForceCWD passed through. PVAD.Text is
                            // used as typed here, without the system-folder fallback applied
                            // above.
                            newapp.startScript.scriptPath = FixUpScriptFileReference(item.PsfConfigs.StartScript_ScriptPath, newapp.executable, PVAD.Text, item.PsfConfigs.UseVFSRef, item.PsfConfigs.ForceCWD);
                            if (item.PsfConfigs.StartScript_ShowWindow == true) newapp.startScript.showWindow = true; else newapp.startScript.showWindow = false;
                            // A timeout is written only when the start script waits for
                            // completion.
                            if (item.PsfConfigs.StartScript_Wait == true)
                            {
                                newapp.startScript.wait = true;
                                try
                                {
                                    // Any conversion failure, such as non-numeric text, a negative
                                    // number or a value above UInt32.MaxValue, leaves the timeout
                                    // at 0 instead of aborting the wizard.
                                    newapp.startScript.timeout = Convert.ToUInt32(item.PsfConfigs.StartScript_Timeout);
                                }
                                catch (Exception)
                                {
                                    newapp.startScript.timeout = 0;
                                }
                            }
                            else newapp.startScript.wait = false;

                        }

                        if (item.PsfConfigs.Inject_EndScript == true)
                        {
                            // The end script gets the same fields as the start script except wait
                            // and timeout, which are not set here.
                            newapp.endScript = new JConfig_EndScript();

                            if (item.PsfConfigs.EndScript_RunInVirtualEnvironment == true) newapp.endScript.runInVirtualEnvironment = true; else newapp.endScript.runInVirtualEnvironment = false;
                            if (item.PsfConfigs.EndScript_RunOnce == true) newapp.endScript.runOnce = true; else newapp.endScript.runOnce = false;
                            newapp.endScript.scriptArguments = item.PsfConfigs.EndScript_scriptArguments;
                            newapp.endScript.scriptPath = FixUpScriptFileReference(item.PsfConfigs.EndScript_ScriptPath, newapp.executable, PVAD.Text, item.PsfConfigs.UseVFSRef, item.PsfConfigs.ForceCWD);
                            if (item.PsfConfigs.EndScript_ShowWindow == true) newapp.endScript.showWindow = true; else newapp.endScript.showWindow = false;

                        }
                    }

                    // The logged index is the application count before the add plus one, which is
                    // the position the new application takes, counting from 1.
                    Debug.WriteLine("PsfTooling: \tApplyConfigProgID: AddApp[" + (config.GetAppCount + 1).ToString() + "]: " + newapp.applicationPath);
                    // The application is added before the process section is considered, so it is
                    // kept whether or not process entries are created below.
                    config.AddApplication(newapp); // Add this so that it gets filled in and serialized out as well.

                    // Process entries are considered only for a target that had no process entry.
                    // When one existed, as on the dialog's OK path, that entry and its fixups stay
                    // as they are.
                    if (existing_process == null)
                    {
                        // Seeding happens only when the process list is empty, so only the first
                        // new application in a config decides the catch-all fixups. Later calls
                        // just log and add nothing.
                        if (config.GetProcCount == 0)
                        {
                            // Bootstrap it. Add the remediation for the Launch agent itself.
                            JConfig_Process ProcessForPsfLauncher = new JConfig_Process();
                            // This entry matches the launcher executables themselves and has no
                            // fixups. It is added ahead of the ".*" entry, which would also match
                            // their names.
                            ProcessForPsfLauncher.executable = "^PsfLaunch.*";
                            config.AddProcess(ProcessForPsfLauncher);

                            JConfig_Process ProcessForEveryoneElse = new JConfig_Process();
                            // ".*" matches every other process, so the fixups chosen below apply
                            // across the whole package.
                            ProcessForEveryoneElse.executable = ".*";
                            // When no Inject option is set, the catch-all entry is added without
                            // any fixups list.
                            if (item.PsfConfigs.InjectTrace == true || item.PsfConfigs.InjectFileRedirection == true || item.PsfConfigs.InjectDynamicLibrary == true || item.PsfConfigs.InjectRegLegacy == true || item.PsfConfigs.InjectEnvVar == true
                                || item.PsfConfigs.InjectWaitForDebugger == true)
                            {

                                // Fixups are appended in a fixed order: trace, file redirection,
                                // dynamic library, registry legacy, environment variables,
                                // wait-for-debugger.
                                ProcessForEveryoneElse.fixups = new List<JConfigFixup>();

                                if (item.PsfConfigs.InjectTrace == true)
                                {
                                    JConfigFixup theTraceFixup = new JConfigFixup();
                                    theTraceFixup.dll = "TraceFixup.dll"; // Let the functions below add in a path for VFS or not.
                                    theTraceFixup.config = new JConfig_FixupConfig();
                                    theTraceFixup.config.trace = new JConfig_FixupConfig_Trace();
                                    // The first trace fixup computes its DLL path and stores it in
                                    // RememberedLocation_Trace. Later calls in the session reuse
                                    // that stored path, passed through RemoveXBitFromString,
                                    // instead of recomputing it.
                                    if (RememberedLocation_Trace.Length > 0)
                                    {
                                        theTraceFixup.dll = Statics.RemoveXBitFromString(RememberedLocation_Trace);
                                        Debug.WriteLine("PsfTooling Trace was remembered as " + theTraceFixup.dll);
                                    }
                                    else
                                    {
                                        // The DLL folder is taken from the working directory, but
                                        // here the VFS-or-relative choice comes from the
                                        // UsePVADStyle checkbox and PVAD.Text, not from UseVFSRef.
                                        // Example: a folder form D gives "D\TraceFixup.dll".
                                        cFileName cfn_dll = cfn_WorkDir;
                                        if (UsePVADStyle.IsChecked == true) cfn_dll.ConvertToRelative(PVAD.Text); else cfn_dll.ConvertToVFS();
                                        RememberedLocation_Trace = cfn_dll.GetFullName() + "\\" + theTraceFixup.dll; //This one may vary in the default location
                                        theTraceFixup.dll = RememberedLocation_Trace;
                                        Debug.WriteLine("PsfTooling Trace will now be remembered as " + theTraceFixup.dll);
                                    }

                                    // TraceUsesEtw selects event-log tracing; otherwise trace
                                    // output goes to OutputDebugString.
                                    if (item.PsfConfigs.TraceUsesEtw == true)
                                    {
                                        theTraceFixup.config.trace.traceMethod = JConfig_TraceMethodValues.eventlog;
                                    }
                                    else
                                    {
                                        theTraceFixup.config.trace.traceMethod = JConfig_TraceMethodValues.outputDebugString;
                                    }
                                    theTraceFixup.config.trace.tracelevels = new JConfig_TraceLevel();
                                    // Only the default trace level is set, to all failures; no
                                    // per-category levels are written.
                                    theTraceFixup.config.trace.tracelevels.Sdefault = JConfig_TraceValues.allFailures;

                                    if (item.PsfConfigs.TraceWaitForDebugger == true) theTraceFixup.config.trace.waitForDebugger = true; else theTraceFixup.config.trace.waitForDebugger = false;

                                    ProcessForEveryoneElse.fixups.Add(theTraceFixup);
                                }

                                // The file redirection fixup follows the same remember-or-compute
                                // pattern, using RememberedLocation_FileRedirection.
                                if (item.PsfConfigs.InjectFileRedirection == true)
                                {
                                    JConfigFixup theFrfFixup = new JConfigFixup();
                                    theFrfFixup.dll = "FileRedirectionFixup.dll"; // Let the functions below add in a path for VFS or not.
                                    theFrfFixup.config = new JConfig_FixupConfig();
                                    theFrfFixup.config.frf = new JConfig_FixupConfig_RedirectedPaths();
                                    if (RememberedLocation_FileRedirection.Length > 0)
                                    {
                                        theFrfFixup.dll = Statics.RemoveXBitFromString(RememberedLocation_FileRedirection);
                                        Debug.WriteLine("PsfTooling FRF was remembered as " + theFrfFixup.dll);
                                    }
                                    else
                                    {
                                        cFileName cfn_dll = cfn_WorkDir;
                                        if (UsePVADStyle.IsChecked == true) cfn_dll.ConvertToRelative(PVAD.Text); else cfn_dll.ConvertToVFS();
                                        RememberedLocation_FileRedirection = cfn_dll.GetFullName() + "\\" + theFrfFixup.dll; //This one may vary in the default location
                                        theFrfFixup.dll = RememberedLocation_FileRedirection;
                                        Debug.WriteLine("PsfTooling FRF will now be remembered as " + theFrfFixup.dll);
                                    }

                                    // packageRelative always exists, even when neither of the
                                    // rules below is added.
                                    theFrfFixup.config.frf.packageRelative = new List<JConfig_PackageRelative>();
                                    // The exclusion rule under FRF_base covers executables and
                                    // libraries, type libraries, controls, fonts and archives. The
                                    // first eight patterns match case-insensitive extensions
                                    // anchored at the end. The zip pattern is not anchored, so
                                    // both "data.zip" and "data.zip.tmp" match.
                                    if (item.PsfConfigs.FRF_IsExclusion == true)
                                    {
                                        JConfig_PackageRelative rule = new JConfig_PackageRelative();
                                        rule.Sbase = item.PsfConfigs.FRF_base;
                                        rule.patterns = new List<string>();
                                        rule.patterns.Add(@".*\.[eE][xX][eE]$");
                                        rule.patterns.Add(@".*\.[dD][lL][lL]$");
                                        rule.patterns.Add(@".*\.[tT][lL][bB]$");
                                        rule.patterns.Add(@".*\.[oO][cC][xX]$");
                                        rule.patterns.Add(@".*\.[cC][oO][mM]$");
                                        rule.patterns.Add(@".*\.[fF][oO][nN]$");
                                        rule.patterns.Add(@".*\.[tT][tT][cC]$");
                                        rule.patterns.Add(@".*\.[tT][tT][fF]$");
                                        rule.patterns.Add(@".*\.[zZ][iI][pP].*");
                                        // This is always true here, because the branch is entered
                                        // only when FRF_IsExclusion is true.
                                        rule.IsExclusion = item.PsfConfigs.FRF_IsExclusion;
                                        theFrfFixup.config.frf.packageRelative.Add(rule);
                                    }

                                    JConfig_PackageRelative newrule = new JConfig_PackageRelative();
                                    // The general rule carries the user's single pattern, redirect
                                    // target and read-only flag. The object is created either way
                                    // but added to the list only inside this branch.
                                    if (item.PsfConfigs.FRF_IsGeneral == true)
                                    {

                                        newrule.Sbase = item.PsfConfigs.FRF_base;
                                        newrule.patterns = new List<string>();
                                        newrule.patterns.Add(item.PsfConfigs.FRF_pattern);
                                        newrule.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                        newrule.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                        theFrfFixup.config.frf.packageRelative.Add(newrule);
                                    }
                                    theFrfFixup.config.frf.knownFolders = new List<JConfig_KnownFolders>();
                                    // All-known-folders adds one entry per name in VFS_Vars. Each
                                    // entry has an empty base and the user's pattern, redirect
                                    // target and read-only flag.
                                    if (item.PsfConfigs.FRF_IsAllKnownFolders == true)
                                    {
                                        foreach (string str in VFS_Vars)
                                        {
                                            JConfig_KnownFolders kf = new JConfig_KnownFolders();
                                            kf.id = str;
                                            kf.relativePaths = new List<JConfig_KF_RelativePaths>();
                                            JConfig_KF_RelativePaths kfrule = new JConfig_KF_RelativePaths();
                                            kfrule.Sbase = "";
                                            kfrule.patterns = new List<string>();
                                            kfrule.patterns.Add(item.PsfConfigs.FRF_pattern);
                                            kfrule.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                            kfrule.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                            kf.relativePaths.Add(kfrule);
                                            theFrfFixup.config.frf.knownFolders.Add(kf);
                                        }
                                    }
                                    else
                                    {


                                        // Otherwise at most one known folder is added, and
                                        // LocalAppData takes priority over RoamingAppData when
                                        // both are set. Either one uses ".*", so every file under
                                        // it matches rather than the user's pattern.
                                        if (item.PsfConfigs.FRF_IsAppDataLocal == true)
                                        {
                                            JConfig_KnownFolders kf = new JConfig_KnownFolders();
                                            kf.id = "LocalAppData";
                                            kf.relativePaths = new List<JConfig_KF_RelativePaths>();
                                            JConfig_KF_RelativePaths kfrule = new JConfig_KF_RelativePaths();
                                            kfrule.Sbase = "";
                                            kfrule.patterns = new List<string>();
                                            kfrule.patterns.Add(@".*");
                                            kfrule.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                            kfrule.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                            kf.relativePaths.Add(kfrule);
                                            theFrfFixup.config.frf.knownFolders.Add(kf);
                                        }
                                        else
                                        {
                                            if (item.PsfConfigs.FRF_IsAppDataRoaming == true)
                                            {
                                                JConfig_KnownFolders kf = new JConfig_KnownFolders();
                                                kf.id = "RoamingAppData";
                                                kf.relativePaths = new List<JConfig_KF_RelativePaths>();
                                                JConfig_KF_RelativePaths kfrule = new JConfig_KF_RelativePaths();
                                                kfrule.Sbase = "";
                                                kfrule.patterns = new List<string>();
                                                kfrule.patterns.Add(@".*");
                                                kfrule.redirectTargetBase = item.PsfConfigs.FRF_redirectTargetBase;
                                                kfrule.IsReadOnly = item.PsfConfigs.FRF_IsReadOnly;
                                                kf.relativePaths.Add(kfrule);
                                                theFrfFixup.config.frf.knownFolders.Add(kf);
                                            }
                                        }
                                    }



                                    ProcessForEveryoneElse.fixups.Add(theFrfFixup);
                                }

                                // The dynamic library fixup uses RememberedLocation_DynamicLibrary
                                // in the same way as the trace fixup.
                                if (item.PsfConfigs.InjectDynamicLibrary == true)
                                {
                                    JConfigFixup theDynLibFixup = new JConfigFixup();
                                    theDynLibFixup.dll = "DynamicLibraryFixup.dll"; // Let the functions below add in a path for VFS or not.
                                    theDynLibFixup.config = new JConfig_FixupConfig();
                                    theDynLibFixup.config.dynlib = new JConfig_FixupConfig_DynamicLibraries();
                                    if (RememberedLocation_DynamicLibrary.Length > 0)
                                    {
                                        theDynLibFixup.dll = Statics.RemoveXBitFromString(RememberedLocation_DynamicLibrary);
                                        Debug.WriteLine("PsfTooling DynamicLibrary was remembered as " + theDynLibFixup.dll);
                                    }
                                    else
                                    {
                                        cFileName cfn_dll = cfn_WorkDir;
                                        if (UsePVADStyle.IsChecked == true) cfn_dll.ConvertToRelative(PVAD.Text); else cfn_dll.ConvertToVFS();
                                        RememberedLocation_DynamicLibrary = cfn_dll.GetFullName() + "\\" + theDynLibFixup.dll; //This one may vary in the default location
                                        theDynLibFixup.dll = RememberedLocation_DynamicLibrary;
                                        Debug.WriteLine("PsfTooling DynamicLibrary will now be remembered as " + theDynLibFixup.dll);
                                    }
                                    if (item.PsfConfigs.InjectDynamicLibrary == true)
                                    {
                                        // Package DLL use is forced, and the DLL list is filled by
                                        // AddDllsToDynlib, which is told whether VFS references
                                        // are in use.
                                        theDynLibFixup.config.dynlib.forcePackageDllUse = true;
                                        AddDllsToDynlib(theDynLibFixup.config.dynlib, item.PsfConfigs.UseVFSRef == true);
                                    }
                                    else
                                    {
                                        theDynLibFixup.config.dynlib.forcePackageDllUse = false;
                                    }

                                    ProcessForEveryoneElse.fixups.Add(theDynLibFixup);
                                }

                                // The registry legacy fixup keeps its path in
                                // RememberedLocation_RegLegacy in the same way.
                                if (item.PsfConfigs.InjectRegLegacy == true)
                                {
                                    JConfigFixup theRegLegacyFixup = new JConfigFixup();
                                    theRegLegacyFixup.dll = "RegLegacyFixups.dll"; // Let the functions below add in a path for VFS or not.
                                    theRegLegacyFixup.config = new JConfig_FixupConfig();
                                    theRegLegacyFixup.config.reglegacy = new JConfig_FixupConfig_RegLegacyFixups();
                                    if (RememberedLocation_RegLegacy.Length > 0)
                                    {
                                        theRegLegacyFixup.dll = Statics.RemoveXBitFromString(RememberedLocation_RegLegacy);
                                        Debug.WriteLine("PsfTooling RegLegacy was remembered as " + theRegLegacyFixup.dll);
                                    }
                                    else
                                    {
                                        cFileName cfn_dll = cfn_WorkDir;
                                        if (UsePVADStyle.IsChecked == true) cfn_dll.ConvertToRelative(PVAD.Text); else cfn_dll.ConvertToVFS();
                                        RememberedLocation_RegLegacy = cfn_dll.GetFullName() + "\\" + theRegLegacyFixup.dll; //This one may vary in the default location
                                        theRegLegacyFixup.dll = RememberedLocation_RegLegacy;
                                        Debug.WriteLine("PsfTooling RegLegacy will now be remembered as " + theRegLegacyFixup.dll);
                                    }

                                    // One remediation is created per RegLegacyItems entry, copied
                                    // field by field, with its single pattern wrapped in a
                                    // one-item list. An empty RegLegacyItems gives a fixup with an
                                    // empty remediations list.
                                    theRegLegacyFixup.config.reglegacy.remediations = new List<JConfig_FixupConfig_RegLegacyFixups_Remediation>();
                                    for (int t = 0; t < item.PsfConfigs.RegLegacyItems.Count; t++)
                                    {
                                        JConfig_FixupConfig_RegLegacyFixups_Remediation ReLegItem = new JConfig_FixupConfig_RegLegacyFixups_Remediation();
                                        ReLegItem.type = item.PsfConfigs.RegLegacyItems[t].type;
                                        ReLegItem.hive = item.PsfConfigs.RegLegacyItems[t].hive;
                                        ReLegItem.patterns = new List<string>() { item.PsfConfigs.RegLegacyItems[t].pattern };
                                        ReLegItem.access = item.PsfConfigs.RegLegacyItems[t].access;
                                        theRegLegacyFixup.config.reglegacy.remediations.Add(ReLegItem);

                                    }
                                    ProcessForEveryoneElse.fixups.Add(theRegLegacyFixup);
                                }
                                if (item.PsfConfigs.InjectEnvVar == true)
                                {
                                    // When InjectEnvVar is set but EnvVarlist is null or empty, no
                                    // environment variable fixup is added at all.
                                    if ((EnvVarlist != null) && (EnvVarlist.Count > 0) )
                                    {
                                        JConfigFixup theEnvVarFixup = new JConfigFixup();
                                        theEnvVarFixup.dll = "EnvVarFixup.dll"; // Let the functions below add in a path for VFS or not.
                                        theEnvVarFixup.config = new JConfig_FixupConfig();
                                        theEnvVarFixup.config.envvar = new JConfig_FixupConfig_EnvVarFixups();
                                        if (RememberedLocation_EnvVar.Length > 0)
                                        {
                                            theEnvVarFixup.dll = Statics.RemoveXBitFromString(RememberedLocation_EnvVar);
                                            Debug.WriteLine("PsfTooling EnvVar was remembered as " + theEnvVarFixup.dll);
                                        }
                                        else
                                        {
                                            cFileName cfn_dll = cfn_WorkDir;
                                            if (UsePVADStyle.IsChecked == true) cfn_dll.ConvertToRelative(PVAD.Text); else cfn_dll.ConvertToVFS();
                                            RememberedLocation_EnvVar = cfn_dll.GetFullName() + "\\" + theEnvVarFixup.dll; //This one may vary in the default location
                                            theEnvVarFixup.dll = RememberedLocation_EnvVar;
                                            Debug.WriteLine("PsfTooling EnvVar will now be remembered as " + theEnvVarFixup.dll);
                                        }

                                        // Each Psf_EnvVar becomes one remediation carrying its
                                        // name, value and UseJsonReadOnly. The list is copied as
                                        // given, duplicates included.
                                        foreach (Psf_EnvVar item2 in EnvVarlist) {
                                            JConfig_FixupConfig_EnvVarFixups_Remediation EnvVarItem = new JConfig_FixupConfig_EnvVarFixups_Remediation();
                                            EnvVarItem.VariableName = item2.VariableName;
                                            EnvVarItem.VariableValue = item2.VariableValue;
                                            EnvVarItem.UseJsonReadOnly = item2.UseJsonReadOnly;

                                            theEnvVarFixup.config.envvar.remediations.Add(EnvVarItem);
                                        }

                                        ProcessForEveryoneElse.fixups.Add(theEnvVarFixup);

                                    }
                                }
                                // For this fixup only the waitfordebugger section is created, and
                                // none of its values are set here.
                                if (item.PsfConfigs.InjectWaitForDebugger == true)
                                {

                                    JConfigFixup theWaitForDebuggerFixup = new JConfigFixup();
                                    theWaitForDebuggerFixup.dll = "WaitForDebuggerFixup.dll"; // Let the functions below add in a path for VFS or not.
                                    theWaitForDebuggerFixup.config = new JConfig_FixupConfig();
                                    theWaitForDebuggerFixup.config.waitfordebugger = new JConfig_FixupConfig_WaitForDebuggerFixup();
                                    if (RememberedLocation_WaitFor.Length > 0)
                                    {
                                        theWaitForDebuggerFixup.dll = Statics.RemoveXBitFromString(RememberedLocation_WaitFor);
                                        Debug.WriteLine("PsfTooling WaitFor was remembered as " + theWaitForDebuggerFixup.dll);
                                    }
                                    else
                                    {
                                        cFileName cfn_dll = cfn_WorkDir;
                                        if (UsePVADStyle.IsChecked == true) cfn_dll.ConvertToRelative(PVAD.Text); else cfn_dll.ConvertToVFS();
                                        RememberedLocation_WaitFor = cfn_dll.GetFullName() + "\\" + theWaitForDebuggerFixup.dll; //This one may vary in the default location
                                        theWaitForDebuggerFixup.dll = RememberedLocation_WaitFor;
                                        Debug.WriteLine("PsfTooling WaitFor will now be remembered as " + theWaitForDebuggerFixup.dll);
                                    }

                                    ProcessForEveryoneElse.fixups.Add(theWaitForDebuggerFixup);
                                }

                            }

                            // The logged index is the process count plus one, which is the slot
                            // the catch-all takes after the launcher entry.
                            Debug.WriteLine("PsfTooling: \tApplyConfigProgID: AddProc[" + (config.GetProcCount + 1).ToString() + "]: " + ProcessForEveryoneElse.executable);
                            config.AddProcess(ProcessForEveryoneElse);
                        } else Debug.WriteLine("PsfTooling: ApplyConfigProgID psf processes already present.");
                    }
                    break;

                default: break;
            }

            Debug.WriteLine("PsfTooling: End ApplyConfigProgID: " + item.Name + " " + verb.Name);

        }


        /// <summary>
        /// Compares only which fixup kinds are present. For each of dynamic library, file
        /// redirection, trace, registry legacy and wait-for-debugger, the Inject flag must be true
        /// exactly when the existing process has a fixup of that kind. Settings inside the fixups
        /// and the environment variable option are not compared. Example: trace and file
        /// redirection requested, existing process has only trace and frf fixups, gives true; an
        /// extra dynlib fixup makes it false.
        /// </summary>
        private bool AreConfigsSameish(JConfig_Process existing_process, Psf_Configs psfConfigs)
        {
            bool hasDynLib = false;
            bool hasFrf = false;
            bool hasTrace = false;
            bool hasRegLegacy = false;
            bool hasWaitFor = false;
            Debug.WriteLine("PsfTooling: AreConfigsSameish");
            // A single fixup may carry several config sections, and each non-null section sets its
            // own flag.
            foreach (JConfigFixup fixup in existing_process.fixups)
            {
                if (fixup.config.dynlib != null) hasDynLib = true;
                if (fixup.config.frf != null) hasFrf = true;
                if (fixup.config.trace != null) hasTrace = true;
                if (fixup.config.reglegacy != null) hasRegLegacy = true;
                if (fixup.config.waitfordebugger != null) hasWaitFor = true;
            }

            // Any mismatch returns false at once; reaching the end means all five kinds agree.
            if (psfConfigs.InjectDynamicLibrary == true) { if (hasDynLib == false) return false; } else { if (hasDynLib == true) return false; }
            if (psfConfigs.InjectFileRedirection == true) { if (hasFrf == false) return false; } else { if (hasFrf == true) return false; }
            if (psfConfigs.InjectTrace == true) { if (hasTrace == false) return false; } else { if (hasTrace == true) return false; }
            if (psfConfigs.InjectRegLegacy == true) { if (hasRegLegacy == false) return false; } else { if (hasRegLegacy == true) return false; }
            if (psfConfigs.InjectWaitForDebugger == true) { if (hasWaitFor == false) return false; } else { if (hasWaitFor == true) return false; }

            Debug.WriteLine("PsfTooling: AreConfigsSameish: Close enough");
            return true;
        }

        /// <summary>
        /// Looks up the application whose target is proc_executable and compares its arguments with
        /// the verb's. When no such application exists, the result is false.
        /// </summary>
        private bool AreArgumentsSameish(string proc_executable, string arguments)
        {
            Debug.WriteLine("PsfTooling: AreArgumentsSameish: " + proc_executable + " " + arguments);
            JConfig_Application existing_app = config.FindApplicationByTargetProcessName(proc_executable);
            if (existing_app != null)
            {
                Debug.WriteLine("PsfTooling: AreArgumentsSameish: vs " + existing_app.arguments);
                // An exact match is tried first. Otherwise quotes and spaces are stripped from
                // both sides, and "%1" only from the verb's side. So a verb argument of "\"%1\""
                // equals an existing empty string, and "/a  /b" equals "/a /b". The verb's
                // arguments must not be null.
                if (arguments.Equals(existing_app.arguments))
                {
                    Debug.WriteLine("PsfTooling: AreArgumentsSameish: Identical");
                    return true;
                }
                else // Look a bit harder - maybe someone used some spaces.
                if (arguments.Replace("\"", "").Replace("%1", "").Replace(" ", "").Equals(existing_app.arguments.Replace("\"", "").Replace(" ", "")))
                {
                    Debug.WriteLine("PsfTooling: AreArgumentsSameish: Close enough");
                    return true;
                }
                Debug.WriteLine("PsfTooling: AreArgumentsSameish: Not similar enough");
            }
            else Debug.WriteLine("PsfTooling: AreArgumentsSameish: no app found.");
            // Reached when no application matches or when neither comparison succeeded.
            return false;
        }


    }
}
