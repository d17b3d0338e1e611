/*
 * Builds the PSF JSON configuration entries for one shortcut. ApplyConfigShortcut first resolves
 * the shortcut target, the ultimate target and the working directory, converting each either
 * relative to the PVAD folder or to VFS form according to UseVFSRef. It then fills an application
 * entry, rewriting arguments for PowerShell targets and for drive-C paths. On the first call whose
 * ultimate target is an EXE while config holds no processes, it adds a launcher process and a
 * catch-all process with the selected fixups. The fixup DLL paths are cached in the window's
 * RememberedLocation_* fields, so they persist across calls, and ConvertToMsixArgVar and
 * AddDllsToDynlib serve the argument and DLL steps.
 */
using Microsoft.Win32;
using PsfJson;
using PsfTooling;
using PsfTooling.PeInfo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.Windows.Media.Animation;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using static System.Windows.Forms.LinkLabel;
using static PsfTooling.IO;
using System.Windows.Media.Effects;
using System.Windows.Documents;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Adds one application entry to config for shortcut sc, and may add the shared process
        /// entries. scs supplies the option flags in PsfConfigs and the existing launcher path in
        /// Existing.TargetPath. PsfUltimateTarget is the real program path the launcher starts.
        /// EnvVarlist is read only when InjectEnvVar is set. Nothing is returned; every exception
        /// is caught by one of five nested handlers that each show a numbered message box, after
        /// which the rest of that nesting level is skipped.
        /// </summary>
        private void ApplyConfigShortcut(PsfShortcuts scs, PsfShortcut sc, string PsfUltimateTarget, List<Psf_EnvVar> EnvVarlist = null)
        {
            // The entry is built up step by step and handed to config.AddApplication further down,
            // so an exception thrown before that call leaves config without this application.
            PsfJson.JConfig_Application ja = new JConfig_Application(sc.TargetPath);

            // The plain names keep the paths as given, and the names ending in u hold the
            // converted copies. The plain ultimate target is still needed for the extension test,
            // and the converted one supplies the executable path and the folder for the fixup
            // DLLs.
            cFileName cfn;
            cFileName cfnu;
            cFileName puT;
            cFileName puTu;
            cFileName Wd;
            cFileName Wdu;

            // With an empty or null PVAD box the system folder becomes the base for relative
            // conversion. The start and end script fixups further down receive PVAD.Text itself,
            // so they get the empty text and not this fallback.
            string PackVFSRoot = "";
            if (PVAD.Text == null || PVAD.Text.Length == 0 ) PackVFSRoot =  Environment.GetFolderPath(Environment.SpecialFolder.System); else PackVFSRoot = PVAD.Text;

            try
            {
                cfn = new cFileName(sc.TargetPath);

                // Only UseVFSRef == false selects the form relative to PackVFSRoot; any other
                // value, including null if the option is nullable, takes the VFS form. The same
                // rule is repeated for every path converted in this method.
                cfnu = new cFileName(sc.TargetPath);
                if (scs.PsfConfigs.UseVFSRef == false)
                { cfnu.ConvertToRelative(PackVFSRoot); }
                else
                { cfnu.ConvertToVFS(); }

                try
                {
                    // The ultimate target, and not the shortcut target, is what the application
                    // entry runs. A failure while resolving it is reported as ApplyConfigShortcut
                    // 2.
                    puT = new cFileName(PsfUltimateTarget);
                    puTu = new cFileName(PsfUltimateTarget);

                    if (scs.PsfConfigs.UseVFSRef == false)
                    { puTu.ConvertToRelative(PackVFSRoot); }
                    else
                    { puTu.ConvertToVFS(); }

                    try
                    {
                        // The converted working directory is written to the entry only in the
                        // non-PowerShell branch; for PowerShell targets the working directory is
                        // instead taken from the script file's folder.
                        Wd = new cFileName(sc.WorkingDirectory);
                        Wdu = new cFileName(sc.WorkingDirectory);

                        if (scs.PsfConfigs.UseVFSRef == false)
                        { Wdu.ConvertToRelative(PackVFSRoot); }
                        else
                        { Wdu.ConvertToVFS(); }


                        // The JSON id comes from the raw shortcut target's file name without its
                        // extension, not from the ultimate target.
                        ja.id = config.ConvertNameToJsonID(cfn.GetNameNoExt());
                        // Only an explicit true turns on waiting for a debugger in the launcher.
                        ja.waitForDebugger = (sc.LauncherWaitForDebug == true);
                        try
                        {
                            Debug.WriteLine("PsfTooling UltimateTargetNameRelative " + puTu.GetFullName());
                            // The executable starts out as the converted ultimate target; the
                            // PowerShell case below replaces it, and FixUpScriptFileReference
                            // later reads whatever value it ends up with.
                            ja.executable = puTu.GetFullName();
                            // PowerShell is detected by a case-insensitive suffix test on the
                            // converted path, so any folder ending in powershell.exe matches. In
                            // that case the launcher's existing target becomes the executable and
                            // the shortcut's arguments are rebuilt around a script.
                            if (ja.executable.ToLower().EndsWith("powershell.exe"))
                            {
                                Debug.WriteLine("PsfTooling shortcut to target PowerShell.exe case.");
                                ja.executable = scs.Existing.TargetPath;
                                // When a .ps1 file is found in the arguments, that script becomes
                                // the effective target; a null result selects the wrapper-script
                                // branch below.
                                string FoundPs1File = Statics.FindTargetPs1File(sc.Arguments);
                                Debug.WriteLine("PsfTooling Ps1 file is " + FoundPs1File);

                                if ((FoundPs1File != null))
                                {
                                    cFileName cfnFilePS1 = new cFileName(FoundPs1File);
                                    if (scs.PsfConfigs.UseVFSRef == false)
                                    { cfnFilePS1.ConvertToRelative(PackVFSRoot); }
                                    else
                                    { cfnFilePS1.ConvertToVFS(); }
                                    // These two writes change the caller's shortcut and shortcut
                                    // set. Callers that read WorkingDirectory or PsfUltimateTarget
                                    // afterwards see the script's folder and the script path.
                                    sc.WorkingDirectory = cfnFilePS1.GetParent();
                                    scs.PsfUltimateTarget = FoundPs1File;

                                    // The bypass policy is prepended only when the shortcut does
                                    // not already pass an execution policy, tested
                                    // case-insensitively. For example, arguments "-File
                                    // C:\Tools\run.ps1" with that script found become
                                    // "-ExecutionPolicy Bypass -File %MsixPackageRoot%\" followed
                                    // by the converted script name, and then pass through
                                    // DoubleUpBackslashes.
                                    ja.arguments = "";
                                    if (!sc.Arguments.ToLower().Contains("-executionpolicy"))
                                    {
                                        ja.arguments = "-ExecutionPolicy Bypass ";
                                    }
                                    // Contains and Replace compare case-sensitively, so if the
                                    // script path appears with different letter case, the
                                    // arguments are kept unchanged and only pass through
                                    // DoubleUpBackslashes.
                                    if (sc.Arguments.Contains(FoundPs1File))
                                    {
                                        ja.arguments += Statics.DoubleUpBackslashes(sc.Arguments.Replace(FoundPs1File, "%MsixPackageRoot%\\" + cfnFilePS1.GetFullName()));
                                    }
                                    else
                                    {
                                        ja.arguments += Statics.DoubleUpBackslashes(sc.Arguments);
                                    }
                                    Debug.WriteLine("PsfTooling arguments are now: " + ja.arguments);
                                }
                                else
                                {
                                    // With no .ps1 file, PowerShell runs
                                    // StartMenuShellLaunchWrapperScript.ps1 from the ultimate
                                    // target's folder, and the original arguments are passed
                                    // inside one double-quoted -Arguments value whose tokens are
                                    // rewritten below.
                                    ja.arguments = "-ExecutionPolicy Bypass -File %MsixPackageRoot%\\" + puTu.GetParent() + "\\StartMenuShellLaunchWrapperScript.ps1 -Arguments ";
                                    ja.arguments += "\"";
                                    // Splitting on single spaces breaks a quoted path that
                                    // contains spaces into pieces, and only the first piece, which
                                    // starts with the drive, is converted. Consecutive spaces
                                    // yield empty tokens, and each of them is still written
                                    // followed by a space. Only drive C is recognized; paths on
                                    // other drives are copied verbatim.
                                    string[] subs = sc.Arguments.Split(' ');
                                    foreach (string s in subs)
                                    {
                                        if ((s.StartsWith("C:\\") || s.StartsWith("\"C:\\")))
                                        {
                                            // ConvertToMsixArgVar always returns its result
                                            // quoted, so each converted path shows up as a quoted
                                            // string nested inside the outer quotes.
                                            ja.arguments = ja.arguments + ConvertToMsixArgVar(s, scs.PsfConfigs.UseVFSRef, PackVFSRoot) + " ";
                                        }
                                        else if (s.StartsWith("C://") || s.StartsWith("\"C://"))
                                        {
                                            ja.arguments = ja.arguments + ConvertToMsixArgVar(s.Replace("/", "\\"), scs.PsfConfigs.UseVFSRef, PackVFSRoot) + " ";
                                        }
                                        else
                                        {
                                            ja.arguments = ja.arguments + s + " ";
                                        }
                                    }
                                    // Every token is followed by a space, so the closing quote
                                    // always comes after a trailing space.
                                    ja.arguments += "\"";
                                }
                            }
                            else
                            {
                                // Token rewriting runs only when the argument text contains "C:\"
                                // somewhere. Each token is appended to the value ja.arguments
                                // already holds, with a trailing space.
                                if (sc.Arguments.Contains("C:\\"))
                                {
                                    string[] subs = sc.Arguments.Split(' ');
                                    foreach (string s in subs)
                                    {
                                        if ((s.StartsWith("C:\\") || s.StartsWith("\"C:\\")))
                                        {
                                            ja.arguments = ja.arguments + ConvertToMsixArgVar(s, scs.PsfConfigs.UseVFSRef, PackVFSRoot) + " ";
                                        }
                                        else if (s.StartsWith("C://") || s.StartsWith("\"C://"))
                                        {
                                            ja.arguments = ja.arguments + ConvertToMsixArgVar(s.Replace("/", "\\"), scs.PsfConfigs.UseVFSRef, PackVFSRoot) + " ";
                                        }
                                        else
                                        {
                                            ja.arguments = ja.arguments + s + " ";
                                        }
                                    }
                                }
                                else
                                {
                                    // Without drive-C paths, a target not ending in .exe that has
                                    // unquoted, non-empty arguments gets them wrapped as one
                                    // quoted string. For example, the arguments /s x for a .bat
                                    // target become "/s x". Empty arguments are copied as they
                                    // are.
                                    if (!ja.executable.ToLower().EndsWith(".exe") && !sc.Arguments.StartsWith("\"") && sc.Arguments.Length > 0)
                                    {
                                        ja.arguments = "\"" + sc.Arguments + "\"";
                                    }
                                    else
                                    {
                                        ja.arguments = sc.Arguments;
                                    }
                                }
                                // A null converted working directory is written as an empty
                                // string, so the entry never carries a null working directory from
                                // this branch.
                                if (Wdu.GetFullName() != null)
                                {
                                    if (scs.PsfConfigs.UseVFSRef == false)
                                    { ja.workingdirectory = Wdu.GetFullName();  }
                                    else
                                    { ja.workingdirectory = Wdu.GetFullName(); }
                                }
                                else ja.workingdirectory = "";
                            }
                            // The monitor's bitness is chosen by analyzing the raw ultimate
                            // target's PE header. When Need64Bit reports true for its bitwin value
                            // the x64 monitor is used, otherwise the x86 one, in both cases placed
                            // under ja.executableFolder and run as admin.
                            if (scs.PsfConfigs.InjectMonitor == true)
                            {
                                ja.monitor = new JConfig_Monitor();
                                PeInfo.AnalyzedPeInfo apeinfo = new AnalyzedPeInfo(PsfUltimateTarget);
                                if (apeinfo != null && Need64Bit(apeinfo.bitwin)) { ja.monitor.executable = ja.executableFolder + "\\PsfMonitorx64.exe"; } else { ja.monitor.executable = ja.executableFolder + "\\PsfMonitorx86.exe"; };
                                ja.monitor.asadmin = true;
                            }
                            // All script settings below apply only when InjectScripts is true;
                            // otherwise the entry keeps no start or end script.
                            if (scs.PsfConfigs.InjectScripts == true)
                            {
                                // A value that is neither true nor false leaves the entry's
                                // existing stopOnScriptError untouched.
                                if (scs.PsfConfigs.StopOnScriptError == true)
                                {
                                    ja.stopOnScriptError = true;
                                }
                                else if (scs.PsfConfigs.StopOnScriptError == false)
                                {
                                    ja.stopOnScriptError = false;
                                }

                                // ByPass mode stores the literal policy switch; otherwise an empty
                                // string is stored, not null.
                                if (scs.PsfConfigs.ExecuteScriptByPassMode == true)
                                {
                                    ja.scriptExecutionMode = "-ExecutionPolicy ByPass";
                                }
                                else
                                {
                                    ja.scriptExecutionMode = "";
                                }

                                // The start script object is created only when requested, so its
                                // absence in the entry means no start script.
                                if (scs.PsfConfigs.Inject_StartScript == true)
                                {
                                    ja.startScript = new JConfig_StartScript();
                                    if (scs.PsfConfigs.StartScript_RunInVirtualEnvironment == true)
                                    {
                                        ja.startScript.runInVirtualEnvironment = true;
                                    }
                                    else
                                    {
                                        ja.startScript.runInVirtualEnvironment = false;
                                    }
                                    if (scs.PsfConfigs.StartScript_RunOnce == true)
                                    {
                                        ja.startScript.runOnce = true;
                                    }
                                    else
                                    {
                                        ja.startScript.runOnce = false;
                                    }
                                    ja.startScript.scriptArguments = scs.PsfConfigs.StartScript_scriptArguments;

                                    // The script path is resolved against the final executable,
                                    // which must already be set, and against the raw PVAD text
                                    // together with the VFS and ForceCWD options.
                                    ja.startScript.scriptPath = FixUpScriptFileReference(scs.PsfConfigs.StartScript_ScriptPath, ja.executable, PVAD.Text, scs.PsfConfigs.UseVFSRef, scs.PsfConfigs.ForceCWD);


                                    if (scs.PsfConfigs.StartScript_ShowWindow == true)
                                    {
                                        ja.startScript.showWindow = true;
                                    }
                                    else
                                    {
                                        ja.startScript.showWindow = false;
                                    }
                                    // A timeout is written only when the launcher is told to wait
                                    // for the start script.
                                    if (scs.PsfConfigs.StartScript_Wait == true)
                                    {
                                        ja.startScript.wait = true;
                                        try
                                        {
                                            // Any conversion failure, for example a negative value
                                            // such as -5 or text that is not a number, sets a
                                            // timeout of 0; a value such as 30000 is stored
                                            // unchanged.
                                            ja.startScript.timeout = Convert.ToUInt32(scs.PsfConfigs.StartScript_Timeout);
                                        }
                                        catch (Exception )
                                        {
                                            ja.startScript.timeout = 0;
                                        }
                                    }
                                    else ja.startScript.wait = false;





                                }
                                // The end script mirrors the start script, except that wait and
                                // timeout are never set for it here.
                                if (scs.PsfConfigs.Inject_EndScript == true)
                                {
                                    ja.endScript = new JConfig_EndScript();
                                    if (scs.PsfConfigs.EndScript_RunInVirtualEnvironment == true)
                                    {
                                        ja.endScript.runInVirtualEnvironment = true;
                                    }
                                    else
                                    {
                                        ja.endScript.runInVirtualEnvironment = false;
                                    }
                                    if (scs.PsfConfigs.EndScript_RunOnce == true)
                                    {
                                        ja.endScript.runOnce = true;
                                    }
                                    else
                                    {
                                        ja.endScript.runOnce = false;
                                    }
                                    ja.endScript.scriptArguments = scs.PsfConfigs.EndScript_scriptArguments;

                                    ja.endScript.scriptPath = FixUpScriptFileReference(scs.PsfConfigs.EndScript_ScriptPath, ja.executable, PVAD.Text, scs.PsfConfigs.UseVFSRef, scs.PsfConfigs.ForceCWD);

                                    if (scs.PsfConfigs.EndScript_ShowWindow == true)
                                    {
                                        ja.endScript.showWindow = true;
                                    }
                                    else
                                    {
                                        ja.endScript.showWindow = false;
                                    }
                                }
                            }

                            // The application is registered for every shortcut that gets this far,
                            // whatever the target's extension; only the process entries below
                            // depend on the extension.
                            config.AddApplication(ja);

                            try
                            {
                                // Process entries are built only for targets whose extension,
                                // compared in upper case, equals EXE.
                                if (puT.GetExt().ToUpper().Equals("EXE"))
                                {
                                    // Processes are added only while config has none, so the first
                                    // qualifying shortcut decides the fixups for the whole
                                    // configuration, and later shortcuts only log that the
                                    // processes already exist.
                                    if (config.GetProcCount == 0)
                                    {
                                        // The launcher entry carries no fixups and is added before
                                        // the catch-all ".*" entry, which keeps it first in the
                                        // process list.
                                        JConfig_Process jpLauncher = new JConfig_Process { executable = "^PsfLaunch.*" };
                                        config.AddProcess(jpLauncher);

                                        PsfJson.JConfig_Process jp = new PsfJson.JConfig_Process { executable = ".*" };

                                        // The fixup list is created only when at least one fixup
                                        // is selected; otherwise the catch-all process is added
                                        // with fixups left as its constructor made them.
                                        if (scs.PsfConfigs.InjectTrace == true
                                        || scs.PsfConfigs.InjectFileRedirection == true
                                        || scs.PsfConfigs.InjectDynamicLibrary == true
                                        || scs.PsfConfigs.InjectRegLegacy == true
                                        || scs.PsfConfigs.InjectEnvVar == true
                                        || scs.PsfConfigs.InjectWaitForDebugger == true
                                        )
                                        {

                                            jp.fixups = new List<PsfJson.JConfigFixup>();
                                            if (scs.PsfConfigs.InjectTrace == true)
                                            {
                                                // Each fixup starts with its bare DLL file name and
                                                // a config object of its own kind, which the code
                                                // below fills in.
                                                PsfJson.JConfigFixup fixup = new PsfJson.JConfigFixup
                                                {
                                                    dll = "TraceFixup.dll",
                                                    config = new PsfJson.JConfig_FixupConfig
                                                    {
                                                        trace = new PsfJson.JConfig_FixupConfig_Trace()
                                                    }
                                                };

                                                // A remembered location is reused after
                                                // RemoveXBitFromString. On the first use the path is
                                                // built from the converted ultimate target's folder:
                                                // if that folder is X, the DLL becomes
                                                // X\TraceFixup.dll. That path is stored without the
                                                // RemoveXBitFromString step.
                                                if (RememberedLocation_Trace.Length > 0)
                                                {
                                                    (fixup.dll) = Statics.RemoveXBitFromString(RememberedLocation_Trace);
                                                    Debug.WriteLine("PsfTooling TRACE was remembered as " + fixup.dll);
                                                }
                                                else
                                                {
                                                    cFileName cf = puTu;
                                                    RememberedLocation_Trace = cf.GetParent() + @"\" + fixup.dll;
                                                    fixup.dll = RememberedLocation_Trace;
                                                    Debug.WriteLine("PsfTooling TRACE will now be remembered as " + fixup.dll);
                                                }

                                                // ETW selects the event log method; anything else
                                                // selects printf.
                                                if (scs.PsfConfigs.TraceUsesEtw == true) fixup.config.trace.traceMethod = JConfig_TraceMethodValues.eventlog; else fixup.config.trace.traceMethod = JConfig_TraceMethodValues.printf;
                                                // The default trace level is always trace, for every
                                                // category that is not set otherwise.
                                                fixup.config.trace.tracelevels = new JConfig_TraceLevel { Sdefault = JConfig_TraceValues.always };


                                                if (scs.PsfConfigs.TraceWaitForDebugger == true) fixup.config.trace.waitForDebugger = true; else fixup.config.trace.waitForDebugger = false;

                                                // The fixups are appended in a fixed order: trace,
                                                // file redirection, registry, dynamic library,
                                                // environment variables, wait for debugger.
                                                jp.fixups.Add(fixup);

                                            }
                                            if (scs.PsfConfigs.InjectFileRedirection == true)
                                            {
                                                PsfJson.JConfigFixup fixup = new PsfJson.JConfigFixup
                                                {
                                                    dll = "FileRedirectionFixup.dll",
                                                    config = new PsfJson.JConfig_FixupConfig
                                                    {
                                                        frf = new PsfJson.JConfig_FixupConfig_RedirectedPaths()
                                                    }
                                                };

                                                // File redirection uses the same remember-or-build
                                                // rule as trace, with its own RememberedLocation
                                                // field.
                                                if (RememberedLocation_FileRedirection.Length > 0)
                                                {
                                                    (fixup.dll) = Statics.RemoveXBitFromString(RememberedLocation_FileRedirection);
                                                    Debug.WriteLine("PsfTooling FRF was remembered as " + fixup.dll);
                                                }
                                                else
                                                {
                                                    cFileName cf = puTu;
                                                    RememberedLocation_FileRedirection = cf.GetParent() + @"\" + fixup.dll;
                                                    fixup.dll = RememberedLocation_FileRedirection;
                                                    Debug.WriteLine("PsfTooling FRF will now be remembered as " + fixup.dll);
                                                }

                                                // The list of package-relative rules is created even
                                                // when no rule gets added, so the entry holds an
                                                // empty list rather than none.
                                                fixup.config.frf.packageRelative = new List<PsfJson.JConfig_PackageRelative>();

                                                // The exclusion rule lists binary and font types
                                                // with case-insensitive character classes, each
                                                // anchored at the end of the name. The zip pattern
                                                // is not anchored, so a name such as a.zip.bak also
                                                // matches.
                                                if (scs.PsfConfigs.FRF_IsExclusion == true)
                                                {
                                                    PsfJson.JConfig_PackageRelative pr = new PsfJson.JConfig_PackageRelative
                                                    {
                                                        Sbase = scs.PsfConfigs.FRF_base,
                                                        patterns = new List<string>()

                                                    };
                                                    pr.patterns.Add(@".*\.[eE][xX][eE]$");
                                                    pr.patterns.Add(@".*\.[dD][lL][lL]$");
                                                    pr.patterns.Add(@".*\.[tT][lL][bB]$");
                                                    pr.patterns.Add(@".*\.[oO][cC][xX]$");
                                                    pr.patterns.Add(@".*\.[cC][oO][mM]$");
                                                    pr.patterns.Add(@".*\.[fF][oO][nN]$");
                                                    pr.patterns.Add(@".*\.[tT][tT][cC]$");
                                                    pr.patterns.Add(@".*\.[tT][tT][fF]$");
                                                    pr.patterns.Add(@".*\.[zZ][iI][pP].*");
                                                    // IsExclusion is copied from the flag, which is true
                                                    // on this path.
                                                    pr.IsExclusion = scs.PsfConfigs.FRF_IsExclusion;
                                                    fixup.config.frf.packageRelative.Add(pr);
                                                }
                                                // The general rule is created in every case but is
                                                // added only when FRF_IsGeneral is set, using the
                                                // user's single pattern, base, redirect target and
                                                // read-only flag.
                                                PsfJson.JConfig_PackageRelative pr2 = new PsfJson.JConfig_PackageRelative
                                                {
                                                };
                                                if (scs.PsfConfigs.FRF_IsGeneral == true)
                                                {
                                                    pr2.Sbase = scs.PsfConfigs.FRF_base;
                                                    pr2.patterns = new List<string>();
                                                    pr2.patterns.Add(scs.PsfConfigs.FRF_pattern);
                                                    pr2.redirectTargetBase = scs.PsfConfigs.FRF_redirectTargetBase;
                                                    pr2.IsReadOnly = scs.PsfConfigs.FRF_IsReadOnly;
                                                    fixup.config.frf.packageRelative.Add(pr2);

                                                }

                                                // The known-folder list is always created, so an
                                                // empty list means no known-folder redirection.
                                                fixup.config.frf.knownFolders = new List<PsfJson.JConfig_KnownFolders>();


                                                // With all known folders, each name in VFS_Vars gets
                                                // one rule with an empty base and the user's
                                                // pattern. Otherwise only the local and roaming
                                                // AppData folders can be added, each with the
                                                // match-all pattern ".*" instead of the user's
                                                // pattern.
                                                if (scs.PsfConfigs.FRF_IsAllKnownFolders == true)
                                                {
                                                    foreach (string vfsvar in VFS_Vars)
                                                    {
                                                        PsfJson.JConfig_KnownFolders knownFolder = new PsfJson.JConfig_KnownFolders
                                                        {
                                                            id = vfsvar,
                                                            relativePaths = new List<PsfJson.JConfig_KF_RelativePaths>()
                                                        };
                                                        PsfJson.JConfig_KF_RelativePaths pr3 = new PsfJson.JConfig_KF_RelativePaths
                                                        {
                                                            Sbase = "",
                                                            patterns = new List<string>()
                                                        };
                                                        pr3.patterns.Add(scs.PsfConfigs.FRF_pattern);
                                                        pr3.redirectTargetBase = scs.PsfConfigs.FRF_redirectTargetBase;
                                                        pr3.IsReadOnly = scs.PsfConfigs.FRF_IsReadOnly;
                                                        knownFolder.relativePaths.Add(pr3); 
                                                        fixup.config.frf.knownFolders.Add(knownFolder);
                                                    }
                                                }
                                                else
                                                {
                                                    if (scs.PsfConfigs.FRF_IsAppDataLocal == true)
                                                    {
                                                        PsfJson.JConfig_KnownFolders knownFolder = new PsfJson.JConfig_KnownFolders
                                                        {
                                                            id = "LocalAppData",
                                                            relativePaths = new List<PsfJson.JConfig_KF_RelativePaths>()
                                                        };
                                                        PsfJson.JConfig_KF_RelativePaths pr3 = new PsfJson.JConfig_KF_RelativePaths
                                                        {
                                                            Sbase = "",
                                                            patterns = new List<string>()
                                                        };
                                                        pr3.patterns.Add(@".*");
                                                        pr3.redirectTargetBase = scs.PsfConfigs.FRF_redirectTargetBase;
                                                        pr3.IsReadOnly = scs.PsfConfigs.FRF_IsReadOnly;
                                                        knownFolder.relativePaths.Add(pr3);
                                                        fixup.config.frf.knownFolders.Add(knownFolder);
                                                    }
                                                    if (scs.PsfConfigs.FRF_IsAppDataRoaming == true)
                                                    {
                                                        PsfJson.JConfig_KnownFolders knownFolder = new PsfJson.JConfig_KnownFolders
                                                        {
                                                            id = "RoamingAppData",
                                                            relativePaths = new List<PsfJson.JConfig_KF_RelativePaths>()
                                                        };
                                                        PsfJson.JConfig_KF_RelativePaths pr3 = new PsfJson.JConfig_KF_RelativePaths
                                                        {
                                                            Sbase = "",
                                                            patterns = new List<string>()
                                                        };
                                                        pr3.patterns.Add(@".*");
                                                        pr3.redirectTargetBase = scs.PsfConfigs.FRF_redirectTargetBase;
                                                        pr3.IsReadOnly = scs.PsfConfigs.FRF_IsReadOnly;
                                                        knownFolder.relativePaths.Add(pr3);
                                                        fixup.config.frf.knownFolders.Add(knownFolder);
                                                    }
                                                }


                                                jp.fixups.Add(fixup);

                                            }

                                            // The registry fixup gets one remediation per
                                            // RegLegacyItems entry, each with a one-element
                                            // pattern list; an empty item list produces an empty
                                            // remediation list.
                                            if (scs.PsfConfigs.InjectRegLegacy == true)
                                            {
                                                PsfJson.JConfigFixup fixup = new PsfJson.JConfigFixup
                                                {
                                                    dll = "RegLegacyFixups.dll",
                                                    config = new PsfJson.JConfig_FixupConfig
                                                    {
                                                        reglegacy = new PsfJson.JConfig_FixupConfig_RegLegacyFixups()
                                                    }
                                                };

                                                if (RememberedLocation_RegLegacy.Length > 0)
                                                {
                                                    (fixup.dll) = Statics.RemoveXBitFromString(RememberedLocation_RegLegacy);
                                                    Debug.WriteLine("PsfTooling RegLegacy was remembered as " + fixup.dll);
                                                }
                                                else
                                                {
                                                    cFileName cf = puTu;
                                                    RememberedLocation_RegLegacy = cf.GetParent() + @"\" + fixup.dll;
                                                    fixup.dll = RememberedLocation_RegLegacy;
                                                    Debug.WriteLine("PsfTooling Reglegacy will now be remembered as " + fixup.dll);
                                                }

                                                // The list is created before the loop, so a fixup
                                                // with no items still serializes a list.
                                                fixup.config.reglegacy.remediations = new List<PsfJson.JConfig_FixupConfig_RegLegacyFixups_Remediation>();
                                                for (int i = 0; i < scs.PsfConfigs.RegLegacyItems.Count; i++)
                                                {
                                                    PsfJson.JConfig_FixupConfig_RegLegacyFixups_Remediation remediation = new PsfJson.JConfig_FixupConfig_RegLegacyFixups_Remediation();
                                                    remediation.type = scs.PsfConfigs.RegLegacyItems[i].type;
                                                    remediation.hive = scs.PsfConfigs.RegLegacyItems[i].hive;
                                                    remediation.patterns = new List<string> { scs.PsfConfigs.RegLegacyItems[i].pattern };
                                                    remediation.access = scs.PsfConfigs.RegLegacyItems[i].access;
                                                    fixup.config.reglegacy.remediations.Add(remediation);
                                                }
                                                Debug.WriteLine("PsfTooling: Shortcut RegLegacy added to Json config");
                                                jp.fixups.Add(fixup);
                                            }
                                            if (scs.PsfConfigs.InjectDynamicLibrary == true)
                                            {
                                                // The dynamic library fixup always forces use of
                                                // DLLs from the package; its mappings are filled by
                                                // AddDllsToDynlib.
                                                PsfJson.JConfigFixup fixup = new PsfJson.JConfigFixup
                                                {
                                                    dll = "DynamicLibraryFixup.dll",
                                                    config = new PsfJson.JConfig_FixupConfig
                                                    {
                                                        dynlib = new PsfJson.JConfig_FixupConfig_DynamicLibraries
                                                        {
                                                            forcePackageDllUse = true
                                                        }
                                                    }
                                                };

                                                if (RememberedLocation_DynamicLibrary.Length > 0)
                                                {
                                                    (fixup.dll) = Statics.RemoveXBitFromString(RememberedLocation_DynamicLibrary);
                                                    Debug.WriteLine("PsfTooling DynamicLibrary was remembered as " + fixup.dll);
                                                }
                                                else
                                                {
                                                    cFileName cf = puTu;
                                                    RememberedLocation_DynamicLibrary = cf.GetParent() + @"\" + fixup.dll;
                                                    fixup.dll = RememberedLocation_DynamicLibrary;
                                                    Debug.WriteLine("PsfTooling DynamicLibrary will now be remembered as " + fixup.dll);
                                                }

                                                // A failure while collecting DLLs shows its own
                                                // message box, but the fixup is still appended
                                                // afterwards, with whatever mappings were gathered
                                                // before the failure.
                                                try
                                                {
                                                    //add files
                                                    AddDllsToDynlib(fixup.config.dynlib, (scs.PsfConfigs.UseVFSRef == true));

                                                    //end add files
                                                    Debug.WriteLine("PsfTooling Done adding dlls");

                                                    // The summary is written only to the debug output
                                                    // and lists each mapping's name, file path and
                                                    // architecture, or reports that no DLLs were found.
                                                    string outstring = "InjectDynamicLibrary: " + fixup.config.dynlib.forcePackageDllUse + "\n";
                                                    if (fixup.config.dynlib.mappings.Count == 0)
                                                        outstring += "     No DLLS found!\n";
                                                    else
                                                    {
                                                        
                                                        outstring += "     " + fixup.config.dynlib.mappings.Count.ToString() + " mappings found.\n";
                                                        foreach (var mapping in fixup.config.dynlib.mappings)
                                                        { outstring += "        " + mapping.name + " : " + mapping.filepath + " (" + mapping.architecture + ")\n"; }
                                                    }
                                                    Debug.WriteLine("PsfTooling: Shortcut AddDllsToDynLib added to Json config: " + outstring);
                                                }
                                                catch (Exception eex)
                                                {
                                                    MessageBox.Show(eex.Message, "Error in Applying Dlls");
                                                }
                                                jp.fixups.Add(fixup);
                                            }

                                            //add EnvVar
                                            if (scs.PsfConfigs.InjectEnvVar == true)
                                            {
                                                // The environment variable fixup is added only when
                                                // the list has entries; with the flag set and the
                                                // list null or empty, no fixup is written.
                                                if (EnvVarlist != null && EnvVarlist.Count > 0)
                                                {
                                                    PsfJson.JConfigFixup fixup = new PsfJson.JConfigFixup
                                                    {
                                                        dll = "EnvVarFixup.dll",
                                                        config = new PsfJson.JConfig_FixupConfig
                                                        {
                                                            envvar = new PsfJson.JConfig_FixupConfig_EnvVarFixups()
                                                        }
                                                    };

                                                    if (RememberedLocation_EnvVar.Length > 0)
                                                    {
                                                        (fixup.dll) = Statics.RemoveXBitFromString(RememberedLocation_EnvVar);
                                                        Debug.WriteLine("PsfTooling EnvVar was remembered as " + fixup.dll);
                                                    }
                                                    else
                                                    {
                                                        cFileName cf = puTu;
                                                        RememberedLocation_EnvVar = cf.GetParent() + @"\" + fixup.dll;
                                                        fixup.dll = RememberedLocation_EnvVar;
                                                        Debug.WriteLine("PsfTooling EnvVar will now be remembered as " + fixup.dll);
                                                    }

                                                    // The remediations list is not created here, so it
                                                    // has to exist on the new object; a null list would
                                                    // throw, and the failure would be reported as
                                                    // ApplyConfigShortcut 5.
                                                    foreach (Psf_EnvVar envvar in EnvVarlist)
                                                    {
                                                        PsfJson.JConfig_FixupConfig_EnvVarFixups_Remediation remediation = new PsfJson.JConfig_FixupConfig_EnvVarFixups_Remediation();
                                                        remediation.VariableName = envvar.VariableName;
                                                        remediation.VariableValue = envvar.VariableValue;
                                                        remediation.UseJsonReadOnly = envvar.UseJsonReadOnly;
                                                        fixup.config.envvar.remediations.Add(remediation);
                                                    }
                                                    Debug.WriteLine("PsfTooling: Shortcut Envars added to Json config.");
                                                    jp.fixups.Add(fixup);
                                                }
                                            }
                                            //end add EnvVar

                                            //add WaitForDebugger
                                            if (scs.PsfConfigs.InjectWaitForDebugger == true)
                                            {
                                                // The wait-for-debugger fixup carries an empty
                                                // config object; only its DLL location is resolved.
                                                PsfJson.JConfigFixup fixup = new PsfJson.JConfigFixup
                                                {
                                                    dll = "WaitForDebuggerFixup.dll",
                                                    config = new PsfJson.JConfig_FixupConfig
                                                    {
                                                        waitfordebugger = new PsfJson.JConfig_FixupConfig_WaitForDebuggerFixup()
                                                    }
                                                };

                                                if (RememberedLocation_WaitFor.Length > 0)
                                                {
                                                    (fixup.dll) = Statics.RemoveXBitFromString(RememberedLocation_WaitFor);
                                                    Debug.WriteLine("PsfTooling WaitFor was remembered as " + fixup.dll);
                                                }
                                                else
                                                {
                                                    cFileName cf = puTu;
                                                    RememberedLocation_WaitFor = cf.GetParent() + @"\" + fixup.dll;
                                                    fixup.dll = RememberedLocation_WaitFor;
                                                    Debug.WriteLine("PsfTooling WaitFor will now be remembered as " + fixup.dll);
                                                }


                                                Debug.WriteLine("PsfTooling: Shortcut WaitForDebugger added to Json config");
                                                jp.fixups.Add(fixup);
                                            }
                                            //end add WaitForDebugger

                                        }
                                        // The catch-all process is added after its fixups are
                                        // complete, and also when none were selected.
                                        config.AddProcess(jp);

                                    }
                                    else
                                    {
                                        Debug.WriteLine("PsfTooling: ApplyConfigShortcut psf processes already present.");
                                    }

                                }

                            }
                            catch (Exception eeex)
                            {
                                // Failures while adding processes land here. The application entry
                                // is already registered at that point, but the processes may be
                                // missing or only partly built.
                                MessageBox.Show(eeex.Message, "ApplyConfigShortcut 5");
                            }
                        }
                        catch (Exception eeex)
                        {
                            // Failures while filling the entry land here, including those from the
                            // argument, monitor, script and AddApplication steps.
                            MessageBox.Show(eeex.Message, "ApplyConfigShortcut 4");
                        }
                    }
                    catch (Exception eeex)
                    {
                        // Failures in converting the working directory land here, before any field
                        // of the entry is set.
                        MessageBox.Show(eeex.Message, "ApplyConfigShortcut 3");
                    }
                }
                catch (Exception eeex)
                {
                    // Failures in resolving or converting the ultimate target land here.
                    MessageBox.Show(eeex.Message, "ApplyConfigShortcut 2");
                }
            }
            catch (Exception eeex)
            {
                // Failures in converting the shortcut target land here, and nothing is added to
                // config.
                MessageBox.Show(eeex.Message, "ApplyConfigShortcut 1");
            }

            // All exceptions are caught above, so this line is reached after both success and
            // failure.
            Debug.WriteLine("PsfTooling ApplyShortcut end.");
        }

        /// <summary>
        /// Rewrites one argument token as a package-root path. The surrounding quotes are removed,
        /// the path is converted relative to UsePVAD or to VFS form, and "%MsixPackageRoot%\" is
        /// prepended.
        /// </summary>
        private string ConvertToMsixArgVar(string filepathin, bool? UseVFSRef, string UsePVAD)
        {
            string result;
            // The quotes are removed before conversion so that the path parser sees a bare path;
            // the original token is still checked later for a leading quote.
            string filepath_v = DeQuote(filepathin);
            Debug.WriteLine("ConvertToMsixArgVar in: " + filepathin);
            Debug.WriteLine("ConvertToMsixArgVar dq: " + filepath_v);

            cFileName fnMsix = new cFileName(filepath_v);
            // Only an explicit false selects the PVAD-relative form; null and true both take the
            // VFS form.
            if (UseVFSRef == false)
            {
                fnMsix.ConvertToRelative(UsePVAD);
                filepath_v = "%MsixPackageRoot%\\" + fnMsix.GetFullName();
            }
            else
            {
                fnMsix.ConvertToVFS();
                filepath_v = "%MsixPackageRoot%\\" + fnMsix.GetFullName();
            }

            // Both branches prepend %MsixPackageRoot%, so the third test always holds and the
            // result is always quoted. For example, C:\Data\a.txt returns "%MsixPackageRoot%\"
            // plus the converted name, inside double quotes.
            if (filepathin.StartsWith("\"") || filepath_v.Contains(' ') || filepath_v.Contains("%MsixPackageRoot%"))
            {
                result = '"' + filepath_v + '"';
            }
            else
            {
                result = filepath_v;
            }
            Debug.WriteLine("ConvertToMsixArgVar XV: " + result);
            return result;
        }
        /// <summary>
        /// Fills the dynamic library mappings from each PVAD_PotentialItems entry, passing the VFS
        /// flag along. With an empty item list, dynlib is left as it was.
        /// </summary>
        public void AddDllsToDynlib(PsfJson.JConfig_FixupConfig_DynamicLibraries dynlib,bool AllwaysUseVFSREf)
        {
            if (PVAD_PotentialItems.Count > 0)
            {
                foreach (PVAD_PotentialItem pi in PVAD_PotentialItems)
                {
                    // Each item's Path is passed to AddDllsToDynLib, a separate method whose name
                    // differs only in letter case. The string it returns is not stored.
                    string resultstr = AddDllsToDynLib(dynlib,pi.Path,AllwaysUseVFSREf);
                }
            }
        }
    }
}
