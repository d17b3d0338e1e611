/*
 * Turns the executables and file-type association entries chosen in the tool's lists into entries
 * of the shared config object, then shows the updated JSON. ApplyExecutables works only while
 * config holds no processes, so it is the first Added executable that gets them. It adds a
 * launcher process and a catch-all main process, which carries one fixup for each Inject flag that
 * is set. Each fixup DLL path is worked out once and kept in a RememberedLocation field for later
 * calls. The association methods walk FTAs, ProgIDs, URL handlers and Classes\Applications
 * entries, passing each shell verb with a tag and a running index to ApplyConfigFTA or
 * ApplyConfigProgID. Every loop skips entries already marked IsProcessedIntoActionList and marks
 * each entry it visits, so pressing a button again does not add them twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static PsfTooling.UserControlComponents.UCForJson;

namespace PsfTooling
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        // =======================================================================
        //  Main loop - all executables
        // =======================================================================

        private void ApplyExecutables(List<PsfExe> PsfExesList, List<Psf_EnvVar> EnvVarlist = null)
        {
            // When config is null nothing happens and no executable is marked, so every entry
            // stays eligible for a later call once config exists.
            if (config != null)
            {
                //  Loop through contents of executables ...
                foreach (PsfExe Exe in PsfExesList)
                {
                    // Marked entries are skipped outright, and the mark is set at the end of this
                    // block for every visited entry. An entry visited while not Added is therefore
                    // also marked and is passed over on later calls.
                    if (!Exe.IsProcessedIntoActionList)
                    {
                        // Only executables flagged Added add anything to config; the rest are only
                        // marked as processed.
                        if (Exe.Added)
                        {
                            // Processes are built only while config holds none. Within a run only
                            // the first Added executable builds them, and any later Added
                            // executable, in this call or a later one, takes the else branch and
                            // its Inject settings are not used.
                            if (config.GetProcCount == 0)
                            {
                                //  operation for launcher processes
                                PsfJson.JConfig_Process config_process_1 = new PsfJson.JConfig_Process() { executable = @"^PsfLaunch.*" };
                                // The launcher entry matches names that begin with PsfLaunch, gets
                                // no fixups and is added to config before the catch-all ".*" main
                                // entry.
                                config.AddProcess(config_process_1);

                                //  operation for main process
                                PsfJson.JConfig_Process config_process_2 = new PsfJson.JConfig_Process() { executable = ".*" };
                                // The fixups list is created only if at least one Inject flag is
                                // exactly true. Each Add below sits inside a block guarded by one
                                // of these same flags, so Add never meets a null list; with no
                                // flag set, the main process is added with fixups left unset.
                                if (Exe.PsfConfigs.InjectTrace == true || Exe.PsfConfigs.InjectFileRedirection == true || Exe.PsfConfigs.InjectRegLegacy == true
                                    || Exe.PsfConfigs.InjectDynamicLibrary == true || Exe.PsfConfigs.InjectEnvVar == true || Exe.PsfConfigs.InjectWaitForDebugger == true)
                                    config_process_2.fixups = new List<PsfJson.JConfigFixup>();

                                if (Exe.PsfConfigs.InjectTrace==true)
                                {
                                    // The DLL starts as a bare file name, and that name becomes
                                    // the file part of the path built below when none is
                                    // remembered yet.
                                    PsfJson.JConfigFixup config_process_2_fixup_1 = new PsfJson.JConfigFixup()
                                    { dll = "TraceFixup.dll",
                                      config = new PsfJson.JConfig_FixupConfig()
                                        {
                                            trace = new PsfJson.JConfig_FixupConfig_Trace()
                                        }  
                                    };
                                    // An empty RememberedLocation_Trace means no path has been
                                    // worked out yet. The first time, the path is built and stored
                                    // raw. On later uses the stored value is passed through
                                    // Statics.RemoveXBitFromString, so only first and later uses
                                    // differ.
                                    if (RememberedLocation_Trace.Length > 0)
                                    {
                                        config_process_2_fixup_1.dll = Statics.RemoveXBitFromString(RememberedLocation_Trace);
                                        Debug.WriteLine("PsfTooling Trace was remembered as " + config_process_2_fixup_1.dll);
                                    }
                                    else
                                    {
                                        // The folder comes from the executable's own folder and is
                                        // converted by the UsePVADStyle box as it is checked right
                                        // now: relative to the PVAD text, or to VFS form. If
                                        // GetFullName returned "Folder\Sub", the stored path would
                                        // be "Folder\Sub\TraceFixup.dll".
                                        cFileName fn = new cFileName(Exe.GetExePathFolder);
                                        if (UsePVADStyle.IsChecked==true)
                                            fn.ConvertToRelative(PVAD.Text);
                                        else
                                            fn.ConvertToVFS();
                                        RememberedLocation_Trace = fn.GetFullName() + "\\" + config_process_2_fixup_1.dll;
                                        config_process_2_fixup_1.dll = RememberedLocation_Trace;
                                        Debug.WriteLine("PsfTooling Trace will now be remembered as " + config_process_2_fixup_1.dll);
                                    }

                                    // Only an exact true selects eventlog; false or null gives
                                    // outputDebugString.
                                    if (Exe.PsfConfigs.TraceUsesEtw==true)
                                        config_process_2_fixup_1.config.trace.traceMethod = PsfJson.JConfig_TraceMethodValues.eventlog;
                                    else
                                        config_process_2_fixup_1.config.trace.traceMethod = PsfJson.JConfig_TraceMethodValues.outputDebugString;
                                    // The default trace level is always "always". No narrower level is
                                    // exposed here.
                                    config_process_2_fixup_1.config.trace.tracelevels = new PsfJson.JConfig_TraceLevel() { Sdefault = PsfJson.JConfig_TraceValues.always };
                                    // waitForDebugger is set explicitly either way, so a null
                                    // TraceWaitForDebugger ends up as false.
                                    if (Exe.PsfConfigs.TraceWaitForDebugger==true)
                                        config_process_2_fixup_1.config.trace.waitForDebugger = true;
                                    else
                                        config_process_2_fixup_1.config.trace.waitForDebugger = false;
                                    // The order of these blocks fixes the order of fixups in the
                                    // JSON: Trace, FRF, RegLegacy, DynamicLibrary, EnvVar, then
                                    // WaitForDebugger.
                                    config_process_2.fixups.Add(config_process_2_fixup_1);

                                } // TraceFixup False

                                if (Exe.PsfConfigs.InjectFileRedirection == true)
                                {
                                    // The FRF fixup's frf object is filled below with
                                    // packageRelative entries and a knownFolders list.
                                    PsfJson.JConfigFixup config_process_2_fixup_2 = new PsfJson.JConfigFixup()
                                    { dll = "FileRedirectionFixup.dll",
                                      config = new PsfJson.JConfig_FixupConfig()
                                        {
                                            frf = new PsfJson.JConfig_FixupConfig_RedirectedPaths()
                                        }
                                    };
                                    // This variable gets its object only at the general step; the
                                    // exclusion entry uses its own separate object.
                                    PsfJson.JConfig_PackageRelative PackageRelatives;

                                    //  Set FilePath
                                    if (RememberedLocation_FileRedirection.Length > 0)
                                    {
                                        // The FRF path has its own remembered field, so each fixup
                                        // DLL keeps its own path and one does not overwrite
                                        // another.
                                        config_process_2_fixup_2.dll = Statics.RemoveXBitFromString(RememberedLocation_FileRedirection);
                                        Debug.WriteLine("PsfTooling FRF was remembered as " + config_process_2_fixup_2.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = new cFileName(Exe.GetExePathFolder);
                                        if (UsePVADStyle.IsChecked == true)
                                            fn.ConvertToRelative(PVAD.Text);
                                        else
                                            fn.ConvertToVFS();
                                        RememberedLocation_FileRedirection = fn.GetFullName() + "\\" + config_process_2_fixup_2.dll;
                                        config_process_2_fixup_2.dll = RememberedLocation_FileRedirection;
                                        Debug.WriteLine("PsfTooling FRF will now be remembered as " + config_process_2_fixup_2.dll);
                                    }

                                    // The list is always created, and stays empty when neither
                                    // FRF_IsExclusion nor FRF_IsGeneral is true.
                                    config_process_2_fixup_2.config.frf.packageRelative = new List<PsfJson.JConfig_PackageRelative>();

                                    //  GENERAL PROCESSING EXCLUSION for FRF fixup
                                    if (Exe.PsfConfigs.FRF_IsExclusion == true)
                                    {
                                        // When present, the exclusion entry comes first in
                                        // packageRelative, ahead of the general entry. It carries
                                        // FRF_base and fixed patterns but no redirectTargetBase or
                                        // IsReadOnly.
                                        PsfJson.JConfig_PackageRelative PackageRelatives_2 = new PsfJson.JConfig_PackageRelative()
                                        {
                                            Sbase = Exe.PsfConfigs.FRF_base,
                                            patterns = new List<string>()
                                        };
                                        //  SET EXCLUSIONS  //  All CASE-INSENSITIVE
                                        PackageRelatives_2.patterns.Add(@".*\.[eE][xX][eE]$");  // exe
                                        // Bracket classes give case-insensitive matching, and the
                                        // $ anchor ties the pattern to the end of the name.
                                        // "lib\Foo.Dll" matches, but "Foo.dll.config" does not.
                                        PackageRelatives_2.patterns.Add(@".*\.[dD][lL][lL]$");  // dll
                                        PackageRelatives_2.patterns.Add(@".*\.[tT][lL][bB]$");  // tlb
                                        PackageRelatives_2.patterns.Add(@".*\.[oO][cC][xX]$");  // ocx
                                        PackageRelatives_2.patterns.Add(@".*\.[cC][oO][mM]$");  // com
                                        PackageRelatives_2.patterns.Add(@".*\.[aA][uU][xX]$");  // aux
                                        PackageRelatives_2.patterns.Add(@".*\.[fF][oO][nN]$");  // fon
                                        PackageRelatives_2.patterns.Add(@".*\.[tT][tT][cC]$");  // ttc
                                        PackageRelatives_2.patterns.Add(@".*\.[tT][tT][fF]$");  // ttf
                                        // This pattern has no $ anchor, so any name with ".zip" in
                                        // any letter case followed by anything matches, e.g.
                                        // "data.zip.bak" or "x.Zipper".
                                        PackageRelatives_2.patterns.Add(@".*\.[zZ][iI][pP].*"); // zip
                                        // In this branch FRF_IsExclusion is true, so the entry is
                                        // always marked as an exclusion.
                                        PackageRelatives_2.IsExclusion = Exe.PsfConfigs.FRF_IsExclusion;
                                        config_process_2_fixup_2.config.frf.packageRelative.Add(PackageRelatives_2);
                                    }

                                    // A fresh object is created every time but added only when
                                    // FRF_IsGeneral is true; otherwise it is dropped.
                                    PackageRelatives = new PsfJson.JConfig_PackageRelative();
                                    //  GENERAL PROCESSING for FRF fixup
                                    if (Exe.PsfConfigs.FRF_IsGeneral == true)
                                    {
                                        // The general entry shares FRF_base with the exclusion
                                        // entry but redirects one user-chosen pattern.
                                        PackageRelatives.Sbase = Exe.PsfConfigs.FRF_base;
                                        PackageRelatives.patterns = new List<string>();
                                        // Only the single FRF_pattern string is used; a general
                                        // entry never gets more than one pattern here.
                                        PackageRelatives.patterns.Add(Exe.PsfConfigs.FRF_pattern);
                                        PackageRelatives.redirectTargetBase = Exe.PsfConfigs.FRF_redirectTargetBase;
                                        // redirectTargetBase and IsReadOnly are copied as they
                                        // are, so null values pass straight into the JSON object.
                                        PackageRelatives.IsReadOnly = Exe.PsfConfigs.FRF_IsReadOnly;
                                        config_process_2_fixup_2.config.frf.packageRelative.Add(PackageRelatives);
                                    }

                                    //  CONFIGURE KNOWN FOLDERS for FRF fixup
                                    config_process_2_fixup_2.config.frf.knownFolders = new List<PsfJson.JConfig_KnownFolders>();
                                    // All known folders wins over the other two options; otherwise
                                    // LocalAppData is chosen, else RoamingAppData, so at most one
                                    // of those two is added. With none set, knownFolders stays an
                                    // empty list.
                                    if (Exe.PsfConfigs.FRF_IsAllKnownFolders == true)
                                    {
                                        // One KnownFolders entry is made for each id in VFS_Vars,
                                        // each with a single relative path using an empty base and
                                        // the same FRF_pattern. Three ids give three entries with
                                        // the same pattern.
                                        foreach (string kf_id in VFS_Vars)
                                        {
                                            PsfJson.JConfig_KnownFolders Folders = new PsfJson.JConfig_KnownFolders()
                                            {
                                                id = kf_id,
                                                relativePaths = new List<PsfJson.JConfig_KF_RelativePaths>()
                                            };
                                            PsfJson.JConfig_KF_RelativePaths KFPR = new PsfJson.JConfig_KF_RelativePaths()
                                            {
                                                Sbase = "",
                                                patterns = new List<string>()
                                            };
                                            KFPR.patterns.Add(Exe.PsfConfigs.FRF_pattern);
                                            KFPR.redirectTargetBase = Exe.PsfConfigs.FRF_redirectTargetBase;
                                            KFPR.IsReadOnly = Exe.PsfConfigs.FRF_IsReadOnly;

                                            Folders.relativePaths.Add(KFPR);
                                            config_process_2_fixup_2.config.frf.knownFolders.Add(Folders);
                                        }
                                    }
                                    else
                                    {
                                        // Unlike the all-folders case, the single-folder choices
                                        // redirect everything under the folder with ".*" instead
                                        // of FRF_pattern.
                                        if (Exe.PsfConfigs.FRF_IsAppDataLocal == true)
                                        {
                                            PsfJson.JConfig_KnownFolders Folders = new PsfJson.JConfig_KnownFolders()
                                            {
                                                id = "LocalAppData",
                                                relativePaths = new List<PsfJson.JConfig_KF_RelativePaths>()
                                            };
                                            PsfJson.JConfig_KF_RelativePaths KFPR = new PsfJson.JConfig_KF_RelativePaths()
                                            {
                                                Sbase = "",
                                                patterns = new List<string>()
                                            };
                                            KFPR.patterns.Add(".*");
                                            KFPR.redirectTargetBase = Exe.PsfConfigs.FRF_redirectTargetBase;
                                            KFPR.IsReadOnly = Exe.PsfConfigs.FRF_IsReadOnly;

                                            Folders.relativePaths.Add(KFPR);
                                            config_process_2_fixup_2.config.frf.knownFolders.Add(Folders);
                                        }
                                        else
                                        {
                                            // RoamingAppData is looked at only when neither the
                                            // all-folders flag nor the LocalAppData flag is true.
                                            if (Exe.PsfConfigs.FRF_IsAppDataRoaming == true)
                                            {
                                                PsfJson.JConfig_KnownFolders Folders = new PsfJson.JConfig_KnownFolders()
                                                {
                                                    id = "RoamingAppData",
                                                    relativePaths = new List<PsfJson.JConfig_KF_RelativePaths>()
                                                };
                                                PsfJson.JConfig_KF_RelativePaths KFPR = new PsfJson.JConfig_KF_RelativePaths()
                                                {
                                                    Sbase = "",
                                                    patterns = new List<string>()
                                                };
                                                KFPR.patterns.Add(".*");
                                                KFPR.redirectTargetBase = Exe.PsfConfigs.FRF_redirectTargetBase;
                                                KFPR.IsReadOnly = Exe.PsfConfigs.FRF_IsReadOnly;

                                                Folders.relativePaths.Add(KFPR);
                                                config_process_2_fixup_2.config.frf.knownFolders.Add(Folders);
                                            }
                                        }
                                    }

                                    // The FRF fixup is added even when both its packageRelative
                                    // and knownFolders lists are empty.
                                    config_process_2.fixups.Add(config_process_2_fixup_2);

                                } // FRF FIXUP processing False

                                if (Exe.PsfConfigs.InjectRegLegacy == true)
                                {
                                    // The RegLegacy fixup follows the same remembered-path
                                    // pattern, with its remediations built from the executable's
                                    // RegLegacyItems.
                                    PsfJson.JConfigFixup config_process_2_fixup_3 = new PsfJson.JConfigFixup()
                                    { dll = "RegLegacyFixups.dll",
                                      config = new PsfJson.JConfig_FixupConfig()
                                        {
                                            reglegacy = new PsfJson.JConfig_FixupConfig_RegLegacyFixups()
                                        }
                                    };
                                    // This uses its own remembered field: empty means build and
                                    // store the path, otherwise reuse the stored value through
                                    // RemoveXBitFromString.
                                    if (RememberedLocation_RegLegacy.Length > 0)
                                    {
                                        config_process_2_fixup_3.dll = Statics.RemoveXBitFromString(RememberedLocation_RegLegacy);
                                        Debug.WriteLine("PsfTooling RegLegacy was remembered as " + config_process_2_fixup_3.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = new cFileName(Exe.GetExePathFolder);
                                        if (UsePVADStyle.IsChecked == true)
                                            fn.ConvertToRelative(PVAD.Text);
                                        else
                                            fn.ConvertToVFS();
                                        RememberedLocation_RegLegacy = fn.GetFullName() + "\\" + config_process_2_fixup_3.dll;
                                        config_process_2_fixup_3.dll = RememberedLocation_RegLegacy;
                                        Debug.WriteLine("PsfTooling RegLegacy will now be remembered as " + config_process_2_fixup_3.dll);
                                    }
                                    // There is one remediation for each RegLegacyItems entry, in
                                    // list order, and each single pattern is wrapped in a one-item
                                    // list. Two items give two remediations; no items give an
                                    // empty list, and the fixup is still added.
                                    config_process_2_fixup_3.config.reglegacy.remediations = new List<PsfJson.JConfig_FixupConfig_RegLegacyFixups_Remediation>();
                                    for (int h = 0; h < Exe.PsfConfigs.RegLegacyItems.Count; h++)
                                    {
                                        PsfJson.JConfig_FixupConfig_RegLegacyFixups_Remediation PRLItem = new PsfJson.JConfig_FixupConfig_RegLegacyFixups_Remediation();
                                        PRLItem.type = Exe.PsfConfigs.RegLegacyItems[h].type;
                                        PRLItem.hive = Exe.PsfConfigs.RegLegacyItems[h].hive;
                                        PRLItem.patterns = new List<string>() { Exe.PsfConfigs.RegLegacyItems[h].pattern };
                                        PRLItem.access = Exe.PsfConfigs.RegLegacyItems[h].access;
                                        config_process_2_fixup_3.config.reglegacy.remediations.Add(PRLItem);
                                    }
                                    config_process_2.fixups.Add(config_process_2_fixup_3);

                                } // RegLegacyFixups False

                                // The DynamicLibrary fixup gets its path the same way, then has
                                // its DLL list filled by AddDllsToDynlib.
                                if (Exe.PsfConfigs.InjectDynamicLibrary == true)
                                {
                                    PsfJson.JConfigFixup config_process_2_fixup_4 = new PsfJson.JConfigFixup()
                                    { dll = "DynamicLibraryFixup.dll",
                                      config = new PsfJson.JConfig_FixupConfig()
                                        {
                                            dynlib = new PsfJson.JConfig_FixupConfig_DynamicLibraries()
                                        }
                                    };
                                    // The stored path is reused only when its field is not empty;
                                    // otherwise the path is built from the executable's folder and
                                    // stored.
                                    if (RememberedLocation_DynamicLibrary.Length > 0)
                                    {
                                        config_process_2_fixup_4.dll = Statics.RemoveXBitFromString(RememberedLocation_DynamicLibrary);
                                        Debug.WriteLine("PsfTooling DynamicLibrary was remembered as " + config_process_2_fixup_4.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = new cFileName(Exe.GetExePathFolder);
                                        if (UsePVADStyle.IsChecked == true)
                                            fn.ConvertToRelative(PVAD.Text);
                                        else
                                            fn.ConvertToVFS();
                                        RememberedLocation_DynamicLibrary = fn.GetFullName() + "\\" + config_process_2_fixup_4.dll;
                                        config_process_2_fixup_4.dll = RememberedLocation_DynamicLibrary;
                                        Debug.WriteLine("PsfTooling DynamicLibrary will now be remembered as " + config_process_2_fixup_4.dll);
                                    }
                                    // forcePackageDllUse is set to true for every DynamicLibrary
                                    // fixup built here.
                                    config_process_2_fixup_4.config.dynlib.forcePackageDllUse = true;
                                    // The dynlib object is handed over to be filled in place. The
                                    // flag is true only when UseVFSRef is exactly true; null
                                    // counts as false.
                                    AddDllsToDynlib(config_process_2_fixup_4.config.dynlib, Exe.PsfConfigs.UseVFSRef == true);
                                    config_process_2.fixups.Add(config_process_2_fixup_4);

                                } // DynamicLibraryFixup False

                                // Unlike the other fixups, this one needs a second condition: an
                                // environment variable list passed by the caller.
                                if (Exe.PsfConfigs.InjectEnvVar == true)
                                {
                                    // The button handler calls ApplyExecutables without a list, so
                                    // along that path EnvVarlist is null and no EnvVar fixup is
                                    // added. If InjectEnvVar is the only flag set, the main
                                    // process gets an empty fixups list.
                                    if (EnvVarlist != null && EnvVarlist.Count > 0)
                                    {
                                        PsfJson.JConfigFixup config_process_2_fixup_6 = new PsfJson.JConfigFixup()
                                        { dll = "EnvVarFixup.dll",
                                          config = new PsfJson.JConfig_FixupConfig()
                                            {
                                                envvar = new PsfJson.JConfig_FixupConfig_EnvVarFixups()
                                            }
                                        };

                                        // This uses the same remembered-path pattern with the
                                        // EnvVar field.
                                        if (RememberedLocation_EnvVar.Length > 0)
                                        {
                                            config_process_2_fixup_6.dll = Statics.RemoveXBitFromString(RememberedLocation_EnvVar);
                                            Debug.WriteLine("PsfTooling EnvVar was remembered as" + config_process_2_fixup_6.dll);
                                        }
                                        else
                                        {
                                            cFileName fn = new cFileName(Exe.GetExePathFolder);
                                            if (UsePVADStyle.IsChecked == true)
                                                fn.ConvertToRelative(PVAD.Text);
                                            else
                                                fn.ConvertToVFS();
                                            RememberedLocation_EnvVar = fn.GetFullName() + "\\" + config_process_2_fixup_6.dll;
                                            config_process_2_fixup_6.dll = RememberedLocation_EnvVar;
                                            Debug.WriteLine("PsfTooling EnvVar will now be remembered as " + config_process_2_fixup_6.dll);
                                        }

                                        // There is one remediation for each entry in EnvVarlist,
                                        // in list order, copying name, value and UseJsonReadOnly.
                                        foreach (Psf_EnvVar EV in EnvVarlist)
                                        {
                                            PsfJson.JConfig_FixupConfig_EnvVarFixups_Remediation EVFRentry = new PsfJson.JConfig_FixupConfig_EnvVarFixups_Remediation();
                                            EVFRentry.VariableName = EV.VariableName;
                                            EVFRentry.VariableValue = EV.VariableValue;
                                            EVFRentry.UseJsonReadOnly = EV.UseJsonReadOnly;
                                            config_process_2_fixup_6.config.envvar.remediations.Add(EVFRentry);
                                        }
                                        config_process_2.fixups.Add(config_process_2_fixup_6);
                                    }
                                } // EnvVarFixups False

                                // The WaitForDebugger fixup gets only its DLL path; its
                                // waitfordebugger object is left as constructed.
                                if (Exe.PsfConfigs.InjectWaitForDebugger == true)
                                {
                                    //********
                                    //  WAIT FOR DEBUGGER
                                    //********
                                    PsfJson.JConfigFixup config_process_2_fixup_7 = new PsfJson.JConfigFixup()
                                    { dll = "WaitForDebuggerFixup.dll",
                                      config = new PsfJson.JConfig_FixupConfig()
                                        {
                                            waitfordebugger = new PsfJson.JConfig_FixupConfig_WaitForDebuggerFixup()
                                        }
                                    };
                                    //  Set FilePath
                                    if (RememberedLocation_WaitFor.Length > 0)
                                    {
                                        // This uses the same remembered-path pattern with the
                                        // WaitFor field.
                                        config_process_2_fixup_7.dll = Statics.RemoveXBitFromString(RememberedLocation_WaitFor);
                                        Debug.WriteLine("PsfTooling WaitFor was remembered as " + config_process_2_fixup_7.dll);
                                    }
                                    else
                                    {
                                        cFileName fn = new cFileName(Exe.GetExePathFolder);
                                        if (UsePVADStyle.IsChecked == true)
                                            fn.ConvertToRelative(PVAD.Text);
                                        else
                                            fn.ConvertToVFS();
                                        RememberedLocation_WaitFor = fn.GetFullName() + "\\" + config_process_2_fixup_7.dll;
                                        config_process_2_fixup_7.dll = RememberedLocation_WaitFor;
                                        Debug.WriteLine("PsfTooling WaitFor will now be remembered as " + config_process_2_fixup_7.dll);
                                    }

                                    //  no other config, use defaults
                                    config_process_2.fixups.Add(config_process_2_fixup_7);

                                } // WaitForDebuggerFixups False

                                // The main process goes into config after the launcher, carrying
                                // whatever fixups were built above.
                                config.AddProcess(config_process_2);
                            }
                            else
                            {
                                // Only a debug message is written; the executable is still marked
                                // as processed below.
                                Debug.WriteLine("PsfTooling: ApplyExecutables psf processes already present.");
                            }

                        }
                        // The mark is set for every entry that reaches here, Added or not and
                        // whether or not processes were built.
                        Exe.IsProcessedIntoActionList = true;
                    }
                } //  end foreach


            } // end if config
        } // END ApplyExecutables

        /// <summary>
        /// Order matters here: entries are applied to config first, then the executables view is
        /// refreshed, then ImplementFixes(true) runs, and only then is the JSON text read. The
        /// shown text therefore reflects config after all three steps.
        /// </summary>
        private void Button_Click_ApplyExecutables(object sender, RoutedEventArgs e)
        {
            // The wait cursor and the disabled button are both undone at the end of the method.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            (sender as Button).IsEnabled = false;
            Debug.WriteLine("PsfTooling: Start ApplyExecutables");
            // Only the executables list is passed, so EnvVarlist is null and the EnvVar fixup
            // block adds nothing along this path.
            ApplyExecutables(UC_ExecutablesInstance.PsfExesList);
            // The refresh comes after ApplyExecutables, so the view is redrawn after the processed
            // marks have been set.
            UC_ExecutablesInstance.ViewRefresh();
            ImplementFixes(true);
            try
            {
                // Only the JSON formatting is guarded. If it throws, the message is shown, the
                // text box keeps its previous text, and the handler goes on to the overlays.
                UC_JsonConfigInstance.jcfile.Text = config.GetUpdatedFormat;
            }
            catch (Exception ae)
            {
                System.Windows.MessageBox.Show(ae.Message, "Error in Json formation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            // All overlays are hidden first, so only the action overlay is visible afterwards.
            HideOverlays();
            UC_ActionOverlay.Visibility = System.Windows.Visibility.Visible;
            Debug.WriteLine("PsfTooling: End ApplyExecutables");
            (sender as Button).IsEnabled = true;
            Mouse.OverrideCursor = null;
        }



        /// <summary>
        /// The five apply steps run in a fixed order: FTAs, ProgIDs, registered apps, URLs, then
        /// Classes\Applications. Each gets its own list from UC_FTAsInstance and keeps its own
        /// index counter, and none is given an environment variable list.
        /// </summary>
        private void Button_Click_ApplyFTAs(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            (sender as Button).IsEnabled = false;
            Debug.WriteLine("PsfTooling: Start ApplyFTAs");

            // Each apply step restarts its own index at 1, so the tags "Fta", "Pid", "Url" and
            // "OwA" tell apart entries that share a number.
            ApplyFTAs(UC_FTAsInstance.PsfFtasList);
            ApplyProgIDs(UC_FTAsInstance.PsfProgIdsList);
            ApplyRegisteredApps(UC_FTAsInstance.Psf_RegisteredApplicationFTAList);
            ApplyUrls(UC_FTAsInstance.Psf_RegisteredApplicationURLsList);
            ApplyClassesApplications(UC_FTAsInstance.Psf_ClassesApplicationList);
            UC_FTAsInstance.ViewRefresh();
            // ImplementFixes runs after all five steps, so it sees every association added in this
            // click.
            ImplementFixes(true);
            try
            {
                // The same guarded formatting as the executables handler: on failure the old text
                // stays and an error box is shown.
                UC_JsonConfigInstance.jcfile.Text = config.GetUpdatedFormat;
            }
            catch (Exception ae)
            {
                System.Windows.MessageBox.Show(ae.Message, "Error in Json formation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            HideOverlays();
            UC_ActionOverlay.Visibility = System.Windows.Visibility.Visible;
            Debug.WriteLine("PsfTooling: End ApplyFTAs");
            // This blocks the calling thread for 500 ms before the button is enabled and the
            // cursor restored.
            Thread.Sleep(500);
            (sender as Button).IsEnabled = true;
            Mouse.OverrideCursor = null;
        }


        // =======================================================================
        //  Main FTAs loop  -  Fta
        // =======================================================================

        private void ApplyFTAs(List<Psf_FTA> PsfFtasList, List<Psf_EnvVar> EnvVarlist = null)
        {
            //  Loop through FTAs 
            Debug.WriteLine("PsfTooling: Start ApplyFTAs FTAs");

            // With config null the list is not walked, and no FTA is marked.
            if (config != null)
            {
                // The index starts at 1 for each call and rises once per verb across all
                // unprocessed FTAs and both verb sources. FTA A with verbs open and edit gets 1
                // and 2; FTA B with one ProgID verb gets 3. Skipped FTAs use up no numbers.
                int FtaIndex = 1;
                //  Loop through contents of FTAs ...
                foreach (Psf_FTA tFTA in PsfFtasList)
                {
                    if (!tFTA.IsProcessedIntoActionList)
                    {
                        // The FTA's own shell verbs are applied first, then the verbs of each
                        // ProgID in OpenWithProgId, with the same tFTA passed both times.
                        if (tFTA.Shell != null)
                        {
                            foreach (PsfShellVerb ShVb in tFTA.Shell.Verbs)
                            {
                                //  'Shell ==> Verbs ->  NAME, COMMAND and NotSps (does not use ProgId)
                                ApplyConfigFTA(ShVb, "Fta", FtaIndex, tFTA, EnvVarlist);
                                FtaIndex++;
                            } // end foreach Command v2                          
                        }
                        // A null OpenWithProgId is skipped, and ProgIDs without a Shell are
                        // skipped without using an index.
                        if (tFTA.OpenWithProgId != null)
                        {
                            foreach (var tPid in tFTA.OpenWithProgId)
                            {
                                if (tPid.Shell != null)
                                {
                                    foreach (PsfShellVerb tm in tPid.Shell.Verbs)
                                    {
                                        // ProgID verbs go through ApplyConfigFTA with the owning
                                        // FTA rather than through ApplyConfigProgID.
                                        ApplyConfigFTA(tm, "Fta", FtaIndex, tFTA, EnvVarlist);
                                        FtaIndex++;
                                    }
                                }
                            } // end foreach ProgId
                        }

                        // The FTA is marked even when it had no verbs at all.
                        tFTA.IsProcessedIntoActionList = true;
                    }
                } // end foreach fta
            }
            Debug.WriteLine("PsfTooling: End ApplyFTAs FTAs");
        }


        // =======================================================================
        //  Main PROGIDS loop - Pid
        // =======================================================================

        private void ApplyProgIDs(List<PsfProgID> PsfProgIdsList, List<Psf_EnvVar> EnvVarlist = null)
        {
            // The debug message marks the start only; unlike the other loops, no end message is
            // written here.
            Debug.WriteLine("PsfTooling: Start   ApplyProgIDs");

            if (config != null)
            {
                // The ProgID verb index has its own counter from 1, shared across all unprocessed
                // ProgIDs in this call.
                int ProgIdIndex = 1;
                foreach (PsfProgID tPid in PsfProgIdsList)
                {
                    if (!tPid.IsProcessedIntoActionList)
                    {
                        // A ProgID without a Shell adds nothing but is still marked below.
                        if (tPid.Shell != null) // ProgId.Shell.Verbs
                        {
                            foreach (PsfShellVerb tm in tPid.Shell.Verbs)
                            {   //  tm  ==  PsfData.Ftas.ProgIds.Shell.Verbs.  
                                // Null is passed as the first argument, with the ProgID itself and
                                // the verb; the index keeps rising across ProgIDs, so two ProgIDs
                                // with two verbs each give 1 to 4.
                                ApplyConfigProgID(null, tPid, tm, "Pid", ProgIdIndex, EnvVarlist);
                                ProgIdIndex++;
                            } // end foreach command
                        }
                        // The mark keeps this ProgID out of later runs of this loop.
                        tPid.IsProcessedIntoActionList = true;
                    }
                } // end foreach Pid


            } // end if config not null
        }

        // =======================================================================
        //  Main - Psf_RegisteredApplicationFTA Processing loop
        // =======================================================================

        private void ApplyRegisteredApps(List<Psf_RegisteredApplicationFTA> Psf_RegisteredApplicationFTAList)
        {
            // Registered applications add nothing to config here; each unprocessed entry is only
            // marked.
            Debug.WriteLine("PsfTooling: Start ApplyFTAs RegisteredApps");
            if (config != null)
            {
                // The loop sets the processed flag on each unprocessed entry and touches nothing
                // else, so these entries pass no verbs or settings to config in this method.
                foreach (Psf_RegisteredApplicationFTA TRA in Psf_RegisteredApplicationFTAList)
                {
                    if (!TRA.IsProcessedIntoActionList)
                    {
                        TRA.IsProcessedIntoActionList = true;
                    }


                } // end foreach
            }
            Debug.WriteLine("PsfTooling: End ApplyFTAs RegisteredApps");
        }

        // =======================================================================
        //  Main URLs loop
        // =======================================================================

        private void ApplyUrls(List<Psf_RegisteredApplicationURL> Psf_RegisteredApplicationURLsList, List<Psf_EnvVar> EnvVarlist = null)
        {
            // URL handlers are applied through the ProgID each one points at, tagged "Url".
            Debug.WriteLine("PsfTooling: Start ApplyFTAs URLs");

            if (config != null)
            {
                // The URL index restarts at 1 per call and rises once per verb across all
                // unprocessed URL entries.
                int UrlIndex = 1;
                foreach (Psf_RegisteredApplicationURL tUrl in Psf_RegisteredApplicationURLsList)
                {
                    if (!tUrl.IsProcessedIntoActionList)
                    {
                        // The URL handler's verbs are those of the ProgID it points at.
                        if (tUrl.PsfProgID != null && tUrl.PsfProgID.Shell != null)
                        {
                            // The linked ProgID is handled the same way as in ApplyProgIDs, only
                            // under the "Url" tag. If that ProgID also sits in the ProgIDs list,
                            // its verbs are passed once under each tag, because each list keeps
                            // its own processed flags.
                            foreach (PsfShellVerb tm in tUrl.PsfProgID.Shell.Verbs)
                            {
                                ApplyConfigProgID(null, tUrl.PsfProgID, tm, "Url", UrlIndex, EnvVarlist);
                                UrlIndex++;
                            }
                        }
                        // Entries with no ProgID or no Shell are still marked, so they are not
                        // looked at again.
                        tUrl.IsProcessedIntoActionList = true;
                    }
                }
            }
            Debug.WriteLine("PsfTooling: End ApplyFTAs URLs");
        }

        // =======================================================================
        //  Main applications Classes loop  == FTA shell verbs for "applications"
        //  Classes\Applications\<exe> ==> Shell ==> Verbs ->  NAME(ClassName), COMMAND and NotSps
        //     "NO ProgId based"
        // =======================================================================

        private void ApplyClassesApplications(List<Psf_ClassesApplication> Psf_ClassesApplicationList, List<Psf_EnvVar> EnvVarlist = null)
        {
            //  Loop through Classes Applications 
            Debug.WriteLine("PsfTooling: Start ApplyClassesApplications FTAs");

            // With config null the list is not walked and no entry is marked.
            if (config != null)
            {
                // This counter is separate from ApplyFTAs' counter, so an "OwA" entry and an "Fta"
                // entry can both have index 1.
                int FtaIndex = 1;
                //  Loop through contents of Classes Applications ...
                foreach (Psf_ClassesApplication tCls in Psf_ClassesApplicationList)
                {
                    if (!tCls.IsProcessedIntoActionList)
                    {
                        // Entries without a Shell add nothing but are still marked below.
                        if (tCls.Shell != null)
                        {
                            // The verbs are applied as those of an FTA whose key is
                            // Applications\<exe>, with the entry's hive and settings.
                            Psf_FTA tFTA = new Psf_FTA(tCls.IsHKLM, @"Applications\" + tCls.ExeName) { Shell = tCls.Shell, PsfConfigs = tCls.PsfConfigs };
                            // The verbs iterated are the entry's own Shell, placed on the
                            // temporary FTA. An ExeName of "app.exe" gives the key
                            // Applications\app.exe.
                            foreach (PsfShellVerb ShVb in tFTA.Shell.Verbs)
                            {
                                //  'Shell ==> Verbs ->  NAME, COMMAND and NotSps (does not use ProgId)
                                ApplyConfigFTA(ShVb, "OwA", FtaIndex, tFTA, EnvVarlist);
                                FtaIndex++;
                            } // end foreach Command v2                          
                        }

                        // The mark stops this Classes\Applications entry from being applied again
                        // on a later click.
                        tCls.IsProcessedIntoActionList = true;
                    }

                } // end foreach class


            }
            // The end message is written whether or not config was null.
            Debug.WriteLine("PsfTooling: End ApplyClassesApplications");
        }

    }




}
