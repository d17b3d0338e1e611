/*
 * Code-behind for a WPF user control that builds a list of executables for a package. Each added
 * executable carries a snapshot of the fix-up options currently set in the form. Setup must run
 * before the search button is used, because it supplies the dialog folder, the candidate folders,
 * the time window and the loaded JSON configuration that the add and search paths read. Entries
 * come from picking files, from a recursive scan for recently accessed executables, or from
 * picking files as removal entries, and rows can be deleted until they are marked processed. The
 * Checked/Unchecked handlers show or hide option panels and keep trace and file redirection from
 * both being on, while two methods copy settings between the checkboxes and a Psf_Configs object.
 */
using PsfJson;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for ucForExecutables.xaml
    /// </summary>
    public partial class UCForExecutables : UserControl
    {
        /// <summary>
        /// Starting folder for both file dialogs; when null the dialogs open in Program Files
        /// instead.
        /// </summary>
        public string DefaultSelectFolder;
        /// <summary>
        /// Backing list for PsfExesView, holding both added entries (Added true) and removal
        /// entries (Deleted true). List&lt;T&gt; raises no change notifications, so every change to
        /// it is followed by ViewRefresh.
        /// </summary>
        public List<PsfExe> PsfExesList = new List<PsfExe>();
        /// <summary>
        /// Candidate folders that the search button scans, supplied by Setup; the search enumerates
        /// it without a null check, so Setup must run first.
        /// </summary>
        private List<PVAD_PotentialItem> Pvad_PotentialItems;
        /// <summary>
        /// Width of the search window in minutes: only executables whose last access time is newer
        /// than now minus this many minutes are offered.
        /// </summary>
        private int SearchMinutes;
        /// <summary>
        /// Loaded JSON configuration kept from Setup; the search skips any executable whose file
        /// name it already lists as a target process.
        /// </summary>
        private PsfJson.PsfJson RememberedJsonConfig;

        /// <summary>
        /// Starts with every optional fix-up panel collapsed, so each panel appears only when its
        /// checkbox handler makes it visible.
        /// </summary>
        public UCForExecutables()
        {
            this.InitializeComponent();
            PsfExesList = new List<PsfExe>();

            RegLegacyConfig_Label.Visibility = Visibility.Collapsed;
            RegLegacyConfig.Visibility = Visibility.Collapsed;

            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;

            FRFConfig_Label.Visibility = Visibility.Collapsed;
            FRFConfig.Visibility = Visibility.Collapsed;

            ScriptsConfig_Label.Visibility = Visibility.Collapsed;
            ScriptsConfig.Visibility = Visibility.Collapsed;

            Grid_StartScript.Visibility = Visibility.Collapsed;
            Grid_EndScript.Visibility = Visibility.Collapsed;

            // This is currently not available without a PSF 2.0 Launcher
            LauncherWaitForDebug.IsEnabled = false;
            LauncherWaitForDebug.ToolTip = "Not available without launcher.";
            LauncherWaitForDebug.IsChecked = false;

            // Same rule as the launcher option: the injected wait-for-debugger box is disabled and
            // cleared, and SetUIFromPsfConfigs forces it back to false later.
            InjectWaitForDebugger.IsEnabled = false;
            InjectWaitForDebugger.ToolTip = "Not available without launcher.";
            InjectWaitForDebugger.IsChecked = false;
        }

        /// <summary>
        /// Resets the optional panels and stores the context the other methods depend on. It must
        /// run before Button_Click_FindFixExes, which reads Pvad_PotentialItems, SearchMinutes and
        /// RememberedJsonConfig without checking them for null.
        /// </summary>
        public void Setup(PsfConfiguration config, string pvad, List<PVAD_PotentialItem> PVAD_PotentialItems, int searchMinutes, bool UsePVAD,
            PsfJson.PsfJson JsonConfig)
        {
            // The handlers are called directly with null sender and event args, which they never
            // read, to collapse the reg-legacy, trace and file-redirection panels whatever the
            // checkbox states are.
            this.InjectRegLegacy_Unchecked(null, null);
            this.InjectTrace_Unchecked(null, null);
            this.InjectFileRedirection_Unchecked(null, null);
            this.InjectDynamicLibrary_Unchecked(null, null);
            this.InjectEnvVar_Unchecked(null, null);
            this.InjectWaitForDebugger_Unchecked(null, null);

            // Prefills the redirect target from the configuration default; the user can still edit
            // it before entries are created.
            this.FRF_redirectTargetBase.Text = config.DefRedirBase;

            this.DefaultSelectFolder = pvad;
            this.Pvad_PotentialItems = PVAD_PotentialItems;
            this.SearchMinutes = searchMinutes;
            this.RememberedJsonConfig = JsonConfig;
            // Default start-script timeout shown in the box; SetPsfConfigsFromUI parses this text
            // as an unsigned integer.
            Timeout_StartScript.Text = 30000.ToString();
            UseVFSRef.IsChecked = !UsePVAD;  // set UseVfsRef to whatever is opposite of the result from PVAD search
        }

        /// <summary>
        /// Snapshots the form into a new Psf_Configs. Sub-options of trace, file redirection, reg
        /// legacy and scripts are copied only when their parent box is checked; otherwise those
        /// fields keep whatever a fresh Psf_Configs holds.
        /// </summary>
        public Psf_Configs SetPsfConfigsFromUI()
        {
            // Set configs from the UI into a new instance
            Psf_Configs newConfigs = new Psf_Configs();

            // IsChecked is a nullable bool, so a box in the indeterminate state passes null
            // through to the config, while the later `== true` tests treat null as unchecked.
            newConfigs.PsfLaunch = PsfLaunch.IsChecked;
            newConfigs.UseVFSRef = UseVFSRef.IsChecked;
            newConfigs.ForceCWD = ForceCWD.IsChecked;

            newConfigs.InjectTrace = InjectTrace.IsChecked;
            newConfigs.LaunchWaitForDebugger = LauncherWaitForDebug.IsChecked;
            if (newConfigs.InjectTrace == true)
            {
                newConfigs.TraceUsesEtw = UseEventLog.IsChecked;
                newConfigs.InjectMonitor = InjectMonitor.IsChecked;
                newConfigs.TraceWaitForDebugger = Wait4Debugger.IsChecked;
            }

            newConfigs.InjectFileRedirection = InjectFileRedirection.IsChecked;
            if (newConfigs.InjectFileRedirection == true)
            {
                newConfigs.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                newConfigs.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                newConfigs.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                newConfigs.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                newConfigs.FRF_IsGeneral = FRF_IsGeneral.IsChecked;

                newConfigs.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                newConfigs.FRF_base = FRF_base.Text;
                newConfigs.FRF_pattern = FRF_pattern.Text;
                newConfigs.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
            }

            newConfigs.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

            newConfigs.InjectRegLegacy = InjectRegLegacy.IsChecked;
            if (newConfigs.InjectRegLegacy == true)
            {
                // Appends the items held by the reg-legacy sub-control; this relies on a new
                // Psf_Configs already having a non-null RegLegacyItems list.
                foreach (RegLegacyItem r in UC_RegLegacyConfigInstance.ConfigItems)
                {
                    newConfigs.RegLegacyItems.Add(r);
                }
            }

            newConfigs.InjectEnvVar = InjectEnvVarFixup.IsChecked;
            newConfigs.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;

            newConfigs.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;

            // The script options are copied only when scripts are enabled; when they are not, only
            // InjectScripts is set and every start/end script field keeps its default.
            if (InjectScripts.IsChecked == true)
            {
                newConfigs.InjectScripts = true;

                if (StopOnScriptError.IsChecked == true)
                    newConfigs.StopOnScriptError = true; // no one wants to skip errors...
                else
                    newConfigs.StopOnScriptError = false; // explicitly set false if false

                if (ExecuteScriptByPassMode.IsChecked == true)
                    newConfigs.ExecuteScriptByPassMode = true;
                else
                    newConfigs.ExecuteScriptByPassMode = false; // explicitly set false if false

                if (Check_StartScript.IsChecked == true)
                {
                    newConfigs.Inject_StartScript = true;

                    if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                        newConfigs.StartScript_RunInVirtualEnvironment = true;
                    else
                        newConfigs.StartScript_RunInVirtualEnvironment = false;

                    if (RunOnce_StartScript.IsChecked == true)
                        newConfigs.StartScript_RunOnce = true;
                    else
                        newConfigs.StartScript_RunOnce = false;

                    newConfigs.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                    newConfigs.StartScript_ScriptPath = ScriptPath_StartScript.Text;

                    if (ShowWindow_StartScript.IsChecked == true)
                        newConfigs.StartScript_ShowWindow = true;
                    else
                        newConfigs.StartScript_ShowWindow = false;

                    if (Wait_StartScript.IsChecked == true)
                    {
                        newConfigs.StartScript_Wait = true;
                        // Convert.ToUInt32 throws on text such as "abc", "" or "-5", and the catch
                        // then stores 0 and writes "0" back into the box so the form matches the
                        // config. For example, "30000" becomes 30000, while "-5" becomes 0.
                        try { newConfigs.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text); }
                        catch
                        {
                            newConfigs.StartScript_Timeout = 0;
                            Timeout_StartScript.Text = "0";
                        }
                    }
                    else
                        newConfigs.StartScript_Wait = false;
                }
                else
                    newConfigs.Inject_StartScript = false;

                // The end script has no wait or timeout options here, unlike the start script.
                if (Check_EndScript.IsChecked == true)
                {
                    newConfigs.Inject_EndScript = true;

                    if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                        newConfigs.EndScript_RunInVirtualEnvironment = true;
                    else
                        newConfigs.EndScript_RunInVirtualEnvironment = false;

                    if (RunOnce_EndScript.IsChecked == true)
                        newConfigs.EndScript_RunOnce = true;
                    else
                        newConfigs.EndScript_RunOnce = false;

                    newConfigs.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                    newConfigs.EndScript_ScriptPath = ScriptPath_EndScript.Text;

                    if (ShowWindow_EndScript.IsChecked == true)
                        newConfigs.EndScript_ShowWindow = true;
                    else
                        newConfigs.EndScript_ShowWindow = false;
                }
                else
                    newConfigs.Inject_EndScript = false;
            }
            else
            {
                newConfigs.InjectScripts = false;
            }

            return newConfigs;
        }

        /// <summary>
        /// Loads a Psf_Configs into the form, mirroring SetPsfConfigsFromUI field by field. It then
        /// turns launch and scripts off and calls UpdateOptionalUIs so that panel visibility
        /// matches the final checkbox states.
        /// </summary>
        public void SetUIFromPsfConfigs(Psf_Configs inputConfigs)
        {
            Psf_Configs ic = inputConfigs;

            PsfLaunch.IsChecked = ic.PsfLaunch;
            UseVFSRef.IsChecked = ic.UseVFSRef;
            ForceCWD.IsChecked = ic.ForceCWD;

            InjectTrace.IsChecked = ic.InjectTrace;
            // Both debugger-wait boxes are forced off whatever the config says, matching the
            // constructor, which disables them.
            LauncherWaitForDebug.IsChecked = false;
            if (ic.InjectTrace == true)
            {
                UseEventLog.IsChecked = ic.TraceUsesEtw;
                InjectMonitor.IsChecked = ic.InjectMonitor;
                Wait4Debugger.IsChecked = ic.TraceWaitForDebugger;
            }

            InjectFileRedirection.IsChecked = ic.InjectFileRedirection;
            if (ic.InjectFileRedirection == true)
            {
                FRF_IsExclusion.IsChecked = ic.FRF_IsExclusion;
                FRF_IsAllKnownFolders.IsChecked = ic.FRF_IsAllKnownFolders;
                FRF_IsAppDataRoaming.IsChecked = ic.FRF_IsAppDataRoaming;
                FRF_IsAppDataLocal.IsChecked = ic.FRF_IsAppDataLocal;
                FRF_IsGeneral.IsChecked = ic.FRF_IsGeneral;

                FRF_IsReadOnly.IsChecked = ic.FRF_IsReadOnly;
                FRF_base.Text = ic.FRF_base;
                FRF_pattern.Text = ic.FRF_pattern;
                FRF_redirectTargetBase.Text = ic.FRF_redirectTargetBase;
            }

            InjectDynamicLibrary.IsChecked = ic.InjectDynamicLibrary;

            InjectRegLegacy.IsChecked = ic.InjectRegLegacy;
            if (ic.InjectRegLegacy == true)
            {
                // Items are appended to the sub-control's existing list, which is not cleared
                // first, so loading a config twice lists its reg-legacy items twice.
                foreach (RegLegacyItem r in ic.RegLegacyItems)
                {
                    UC_RegLegacyConfigInstance.ConfigItems.Add(r);
                }
                UC_RegLegacyConfigInstance.ViewRefresh();
            }

            InjectEnvVarFixup.IsChecked = ic.InjectEnvVar;
            EnvVar_IsReadOnly.IsChecked = ic.EnvVarIsReadOnly;

            InjectWaitForDebugger.IsChecked = false;

            if (ic.InjectScripts == true)
            {
                InjectScripts.IsChecked = true;

                // When a parent option is false, its sub-option boxes are left as they were and
                // are not reset.
                if (ic.StopOnScriptError == true)
                    StopOnScriptError.IsChecked = true; // no one wants to skip errors...
                else
                    StopOnScriptError.IsChecked = false;

                if (ic.ExecuteScriptByPassMode == true)
                    ExecuteScriptByPassMode.IsChecked = true; 
                else
                    ExecuteScriptByPassMode.IsChecked = false;

                if (ic.Inject_StartScript == true)
                {
                    Check_StartScript.IsChecked = true;

                    if (ic.StartScript_RunInVirtualEnvironment == true)
                        RunInVirtualEnvironment_StartScript.IsChecked = true;
                    else
                        RunInVirtualEnvironment_StartScript.IsChecked = false;

                    if (ic.StartScript_RunOnce == true)
                        RunOnce_StartScript.IsChecked = true; 
                    else
                        RunOnce_StartScript.IsChecked = false;

                    ScriptArguments_StartScript.Text = ic.StartScript_scriptArguments;
                    ScriptPath_StartScript.Text = ic.StartScript_ScriptPath;

                    if (ic.StartScript_ShowWindow == true)
                        ShowWindow_StartScript.IsChecked = true; 
                    else
                        ShowWindow_StartScript.IsChecked = false;

                    if (ic.StartScript_Wait == true)
                    {
                        Wait_StartScript.IsChecked = true;
                        // The timeout is written back as text so that SetPsfConfigsFromUI can
                        // parse it again.
                        Timeout_StartScript.Text = ic.StartScript_Timeout.ToString();
                    }
                    else
                        Wait_StartScript.IsChecked = false;
                }
                else
                    Check_StartScript.IsChecked = false;

                if (ic.Inject_EndScript == true)
                {
                    Check_EndScript.IsChecked = true;

                    if (ic.EndScript_RunInVirtualEnvironment == true)
                        RunInVirtualEnvironment_EndScript.IsChecked = true;
                    else
                        RunInVirtualEnvironment_EndScript.IsChecked = false;

                    if (ic.EndScript_RunOnce == true)
                        RunOnce_EndScript.IsChecked = true; 
                    else
                        RunOnce_EndScript.IsChecked = false;

                    ScriptArguments_EndScript.Text = ic.EndScript_scriptArguments;
                    ScriptPath_EndScript.Text = ic.EndScript_ScriptPath;

                    if (ic.EndScript_ShowWindow == true)
                        ShowWindow_EndScript.IsChecked = true; 
                    else
                        ShowWindow_EndScript.IsChecked = false;
                }
                else
                    Check_EndScript.IsChecked = false;
            }
            else
            {
                InjectScripts.IsChecked = false;
            }

            // Regardless of what is in the JsonConfig file, I want these false in the Pvad/Wizard UI when constructing from jsonConfig
            // The editor should be based on the jsonConfig and the applicationList entries, with this treated as a sample for reference.
            ic.PsfLaunch = false;
            // Both the config and the box are cleared. UpdateOptionalUIs reads
            // configs.InjectScripts, so clearing ic.InjectScripts makes it collapse the scripts
            // panel that the earlier branch may have set up.
            PsfLaunch.IsChecked = false;
            ic.InjectScripts = false;
            InjectScripts.IsChecked = false;

            // Handle update/layout for optional configs
            UpdateOptionalUIs(ic);
        }

        /// <summary>
        /// Handlers run even if the checkbox state did not change, which is why they must accept
        /// null sender and e. Trace follows its box, which file redirection or dynamic library may
        /// already have cleared, so its handler does not clear file redirection in turn.
        /// </summary>
        private void UpdateOptionalUIs(Psf_Configs configs)
        {
            if (InjectTrace.IsChecked == true)
                this.InjectTrace_Checked(null, null);
            else
                this.InjectTrace_Unchecked(null, null);

            // Order matters: trace is handled first, so if the config enables both trace and file
            // redirection, the file-redirection handler that runs next clears the trace box and
            // hides its panel, and file redirection is what remains.
            if (configs.InjectFileRedirection == true)
                this.InjectFileRedirection_Checked(null, null);
            else
                this.InjectFileRedirection_Unchecked(null, null);

            // A checked dynamic library also clears the trace box and hides its panel, again
            // overriding the earlier trace step.
            if (configs.InjectDynamicLibrary == true)
                this.InjectDynamicLibrary_Checked(null, null);
            else
                this.InjectDynamicLibrary_Unchecked(null, null);

            if (configs.InjectRegLegacy == true)
                this.InjectRegLegacy_Checked(null, null);
            else
                this.InjectRegLegacy_Unchecked(null, null);

            if (configs.InjectEnvVar == true)
                this.InjectEnvVar_Checked(null, null);
            else
                this.InjectEnvVar_Unchecked(null, null);

            if (configs.InjectWaitForDebugger == true)
                this.InjectWaitForDebugger_Checked(null, null);
            else
                this.InjectWaitForDebugger_Unchecked(null, null);

            if (configs.InjectScripts == true)
                this.InjectScripts_Checked(null, null);
            else
                this.InjectScripts_Unchecked(null, null);
        }

        /// <summary>
        /// Adds every selected executable as an "added" entry configured from the form as it is
        /// when the dialog closes.
        /// </summary>
        private void Button_Click_SelFixExes(object sender, RoutedEventArgs e)
        {
            // The braces that follow form an ordinary statement block, not an object initializer;
            // the properties are set on selWindow just as they would be outside it.
            OpenFileDialog selWindow = new OpenFileDialog();
            {
                selWindow.Title = "Select the Additional EXEs to be fixed.";
                selWindow.Filter = "All exe Files|*.exe";
                selWindow.Multiselect = true;
            };

            if(this.DefaultSelectFolder != null)
                selWindow.InitialDirectory = this.DefaultSelectFolder;
            else
               selWindow.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

            // ShowDialog returns a nullable bool, and only an explicit true, which means the user
            // confirmed, adds entries.
            if (selWindow.ShowDialog() == true)
            {
                foreach (string file in selWindow.FileNames)
                {
                    // Add its corresponding entry to PsfExesConfigs
                    PsfExe newE = CreatePsfPfe(file);
                    PsfExesList.Add(newE);
                }
                // Rebinding to the same list instance and then refreshing its default view makes
                // the ListView show the newly appended items.
                PsfExesView.ItemsSource = PsfExesList;
                ViewRefresh();
            }
        }

        /// <summary>
        /// Builds an "added" PsfExe from the current form state. It stores a full Psf_Configs
        /// snapshot and also copies the main options into the entry's own fields.
        /// </summary>
        private PsfExe CreatePsfPfe(string filename)
        {
            // Set UI 'added/removed' values
            PsfExe newE = new PsfExe(filename);
            {
                newE.Added = true;
                newE.Deleted = false;
                // Because the snapshot is taken from SetPsfConfigsFromUI, it follows that method's
                // rule of copying sub-options only under enabled parents.
                newE.PsfConfigs = this.SetPsfConfigsFromUI();

                newE.UsePsfLaunch = newE.PsfConfigs.PsfLaunch;

                newE.InjectTrace = InjectTrace.IsChecked == true;
                // TraceUsesETW is copied even when trace is off, while InjectMonitor is set only
                // when trace is on.
                newE.TraceUsesETW = UseEventLog.IsChecked == true;
                if (newE.InjectTrace == true)
                    newE.InjectMonitor = InjectMonitor.IsChecked == true;

                newE.InjectFileRedirection = InjectFileRedirection.IsChecked == true;
                if (newE.InjectFileRedirection == true)
                {
                    newE.FRF_IsExclusion = FRF_IsExclusion.IsChecked == true;
                    newE.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked == true;
                    newE.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked == true;
                    newE.FRF_IsGeneral = FRF_IsGeneral.IsChecked == true;
                    newE.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked == true;
                    newE.FRF_base = FRF_base.Text;
                    newE.FRF_pattern = FRF_pattern.Text;
                    newE.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
                }

                newE.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked == true;

                newE.InjectRegLegacy = InjectRegLegacy.IsChecked == true;
                if (newE.InjectRegLegacy == true)
                {
                    foreach (RegLegacyItem r in UC_RegLegacyConfigInstance.ConfigItems)
                    {
                        newE.RegLegacyItems.Add(r);
                    }
                }

                newE.InjectEnvVar = InjectEnvVarFixup.IsChecked == true;
                newE.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked == true;

                newE.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked == true;
            }
            return newE;
        }

        /// <summary>
        /// Scans every candidate folder outside the Windows directory for recently accessed
        /// executables. The scan runs synchronously on the UI thread, so the wait cursor and
        /// disabled button are the only feedback while it runs.
        /// </summary>
        private void Button_Click_FindFixExes(object sender, RoutedEventArgs e)
        {
            // Start the waiting cursor.
            Mouse.OverrideCursor = Cursors.Wait;
            // This handler relies on the sender being a Button; any other sender makes FindButton
            // null and the next line throws.
            Button FindButton = sender as Button;
            FindButton.IsEnabled = false;

            foreach (PVAD_PotentialItem pi in Pvad_PotentialItems)
            {
                // The comparison is a case-insensitive prefix test made by upper-casing both
                // strings. With a Windows folder of C:\Windows, "c:\windows\system32" is skipped,
                // and so is any path such as "C:\WindowsApps" that merely begins with the same
                // characters.
                if (!pi.Path.ToUpper().StartsWith(Environment.GetFolderPath(System.Environment.SpecialFolder.Windows).ToUpper()))
                    FindInFolderIfNew(pi.Path);
            }

            // The 1000 ms sleep also blocks the UI thread, so the window does not respond during
            // that second.
            PsfExesView.ItemsSource = PsfExesList;
            // pause to let user see search complete...
            System.Threading.Thread.Sleep(1000);

            // Indicate long task is over...
            FindButton.IsEnabled = true;
            Mouse.OverrideCursor = null;

            ViewRefresh();
        }

        /// <summary>
        /// Recursively collects executables under path: first the files in the folder, then each
        /// subfolder. Per-file failures skip only that file; a failure while enumerating a folder
        /// abandons the rest of that folder and all its subfolders.
        /// </summary>
        private void FindInFolderIfNew(string path)
        {
            try
            {
                foreach (var filename in Directory.EnumerateFiles(path, "*.exe"))
                {
                    try
                    {
                        // The test uses the last access time, not the last write time, so an
                        // executable that was only run or read inside the window also qualifies.
                        DateTime moddate = File.GetLastAccessTime(filename);
                        // Note that value is in 100-nanosecond intervals
                        TimeSpan minsAgo = new TimeSpan(SearchMinutes * TimeSpan.TicksPerMinute);
                        // The tick count is computed in long arithmetic because TicksPerMinute is
                        // a long. For example, SearchMinutes = 30 gives 30 × 600,000,000 =
                        // 18,000,000,000 ticks, and a file accessed 10 minutes ago passes the
                        // test.
                        if (DateTime.Now - moddate < minsAgo)
                        {
                            // The entry is built before the duplicate checks, so a form snapshot
                            // is taken even for files that are then discarded.
                            PsfExe my = CreatePsfPfe(filename);

                            // If not already in list...
                            bool add = true;
                            // A candidate is dropped if an entry with an equal ExeFilePathName is
                            // already listed, whether that entry was added or marked for removal.
                            foreach (PsfExe sgl in PsfExesList)
                            {
                                if (sgl.ExeFilePathName.Equals(my.ExeFilePathName))
                                {
                                    add = false;
                                    break;
                                }
                            }

                            // If it's in the default PsfJson file, I don't need to be in here
                            if (RememberedJsonConfig.FindApplicationByTargetProcessName(my.GetExeJustFilename) != null)
                            {
                                add = false;
                            }

                            // The JSON lookup above runs inside the inner try, so if
                            // RememberedJsonConfig is null every file throws there and none is
                            // added.
                            if (add)
                                PsfExesList.Add(my);
                        }
                    }
                    catch
                    {
                        // skip it
                    }
                }
                // Recursion has no depth limit; any folder that cannot be enumerated is skipped by
                // the outer catch.
                foreach (var subPath in Directory.EnumerateDirectories(path))
                {
                    FindInFolderIfNew(subPath);
                }
            }
            catch
            {
                // skip it
            }
        }

        /// <summary>
        /// Adds each selected executable as a removal entry: Added is false, Deleted is true and
        /// every fix-up is off. No form snapshot is stored.
        /// </summary>
        private void Button_Click_SelRemExes(object sender, RoutedEventArgs e)
        {
            OpenFileDialog selWindow = new OpenFileDialog();
            {
                selWindow.Title = "Select the Additional EXEs to be removed from package.";
                selWindow.Filter = "All exe Files|*.exe";
                selWindow.Multiselect = true;
            };

            if (this.DefaultSelectFolder != null)
                selWindow.InitialDirectory = this.DefaultSelectFolder;
            else
                selWindow.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

            if (selWindow.ShowDialog() == true)
            {
                foreach (string file in selWindow.FileNames)
                {
                    // Configure the PsfExe for remove entry data
                    PsfExe newE = new PsfExe(file);
                    {
                        newE.Added = false;
                        newE.Deleted = true;

                        newE.UsePsfLaunch = false;

                        newE.InjectTrace = false;
                        newE.InjectMonitor = false;

                        newE.InjectFileRedirection = false;

                        newE.InjectDynamicLibrary = false;

                        newE.InjectRegLegacy = false;

                        newE.InjectWaitForDebugger = false;
                        newE.InjectEnvVar = false;
                        newE.EnvVarIsReadOnly = false;
                    }

                    // Check if already in package
                    bool found = false;
                    // If the path is already listed, whether as an added or a removal entry, the
                    // existing entry is left unchanged and no removal entry is created.
                    foreach (PsfExe sgl in PsfExesList)
                    {
                        if (sgl.ExeFilePathName.Equals(newE.ExeFilePathName))
                        {
                            found = true;
                            break;
                        }
                    }

                    // If not, add it.
                    if(!found)
                        // Add its corresponding entry to PsfExesConfigs
                        PsfExesList.Add(newE);
                }
                PsfExesView.ItemsSource = PsfExesList;

                ViewRefresh();
            }
        }

        /// <summary>
        /// Refreshes the default collection view for PsfExesList, the same view the ListView uses
        /// once its ItemsSource is that list, so that appended or removed items appear.
        /// </summary>
        public void ViewRefresh()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(PsfExesList);
            if (view != null)
                view.Refresh();
        }

        /// <summary>
        /// With VFS references on, the per-AppData redirection boxes are disabled and all known
        /// folders is turned on, which in turn hides those boxes through
        /// FRF_IsAllKnownFolders_Checked.
        /// </summary>
        private void UseVFSRef_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks guard against this handler running before the named controls have
            // been created.
            if (this.FRF_IsAppDataRoaming != null)
                this.FRF_IsAppDataRoaming.IsEnabled = false;
            if (this.FRF_IsAppDataLocal != null)
                this.FRF_IsAppDataLocal.IsEnabled = false;
            if (this.FRF_IsAllKnownFolders != null)
                this.FRF_IsAllKnownFolders.IsChecked = true;
        }

        /// <summary>
        /// Re-enables the AppData boxes but leaves all known folders checked, so they stay hidden
        /// until that box is cleared.
        /// </summary>
        private void UseVFSRef_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.FRF_IsAppDataRoaming != null)
                this.FRF_IsAppDataRoaming.IsEnabled = true;
            if (this.FRF_IsAppDataLocal != null)
                this.FRF_IsAppDataLocal.IsEnabled = true;
        }

        private void InjectRegLegacy_Checked(object sender, RoutedEventArgs e)
        {
            // Show the fix-ups
            RegLegacyConfig_Label.Visibility = Visibility.Visible;
            RegLegacyConfig.Visibility = Visibility.Visible;
        }

        private void InjectRegLegacy_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hide the fix-ups
            RegLegacyConfig_Label.Visibility = Visibility.Collapsed;
            RegLegacyConfig.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This handler and its Unchecked partner are still called by Setup and UpdateOptionalUIs,
        /// so they must accept null arguments.
        /// </summary>
        private void InjectWaitForDebugger_Checked(object sender, RoutedEventArgs e)
        {
            // Nothing here for now.
        }

        private void InjectWaitForDebugger_Unchecked(object sender, RoutedEventArgs e)
        {
            // Nothing here for now.
        }

        
        /// <summary>
        /// Trace and file redirection are kept mutually exclusive: checking trace clears the
        /// file-redirection box and hides its panel before the trace panel is shown.
        /// </summary>
        private void InjectTrace_Checked(object sender, RoutedEventArgs e)
        {
            // We want to mutual the FILE_REDIRECTION and TRACE DLLs
            InjectFileRedirection.IsChecked = false;

            FRFConfig_Label.Visibility = Visibility.Collapsed;
            FRFConfig.Visibility = Visibility.Collapsed;

            TraceConfig_Label.Visibility = Visibility.Visible;
            TraceConfig.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only the trace panel is hidden; the option values inside it are kept.
        /// </summary>
        private void InjectTrace_Unchecked(object sender, RoutedEventArgs e)
        {
            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;
        }

        private void InjectMonitor_Checked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Visible;
        }

        private void InjectMonitor_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hidden, not Collapsed, keeps the reminder's layout space reserved, so the
            // surrounding layout does not shift when it appears.
            MonitorReminder.Visibility = Visibility.Hidden;
        }

        private void Wait4Debugger_Checked(object sender, RoutedEventArgs e)
        {
            // Nothing here for now.
        }

        private void Wait4Debugger_Unchecked(object sender, RoutedEventArgs e)
        {
            // Nothing here for now.
        }

        /// <summary>
        /// The mirror of InjectTrace_Checked, with null guards so the handler is safe to call
        /// before the controls exist.
        /// </summary>
        private void InjectFileRedirection_Checked(object sender, RoutedEventArgs e)
        {
            // We want to mutual the FILE_REDIRECTION and TRACE DLLs
            if (InjectTrace != null)
                InjectTrace.IsChecked = false;
            // The check is made on TraceConfig alone, while TraceConfig_Label is used inside
            // without its own check.
            if (TraceConfig != null)
            {
                TraceConfig_Label.Visibility = Visibility.Collapsed;
                TraceConfig.Visibility = Visibility.Collapsed;
            }

            if (FRFConfig != null)
            {
                FRFConfig_Label.Visibility = Visibility.Visible;
                FRFConfig.Visibility = Visibility.Visible;
            }
        }

        private void InjectFileRedirection_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FRFConfig != null)
            {
                FRFConfig_Label.Visibility = Visibility.Collapsed;
                FRFConfig.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hiding, rather than disabling, the AppData boxes leaves their checked values in place,
        /// and SetPsfConfigsFromUI still copies them.
        /// </summary>
        private void FRF_IsAllKnownFolders_Checked(object sender, RoutedEventArgs e)
        {
            // If 'IsAllKnownFolders' is enabled, I need to hide both the 'FRF_IsAppDataRoaming' and 'FRF_IsAppDataLocal' checkboxes
            if (this.FRF_IsAppDataRoaming != null)
                this.FRF_IsAppDataRoaming.Visibility = Visibility.Collapsed;
            if (this.FRF_IsAppDataLocal != null)
                this.FRF_IsAppDataLocal.Visibility = Visibility.Collapsed;
        }

        private void FRF_IsAllKnownFolders_Unchecked(object sender, RoutedEventArgs e)
        {
            // `!` on a nullable bool keeps null as null, and null == true is false, so the boxes
            // reappear only when UseVFSRef is exactly false: false gives !false = true and they
            // show, while null leaves them hidden.
            if (this.UseVFSRef != null)
                if (!this.UseVFSRef.IsChecked == true)
                {
                    if (this.FRF_IsAppDataRoaming != null)
                        this.FRF_IsAppDataRoaming.Visibility = Visibility.Visible;
                    if (this.FRF_IsAppDataLocal != null)
                        this.FRF_IsAppDataLocal.Visibility = Visibility.Visible;
                }
        }

        /// <summary>
        /// Dynamic library also clears trace, but unlike file redirection it shows no panel of its
        /// own.
        /// </summary>
        private void InjectDynamicLibrary_Checked(object sender, RoutedEventArgs e)
        {
            // We want to mutual the FILE_REDIRECTION and TRACE DLLs
            InjectTrace.IsChecked = false;

            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Empty, but still called with null arguments from Setup and UpdateOptionalUIs.
        /// </summary>
        private void InjectDynamicLibrary_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void InjectEnvVar_Checked(object sender, RoutedEventArgs e)
        {
            SetEnvVarConfigItemEnablement(true);
        }

        private void InjectEnvVar_Unchecked(object sender, RoutedEventArgs e)
        {
            SetEnvVarConfigItemEnablement(false);
        }

        /// <summary>
        /// Called by both env-var handlers with the new state; its body is empty, so neither
        /// handler changes the form.
        /// </summary>
        private void SetEnvVarConfigItemEnablement(bool doEnable)
        {
        }

        /// <summary>
        /// Shows the scripts section; the start and end script grids inside it stay collapsed until
        /// their own boxes are checked.
        /// </summary>
        private void InjectScripts_Checked(object sender, RoutedEventArgs e)
        {
            // Show the fix-ups
            ScriptsConfig_Label.Visibility = Visibility.Visible;
            ScriptsConfig.Visibility = Visibility.Visible;
        }

        private void InjectScripts_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hide the fix-ups
            ScriptsConfig_Label.Visibility = Visibility.Collapsed;
            ScriptsConfig.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Start-script details are shown only while their box is checked; the constructor starts
        /// this grid collapsed.
        /// </summary>
        private void Check_StartScript_Checked(object sender, RoutedEventArgs e)
        {
            Grid_StartScript.Visibility = Visibility.Visible;
        }

        private void Check_StartScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_StartScript.Visibility = Visibility.Collapsed;
        }

        private void Check_EndScript_Checked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Visible;
        }

        private void Check_EndScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Deletes the row whose button was clicked. It finds the ListViewItem that contains the
        /// click source, selects it and removes its PsfExe, unless that entry has already been
        /// processed into the action list.
        /// </summary>
        private void Button_Click_DelRow(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element actually clicked, possibly a child inside the button,
            // so the code climbs the visual tree to the containing row.
            var row = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (row != null)
            {
                // Selecting the row first means the row is highlighted even if the deletion is
                // then refused.
                PsfExesView.SelectedIndex = PsfExesView.ItemContainerGenerator.IndexFromContainer(row);
                var item = PsfExesView.ItemContainerGenerator.ItemFromContainer(row) as PsfExe;
                if (item != null)
                {
                    // Entries are matched by reference, so only the exact object shown in the row
                    // counts, not another entry with the same path.
                    bool found = false;
                    foreach (PsfExe psfe in PsfExesList)
                    {
                        if (item == psfe)
                        {
                            // Processed entries show a message and are left in place, and the
                            // return also skips the refresh.
                            if (!psfe.IsProcessedIntoActionList)
                            {
                                found = true;
                                break;
                            }
                            else
                            {
                                MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling Executable Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }

                    if (found)
                    {
                        PsfExesList.Remove(item);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Returns element, or the nearest visual ancestor whose runtime type is exactly type, or
        /// null once the walk passes the root of the visual tree.
        /// </summary>
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            if (element == null) return null;
            // GetType() == type requires an exact match, so an instance of a subclass of the
            // requested type is skipped and the search continues upward.
            if (element.GetType() == type) return element;
            // Recursion takes one frame per level of the visual tree, and a null parent at the
            // root ends it through the first check.
            return GetAncestorByType(System.Windows.Media.VisualTreeHelper.GetParent(element), type);
        }
    }
}
