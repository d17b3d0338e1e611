/*
 * Scans the 64-bit registry views of the local machine and current user hives. It looks for file
 * type associations, ProgIDs, registered-application file and URL associations, and
 * Classes\Applications entries whose keys were written within a recent time window and whose shell
 * commands mention a path from the potential PVAD item list. Setup must run before a scan, because
 * it supplies both that time window and the path list IsCommandRelevant tests every shell command
 * against. The scan button fills five public lists, and each new entry receives a snapshot of the
 * fixup options currently set in this panel. SetUIFromPsfConfigs loads such a snapshot back into
 * the controls and reapplies the panel visibility rules. The per-row remove buttons drop entries
 * not yet processed and refresh the bound views by hand, because plain lists raise no change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UCForFTAs.xaml
    /// </summary>
    public partial class UCForFTAs : UserControl
    {
        /// <summary>
        /// Entries for extension and folder-class keys under Classes, that is names starting with
        /// '.' or equal to *, Directory, Folder or Drive. After a scan this list is the ItemsSource
        /// of PsfFTAsView, and a scan appends to it without clearing it first.
        /// </summary>
        public List<Psf_FTA> PsfFtasList = new List<Psf_FTA>();
        /// <summary>
        /// ProgIDs found directly under Classes during a scan. This is the only result list that is
        /// checked for duplicates: a name is added only once, through IsInPsfProgIdList.
        /// </summary>
        public List<PsfProgID> PsfProgIdsList = new List<PsfProgID>();
        /// <summary>
        /// Registered-application file associations, each pairing an association value name with
        /// the ProgID it points to after ProcessProgID has parsed that ProgID.
        /// </summary>
        public List<Psf_RegisteredApplicationFTA> Psf_RegisteredApplicationFTAList = new List<Psf_RegisteredApplicationFTA>();
        /// <summary>
        /// Registered-application URL associations, built from the URLAssociations key under an
        /// application's capabilities path.
        /// </summary>
        public List<Psf_RegisteredApplicationURL> Psf_RegisteredApplicationURLsList = new List<Psf_RegisteredApplicationURL>();
        /// <summary>
        /// Executables found under Classes\Applications whose Shell subkey has at least one command
        /// that mentions a PVAD path.
        /// </summary>
        public List<Psf_ClassesApplication> Psf_ClassesApplicationList = new List<Psf_ClassesApplication>();
        private String RememberedPVAD;

        /// <summary>
        /// Path list set by Setup. IsCommandRelevant loops over it for every shell command, so it
        /// must be assigned before any scan runs.
        /// </summary>
        List<PVAD_PotentialItem> Pvad_PotentialItems;
        /// <summary>
        /// Search window built in Setup from the configured minutes. For example, 30 minutes gives
        /// 30 × 600,000,000 = 18,000,000,000 ticks. Keys last written longer ago than this are
        /// ignored by WasKeyUpdatedWithin.
        /// </summary>
        TimeSpan ts;


        public UCForFTAs()
        {
            // Builds the XAML tree. The Checked and Unchecked handlers below can already run
            // during this call, which is why several of them test controls for null.
            InitializeComponent();

            PsfFtasList = new List<Psf_FTA>();              // FTA for captures filetypes
            Psf_RegisteredApplicationFTAList = new List<Psf_RegisteredApplicationFTA>();    // RegisteresApplicationsList, progids meant for applications not directly captured

            // Every optional configuration area starts hidden, and the matching Checked handlers
            // show it again. The monitor reminder is not touched here; its visibility is set by
            // the trace and monitor handlers.
            RegLegacyConfig_Label.Visibility = Visibility.Hidden;
            RegLegacyConfig.Visibility = Visibility.Hidden;
            TraceConfig_Label.Visibility = Visibility.Hidden;
            TraceConfig.Visibility = Visibility.Hidden;
            FRFConfig_Label.Visibility = Visibility.Hidden;
            FRFConfig.Visibility = Visibility.Hidden;
            ScriptsConfig_Label.Visibility = Visibility.Hidden;
            ScriptsConfig.Visibility = Visibility.Hidden;
            Grid_StartScript.Visibility = Visibility.Hidden;
            Grid_EndScript.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Prepares the panel for a scan. It records the PVAD, resets the visibility of the
        /// optional areas, copies defaults from the configuration, stores the search window and
        /// path list, and refreshes the counters. A scan started without this call finds no path
        /// list to match commands against.
        /// </summary>
        public void Setup (PsfConfiguration config, List<PVAD_PotentialItem> PVAD_PotentialItems, Boolean UsePVAD, String PVAD)
        {
            RememberedPVAD = PVAD;                                          // carry this along

            // The Unchecked handlers are called directly with null arguments, which they ignore.
            // This returns the optional areas to their hidden state. InjectTrace_Unchecked also
            // clears InjectMonitor, and InjectDynamicLibrary_Unchecked hides the redirection area
            // only while InjectFileRedirection is not checked.
            InjectRegLegacy_Unchecked(null, null);
            InjectTrace_Unchecked(null, null);
            InjectFileRedirection_Unchecked(null, null);
            InjectDynamicLibrary_Unchecked(null, null);
            InjectEnvVar_Unchecked(null, null);
            InjectWaitForDebugger_Unchecked(null, null);

            // Default redirection target taken from the tool configuration. SetPsfConfigsFromUI
            // copies this box into a snapshot only while file redirection is checked.
            FRF_redirectTargetBase.Text = config.DefRedirBase;
            // The window counts back from the moment of the scan, not from the moment Setup ran.
            // The span is computed as minutes times ticks per minute.
            ts = new TimeSpan(config.SearchMinutes * TimeSpan.TicksPerMinute);      // carry this along
            this.Pvad_PotentialItems = PVAD_PotentialItems;

            // Default text for the start-script timeout. SetPsfConfigsFromUI parses it as an
            // unsigned integer, but only when the start script's Wait box is checked.
            Timeout_StartScript.Text = 30000.ToString();

            // The VFS reference option is the inverse of UsePVAD. When this assignment changes the
            // value, WPF raises UseVFSRef_Checked or UseVFSRef_Unchecked, which disable or enable
            // the AppData redirection boxes.
            UseVFSRef.IsChecked = !UsePVAD;

            UpdateCount();
        }

        /// <summary>
        /// Re-reads all five lists into their default collection views. A List&lt;T&gt; raises no
        /// change events, so any add or remove made after ItemsSource was bound stays invisible
        /// until this runs. It also updates the counters and tooltips.
        /// </summary>
        public void ViewRefresh()
        {
            UpdateCount();
            // GetDefaultView returns the same view that a ListView uses when its ItemsSource is
            // this list instance, so refreshing it redraws that ListView.
            ICollectionView FTA_View = CollectionViewSource.GetDefaultView(PsfFtasList);
            FTA_View?.Refresh();
            ICollectionView RA_OwFTA_View = CollectionViewSource.GetDefaultView(Psf_RegisteredApplicationFTAList);
            RA_OwFTA_View?.Refresh();
            ICollectionView RA_OwURL_View = CollectionViewSource.GetDefaultView(Psf_RegisteredApplicationURLsList);
            RA_OwURL_View?.Refresh();
            ICollectionView ClassesApps_View = CollectionViewSource.GetDefaultView(Psf_ClassesApplicationList);
            ClassesApps_View?.Refresh();
            ICollectionView ProgIds_View = CollectionViewSource.GetDefaultView(PsfProgIdsList);
            ProgIds_View?.Refresh();
        }

        /// <summary>
        /// Writes the size of each list into its counter and builds a tooltip listing the members
        /// one per line, or "None." when the list is empty. For two FTAs ".txt" and ".log" the
        /// tooltip becomes ".txt" newline ".log".
        /// </summary>
        private void UpdateCount()
        {
            NumberFTATargets.Text = PsfFtasList.Count.ToString();
            NumberPidTargets.Text = PsfProgIdsList.Count.ToString();
            NumberRegTargets.Text = Psf_RegisteredApplicationFTAList.Count.ToString();
            NumberUrlTargets.Text = Psf_RegisteredApplicationURLsList.Count.ToString();
            NumberClassesAppsTargets.Text = Psf_ClassesApplicationList.Count.ToString();

            if (PsfFtasList.Count > 0)
            {
                // The tooltip is reset to an empty string first. This makes the string cast in the
                // loop valid and keeps a newline from appearing before the first name.
                NumberFTATargets.ToolTip = "";
                foreach (Psf_FTA f in PsfFtasList)
                {
                    if (((String)NumberFTATargets.ToolTip).Length > 0)
                        NumberFTATargets.ToolTip += "\n";
                    NumberFTATargets.ToolTip += f.DottedExt;
                }
            }
            else
            {
                NumberFTATargets.ToolTip = "None.";
            }

            if (PsfProgIdsList.Count > 0)
            {
                NumberPidTargets.ToolTip = "";
                foreach (PsfProgID f in PsfProgIdsList)
                {
                    if (((String)NumberPidTargets.ToolTip).Length > 0)
                        NumberPidTargets.ToolTip += "\n";
                    NumberPidTargets.ToolTip += f.Name;
                }
            }
            else
            {
                NumberPidTargets.ToolTip = "None.";
            }

            // The registered-application lists show names taken from nested objects: the ProgID
            // name here, the URL association name below, and ExeName for Applications entries. An
            // entry whose nested object is null would throw here.
            if (Psf_RegisteredApplicationFTAList.Count > 0)
            {
                NumberRegTargets.ToolTip = "";
                foreach (Psf_RegisteredApplicationFTA f in Psf_RegisteredApplicationFTAList)
                {
                    if (((String)NumberRegTargets.ToolTip).Length > 0)
                        NumberRegTargets.ToolTip += "\n";
                    NumberRegTargets.ToolTip += f.ProgId.Name;
                }
            }
            else
            {
                NumberRegTargets.ToolTip = "None.";
            }

            if (Psf_RegisteredApplicationURLsList.Count > 0)
            {
                NumberUrlTargets.ToolTip = "";
                foreach (Psf_RegisteredApplicationURL f in Psf_RegisteredApplicationURLsList)
                {
                    if (((String)NumberUrlTargets.ToolTip).Length > 0)
                        NumberUrlTargets.ToolTip += "\n";
                    NumberUrlTargets.ToolTip += f.UrlAssociation.Name;
                }
            }
            else
            {
                NumberUrlTargets.ToolTip = "None.";
            }

            if (Psf_ClassesApplicationList.Count > 0)
            {
                NumberClassesAppsTargets.ToolTip = "";
                foreach (Psf_ClassesApplication f in Psf_ClassesApplicationList)
                {
                    if (((String)NumberClassesAppsTargets.ToolTip).Length > 0)
                        NumberClassesAppsTargets.ToolTip += "\n";
                    NumberClassesAppsTargets.ToolTip += f.ExeName;
                }
            }
            else
            {
                NumberClassesAppsTargets.ToolTip = "None.";
            }
        }

        /// <summary>
        /// Builds a new Psf_Configs from the current state of the checkboxes and text boxes, so
        /// each scanned entry holds its own snapshot. IsChecked is a nullable bool. Top-level flags
        /// are copied as they are, including an indeterminate null, while the nested sections are
        /// entered only on an explicit true.
        /// </summary>
        public Psf_Configs SetPsfConfigsFromUI()
        {
            Psf_Configs psfConfigs = new Psf_Configs();

            psfConfigs.PsfLaunch = PsfLaunch.IsChecked;
            psfConfigs.UseVFSRef = UseVFSRef.IsChecked;
            psfConfigs.ForceCWD = ForceCWD.IsChecked;
            psfConfigs.InjectTrace = InjectTrace.IsChecked;
            psfConfigs.LaunchWaitForDebugger = LauncherWaitForDebug.IsChecked;
            // Trace sub-options are read only when trace is on. Otherwise they keep whatever
            // values the Psf_Configs constructor gives them.
            if (psfConfigs.InjectTrace == true)
            {
                psfConfigs.TraceUsesEtw = UseEventLog.IsChecked;
                psfConfigs.InjectMonitor = InjectMonitor.IsChecked;
                psfConfigs.TraceWaitForDebugger = Wait4Debugger.IsChecked;
            }
            psfConfigs.InjectFileRedirection = InjectFileRedirection.IsChecked;
            // Redirection fields, including the three text boxes, are copied only while file
            // redirection is checked.
            if (psfConfigs.InjectFileRedirection == true)
            {
                psfConfigs.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                psfConfigs.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                psfConfigs.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                psfConfigs.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                psfConfigs.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                psfConfigs.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                psfConfigs.FRF_base = FRF_base.Text;
                psfConfigs.FRF_pattern = FRF_pattern.Text;
                psfConfigs.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
            }
            psfConfigs.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;
            psfConfigs.InjectRegLegacy = InjectRegLegacy.IsChecked;
            // The legacy registry items are added one by one to the snapshot's own RegLegacyItems
            // collection; the editor's collection itself is not handed over.
            if (psfConfigs.InjectRegLegacy == true)
            {
                foreach (RegLegacyItem rli in UC_RegLegacyConfigInstance.ConfigItems)
                {
                    psfConfigs.RegLegacyItems.Add(rli);
                }
            }
            psfConfigs.InjectEnvVar = InjectEnvVarFixup.IsChecked;
            psfConfigs.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;
            psfConfigs.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;
            // When scripts are off, only InjectScripts is set to false, and the start and end
            // script fields keep their constructor defaults.
            if (InjectScripts.IsChecked == true)
            {
                psfConfigs.InjectScripts = true;
                if (StopOnScriptError.IsChecked == true)
                    psfConfigs.StopOnScriptError = true;
                else
                    psfConfigs.StopOnScriptError = false;
                if (ExecuteScriptByPassMode.IsChecked == true)
                    psfConfigs.ExecuteScriptByPassMode = true;
                else
                    psfConfigs.ExecuteScriptByPassMode = false;

                // Start-script settings. Unlike the end script, this one also has Wait and
                // Timeout.
                if (Check_StartScript.IsChecked == true)
                {
                    psfConfigs.Inject_StartScript = true;

                    if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                        psfConfigs.StartScript_RunInVirtualEnvironment = true;
                    else
                        psfConfigs.StartScript_RunInVirtualEnvironment = false;
                    if (RunOnce_StartScript.IsChecked == true)
                        psfConfigs.StartScript_RunOnce = true;
                    else
                        psfConfigs.StartScript_RunOnce = false;
                    psfConfigs.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                    psfConfigs.StartScript_ScriptPath = ScriptPath_StartScript.Text;
                    if (ShowWindow_StartScript.IsChecked == true)
                        psfConfigs.StartScript_ShowWindow = true;
                    else
                        psfConfigs.StartScript_ShowWindow = false;
                    if (Wait_StartScript.IsChecked == true)
                    {
                        psfConfigs.StartScript_Wait = true;
                        // Convert.ToUInt32 throws on text that is not a whole number fitting in 32
                        // unsigned bits, for example "abc", "-5", "5000000000" or an empty box. In
                        // that case the timeout becomes 0 and the box is rewritten to "0", so the
                        // panel shows what was stored.
                        try
                        {
                            psfConfigs.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                        } catch
                        {
                            psfConfigs.StartScript_Timeout = 0;
                            Timeout_StartScript.Text = "0";
                        }
                    }
                    else
                        psfConfigs.StartScript_Wait = false;
                }
                else
                    psfConfigs.Inject_StartScript = false;

                // End-script settings mirror the start script, minus Wait and Timeout.
                if (Check_EndScript.IsChecked == true)
                {
                    psfConfigs.Inject_EndScript = true;

                    if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                        psfConfigs.EndScript_RunInVirtualEnvironment = true;
                    else
                        psfConfigs.EndScript_RunInVirtualEnvironment = false;
                    if (RunOnce_EndScript.IsChecked == true)
                        psfConfigs.EndScript_RunOnce = true;
                    else
                        psfConfigs.EndScript_RunOnce = false;
                    psfConfigs.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                    psfConfigs.EndScript_ScriptPath = ScriptPath_EndScript.Text;
                    if (ShowWindow_EndScript.IsChecked == true)
                        psfConfigs.EndScript_ShowWindow = true;
                    else
                        psfConfigs.EndScript_ShowWindow = false;
                }
                else
                    psfConfigs.Inject_EndScript = false;
            }
            else
            {
                psfConfigs.InjectScripts = false;
            }

            return psfConfigs;
        }

        /// <summary>
        /// Loads a stored snapshot into the controls, in the reverse direction of
        /// SetPsfConfigsFromUI, then calls UpdateOptionalUIs. Controls inside a disabled section
        /// are not touched and keep whatever they showed before.
        /// </summary>
        public void SetUIFromPsfConfigs(Psf_Configs configs)
        {
            PsfLaunch.IsChecked = configs.PsfLaunch;
            UseVFSRef.IsChecked = configs.UseVFSRef;
            ForceCWD.IsChecked = configs.ForceCWD;
            InjectTrace.IsChecked = configs.InjectTrace;
            LauncherWaitForDebug.IsChecked = configs.LaunchWaitForDebugger;
            // Trace sub-options are loaded only when trace is on, matching how SetPsfConfigsFromUI
            // saved them.
            if (configs.InjectTrace == true)
            {
                UseEventLog.IsChecked = configs.TraceUsesEtw;
                InjectMonitor.IsChecked = configs.InjectMonitor;
                Wait4Debugger.IsChecked = configs.TraceWaitForDebugger;
            }
            InjectFileRedirection.IsChecked = configs.InjectFileRedirection;
            if (configs.InjectFileRedirection == true)
            {
                FRF_IsExclusion.IsChecked = configs.FRF_IsExclusion;
                FRF_IsAllKnownFolders.IsChecked = configs.FRF_IsAllKnownFolders;
                FRF_IsAppDataRoaming.IsChecked = configs.FRF_IsAppDataRoaming;
                FRF_IsAppDataLocal.IsChecked = configs.FRF_IsAppDataLocal;
                FRF_IsGeneral.IsChecked = configs.FRF_IsGeneral;
                FRF_IsReadOnly.IsChecked = configs.FRF_IsReadOnly;
                FRF_base.Text = configs.FRF_base;
                FRF_pattern.Text = configs.FRF_pattern;
                FRF_redirectTargetBase.Text = configs.FRF_redirectTargetBase;
            }
            InjectEnvVarFixup.IsChecked = configs.InjectEnvVar;
            EnvVar_IsReadOnly.IsChecked = configs.EnvVarIsReadOnly;

            InjectDynamicLibrary.IsChecked = configs.InjectDynamicLibrary;
            InjectRegLegacy.IsChecked = configs.InjectRegLegacy;
            // Items are appended to the editor without clearing it first. Loading two snapshots in
            // a row therefore shows the items of both. The editor's view is refreshed afterwards.
            if (configs.InjectRegLegacy == true)
            {
                foreach (RegLegacyItem rli in configs.RegLegacyItems)
                {
                    UC_RegLegacyConfigInstance.ConfigItems.Add(rli);
                }
                UC_RegLegacyConfigInstance.ViewRefresh();
            }
            InjectWaitForDebugger.IsChecked = configs.InjectWaitForDebugger;

            if (configs.InjectScripts == true)
            {
                InjectScripts.IsChecked = true;
                if (configs.StopOnScriptError == true)
                    StopOnScriptError.IsChecked = true;
                else
                    StopOnScriptError.IsChecked = false;
                if (configs.ExecuteScriptByPassMode == true)
                    ExecuteScriptByPassMode.IsChecked = true;
                else
                    ExecuteScriptByPassMode.IsChecked = false;

                if (configs.Inject_StartScript == true)
                {
                    Check_StartScript.IsChecked = true;

                    if (configs.StartScript_RunInVirtualEnvironment == true)
                        RunInVirtualEnvironment_StartScript.IsChecked = true;
                    else
                        RunInVirtualEnvironment_StartScript.IsChecked = false;
                    if (configs.StartScript_RunOnce == true)
                        RunOnce_StartScript.IsChecked = true;
                    else
                        RunOnce_StartScript.IsChecked = false;
                    ScriptArguments_StartScript.Text = configs.StartScript_scriptArguments;
                    ScriptPath_StartScript.Text = configs.StartScript_ScriptPath;
                    if (configs.StartScript_ShowWindow == true)
                        ShowWindow_StartScript.IsChecked = true;
                    else
                        ShowWindow_StartScript.IsChecked = false;
                    // The timeout text is replaced only when Wait was stored as on. Otherwise the
                    // box keeps its previous text, which at first is the default set in Setup.
                    if (configs.StartScript_Wait == true)
                    {
                        Wait_StartScript.IsChecked = true;
                        Timeout_StartScript.Text = configs.StartScript_Timeout.ToString();
                    }
                    else
                        Wait_StartScript.IsChecked = false;
                }
                else
                    Check_StartScript.IsChecked = false;

                if (configs.Inject_EndScript == true)
                {
                    Check_EndScript.IsChecked = true;

                    if (configs.EndScript_RunInVirtualEnvironment == true)
                        RunInVirtualEnvironment_EndScript.IsChecked = true;
                    else
                        RunInVirtualEnvironment_EndScript.IsChecked = false;
                    if (configs.EndScript_RunOnce == true)
                        RunOnce_EndScript.IsChecked = true;
                    else
                        RunOnce_EndScript.IsChecked = false;
                    ScriptArguments_EndScript.Text = configs.EndScript_scriptArguments;
                    ScriptPath_EndScript.Text = configs.EndScript_ScriptPath;
                    if (configs.EndScript_ShowWindow == true)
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

            // Applies the visibility rules for every optional section from the stored flags,
            // independent of whether the IsChecked assignments above raised events.
            UpdateOptionalUIs(configs);
        }

        /// <summary>
        /// Calls the Checked or Unchecked handler for each section directly, in a fixed order.
        /// Order matters, because the handlers change each other's checkboxes: InjectTrace_Checked
        /// unchecks file redirection, and InjectFileRedirection_Checked and
        /// InjectDynamicLibrary_Checked uncheck trace. A handler that runs later can therefore
        /// override what an earlier one set.
        /// </summary>
        private void UpdateOptionalUIs(Psf_Configs configs)
        {
            if (configs.InjectTrace == true)
            {
                // InjectTrace_Checked always forces InjectMonitor to true, so the stored monitor
                // setting is written back right after it.
                InjectTrace_Checked(null, null);
                InjectMonitor.IsChecked = configs.InjectMonitor;
            }
            else
                InjectTrace_Unchecked(null, null);

            // Redirection runs after trace. When both flags are stored as true,
            // InjectFileRedirection_Checked unchecks trace and shows the redirection area.
            if (configs.InjectFileRedirection == true)
                InjectFileRedirection_Checked(null, null);
            else
                InjectFileRedirection_Unchecked(null, null);

            if (configs.InjectDynamicLibrary == true)
                InjectDynamicLibrary_Checked(null, null);
            else
                InjectDynamicLibrary_Unchecked(null, null);

            if (configs.InjectRegLegacy == true)
                InjectRegLegacy_Checked(null, null);
            else
                InjectRegLegacy_Unchecked(null, null);

            if (configs.InjectWaitForDebugger == true)
                InjectWaitForDebugger_Checked(null, null);
            else
                InjectWaitForDebugger_Unchecked(null, null);

            if (configs.InjectScripts == true)
                InjectScripts_Checked(null, null);
            else
                InjectScripts_Unchecked(null, null);

        }



        /// <summary>
        /// Runs the whole scan synchronously on the UI thread. While it runs, the wait cursor is
        /// shown and the clicked button is disabled. HKLM is scanned before HKCU, each through the
        /// 64-bit view. Then the five lists are bound and the views refreshed.
        /// </summary>
        private void Button_Click_FindModFTAs(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            (sender as Button).IsEnabled = false;

            Debug.WriteLine("PsfTooling: Start UCforFTAs SelModFTAs");

            // process FTAs. Will be displayed in FtasList.
            Microsoft.Win32.RegistryKey tHKLM64RK = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            Microsoft.Win32.RegistryKey tSOFTWARE64RK = tHKLM64RK.OpenSubKey("SOFTWARE");
            // The Classes key feeds ProcessClassesKey4NewUpdated.
            // ProcessRegisteredApplicationsKey4New receives the hive root instead, because the
            // paths stored under RegisteredApplications are opened relative to that root.
            Microsoft.Win32.RegistryKey tClasses64RK = tHKLM64RK.OpenSubKey("SOFTWARE\\Classes");
            // The true flag tells WasKeyUpdatedWithin to read last-write times from the machine
            // hive, and tells the entries that they come from HKLM.
            ProcessClassesKey4NewUpdated(true, tClasses64RK, ts);
            ProcessRegisteredApplicationsKey4New(true, tHKLM64RK, ts);
            tClasses64RK.Close();
            tSOFTWARE64RK.Close();
            tHKLM64RK.Close();

            Microsoft.Win32.RegistryKey Hkcu64BitRK = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            Microsoft.Win32.RegistryKey HkcuSoftware64BitRK = Hkcu64BitRK.OpenSubKey("SOFTWARE");
            Microsoft.Win32.RegistryKey HkcuClasses64BitRK = Hkcu64BitRK.OpenSubKey("SOFTWARE\\Classes");
            // Same two passes for the current user, with isHklm false. Because HKLM ran first, a
            // ProgID name that appears in both hives is kept only in its machine form, since
            // IsInPsfProgIdList blocks the second one.
            ProcessClassesKey4NewUpdated(false, HkcuClasses64BitRK, ts);
            ProcessRegisteredApplicationsKey4New(false, Hkcu64BitRK, ts);
            HkcuClasses64BitRK.Close();
            HkcuSoftware64BitRK.Close();
            Hkcu64BitRK.Close();

            // The same list instances are bound on every click. A second scan appends its findings
            // to the earlier ones, and only ProgIDs are checked for duplicates.
            PsfFTAsView.ItemsSource = PsfFtasList;
            PsfProgIDsView.ItemsSource = PsfProgIdsList;
            PsfRAProgIDsView.ItemsSource = Psf_RegisteredApplicationFTAList;
            Psf_RegisteredApplicationURLsView.ItemsSource = Psf_RegisteredApplicationURLsList;
            Psf_ClassesApplicationsView.ItemsSource = Psf_ClassesApplicationList;
            ViewRefresh();

            Debug.WriteLine("PsfTooling: End UCforFTAs SelModFTAs");

            Thread.Sleep(1000); // do this so that button.IsEnabled and Mouse.etc actions are truly visible
            (sender as Button).IsEnabled = true;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Sorts every subkey of a Classes key into one of three branches: extension or folder
        /// classes become FTAs, Applications entries become executables, and the remaining names,
        /// apart from a few known non-ProgID names, are tried as ProgIDs. Every branch first checks
        /// that the relevant key was written within the interval. Each name runs in its own try, so
        /// an error only logs a message and the scan moves on to the next name.
        /// </summary>
        private void ProcessClassesKey4NewUpdated(bool isHklm, Microsoft.Win32.RegistryKey key, TimeSpan interval)
        {
            foreach (string name in key.GetSubKeyNames())
            {
                try
                {
                    // Extension-style names plus the four special shell classes. The checks are
                    // case-sensitive string compares on the names returned by GetSubKeyNames.
                    if (name.StartsWith(".") || name.Equals("*") || name.Equals("Directory") || name.Equals("Folder") || name.Equals("Drive"))
                    {
                        // WasKeyUpdatedWithin opens paths relative to the hive root, so the hive
                        // name before the first backslash is cut off. For example,
                        // "HKEY_LOCAL_MACHINE\SOFTWARE\Classes" plus ".txt" becomes
                        // "SOFTWARE\Classes\.txt".
                        string targetPath = key.Name.Substring(key.Name.IndexOf("\\") + 1) + "\\" + name;
                        if (WasKeyUpdatedWithin(isHklm, targetPath, interval))
                        {
                            Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: FTA UPD: " + name);
                            bool AddToList = false;
                            Psf_FTA value = new Psf_FTA(isHklm, name);      // FTA for captured file types.
                            // Each FTA gets its own snapshot of the panel options as they are at
                            // scan time. Changing the panel later does not alter entries already
                            // found.
                            value.PsfConfigs = SetPsfConfigsFromUI();

                            Microsoft.Win32.RegistryKey extKey = key.OpenSubKey(name);
                            Microsoft.Win32.RegistryKey shellKey = extKey.OpenSubKey("shell");
                            if (shellKey != null)
                            {
                                // ProcessShell returns null unless at least one verb's command
                                // mentions a PVAD path. A recently written extension with no
                                // relevant command is therefore not listed.
                                value.Shell = ProcessShell(shellKey);
                                if (value.Shell != null)
                                    AddToList = true;
                            }

                            Object oDefaultVal = extKey.GetValue("");
                            if (oDefaultVal != null && !oDefaultVal.Equals(name))
                            {
                                // This is the indirection product
                                try
                                {
                                    string File = extKey.GetValue("").ToString();
                                    if (File.Length > 0)
                                    {
                                        Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(File);
                                        if (subKey != null)
                                        {
                                            subKey.Close();
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // The entry is kept only when the shell produced verbs. The keys are
                            // closed either way.
                            if (AddToList)
                            {
                                PsfFtasList.Add(value);
                            }
                            shellKey?.Close();
                            extKey.Close();
                        }
                        else
                        {
                            // was the targetPath\\OpenWithProgId key modified?
                            if (WasKeyUpdatedWithin(isHklm, targetPath + "\\OpenWithProgids", interval) ||
                                WasKeyUpdatedWithin(isHklm, targetPath + "\\OpenWithList", interval))
                            {
                                // Reached when the extension key itself is older than the window
                                // but one of its OpenWithProgids or OpenWithList subkeys was
                                // written within it.
                                Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: FTAOpenWith UPD: " + name);
                                // set up for the config injection.
                                Psf_FTA value = new Psf_FTA(isHklm, name);      // FTA for extension captured from OpenWithProgiD
                                // The options are copied field by field here instead of through
                                // SetPsfConfigsFromUI. Monitor and redirection fields are copied
                                // whatever the state of their parent flags. UseVFSRef,
                                // LaunchWaitForDebugger, the trace ETW and debugger options and
                                // all script settings are not set, and keep whatever PsfConfigs
                                // held after the Psf_FTA constructor.
                                value.PsfConfigs.PsfLaunch = PsfLaunch.IsChecked;
                                value.PsfConfigs.ForceCWD = ForceCWD.IsChecked;
                                value.PsfConfigs.InjectTrace = InjectTrace.IsChecked;
                                value.PsfConfigs.InjectMonitor = InjectMonitor.IsChecked;
                                value.PsfConfigs.InjectFileRedirection = InjectFileRedirection.IsChecked;
                                value.PsfConfigs.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                                value.PsfConfigs.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                                value.PsfConfigs.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                                value.PsfConfigs.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                                value.PsfConfigs.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                                value.PsfConfigs.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                                value.PsfConfigs.FRF_base = FRF_base.Text;
                                value.PsfConfigs.FRF_pattern = FRF_pattern.Text;
                                value.PsfConfigs.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
                                value.PsfConfigs.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;
                                value.PsfConfigs.InjectRegLegacy = InjectRegLegacy.IsChecked;
                                if (value.PsfConfigs.InjectRegLegacy == true)
                                {
                                    foreach (RegLegacyItem rli in UC_RegLegacyConfigInstance.ConfigItems)
                                    {
                                        value.PsfConfigs.RegLegacyItems.Add(rli);
                                    }
                                }
                                value.PsfConfigs.InjectEnvVar = InjectEnvVarFixup.IsChecked;
                                value.PsfConfigs.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;
                                value.PsfConfigs.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;
                                // Shell is read from the extension's shell key, as above. The
                                // entry is added only if Shell holds at least one verb.
                                using (Microsoft.Win32.RegistryKey extKey = key.OpenSubKey(name))
                                using (Microsoft.Win32.RegistryKey shellKey = extKey.OpenSubKey("shell"))
                                    value.Shell = ProcessShell(shellKey);
                                if (value.Shell != null && value.Shell.Verbs.Count > 0)
                                {
                                    PsfFtasList.Add(value);
                                }
                            }
                        }
                    }
                    else if (name.Equals("Applications"))
                    {
                        // start these next executables in a VE
                        Microsoft.Win32.RegistryKey applicationsKey = key.OpenSubKey(name, false);
                        if (applicationsKey != null)
                        {
                            // Each executable subkey under Applications has its own timestamp
                            // check, for example "SOFTWARE\Classes\Applications\tool.exe". Only
                            // entries written within the window are opened.
                            foreach (string eName in applicationsKey.GetSubKeyNames())
                            {
                                string targetPath = applicationsKey.Name.Substring(applicationsKey.Name.IndexOf("\\") + 1) + "\\" + eName;
                                if (WasKeyUpdatedWithin(isHklm, targetPath, interval))
                                {
                                    Microsoft.Win32.RegistryKey exeKey = applicationsKey.OpenSubKey(eName, false);
                                    if (exeKey != null)
                                    {
                                        // Registry lookups ignore case, so "Shell" finds a subkey
                                        // stored as "shell".
                                        Microsoft.Win32.RegistryKey shellKey = exeKey.OpenSubKey("Shell");
                                        if (shellKey != null)
                                        {
                                            // The entry is named after the executable subkey and
                                            // gets a fresh options snapshot. It is added only when
                                            // ProcessShell finds a relevant verb.
                                            Psf_ClassesApplication value = new Psf_ClassesApplication(isHklm, eName);
                                            value.PsfConfigs = SetPsfConfigsFromUI();
                                            value.Shell = ProcessShell(shellKey);
                                            if (value.Shell != null)
                                                Psf_ClassesApplicationList.Add(value);
                                        }
                                        shellKey?.Close();
                                        exeKey.Close();
                                    }
                                }
                            }
                            applicationsKey.Close();
                        }
                    }
                    else if (!(
                            (name.Equals("AppID")) ||
                             name.Equals("APPLICATION") ||
                             name.Equals("AppUserModeId") ||
                             name.StartsWith("AppX") ||
                             name.Equals("CLSID") ||
                             name.Equals("Interface") ||
                             name.StartsWith("AppX")
                            ))
                    {
                        // Check for ProgIds. Note that they mostly look the same as applications. But we can exclude the ones in the lists above
                        string targetPath = key.Name.Substring(key.Name.IndexOf("\\") + 1) + "\\" + name;
                        // Names that are not extensions, not Applications and not on the exclusion
                        // list are treated as ProgID candidates. The exclusion compares are
                        // case-sensitive, and any name starting with AppX is skipped.
                        if (WasKeyUpdatedWithin(isHklm, targetPath, interval))
                        {
                            Microsoft.Win32.RegistryKey progIdAndSubkeysKey = key.OpenSubKey(name);
                            if (progIdAndSubkeysKey != null)
                            {
                                // A candidate needs a Shell subkey before it is parsed.
                                // ProcessProgID then opens that subkey again by itself.
                                Microsoft.Win32.RegistryKey shellKey = progIdAndSubkeysKey.OpenSubKey("Shell");
                                if (shellKey != null)
                                {
                                    Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: ProgID UPD: " + name);
                                    // The name check keeps one entry per ProgID name across both
                                    // hives and across repeated scans.
                                    if (!IsInPsfProgIdList(name))
                                    {
                                        PsfProgID appOwnedProgId = ProcessProgID(progIdAndSubkeysKey, name);
                                        if (appOwnedProgId != null)
                                        {
                                            PsfProgIdsList.Add(appOwnedProgId);
                                            Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: Add to PsfProgIdList: " + name);
                                        }
                                    }
                                }
                                shellKey?.Close();
                                progIdAndSubkeysKey.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error in any branch ends the work for this name only. Keys opened before
                    // the error are not closed on this path.
                    Debug.WriteLine("PsfTooling: ProcessClassesKey4New Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Parses the shell verbs of a ProgID key into a new PsfProgID carrying a fresh options
        /// snapshot. It returns null when there is no shell subkey or when no verb's command
        /// mentions a PVAD path, and callers use null to skip the ProgID. The command parsing is
        /// the same as in ProcessShell.
        /// </summary>
        private PsfProgID ProcessProgID(Microsoft.Win32.RegistryKey ProgId, string sProgId)
        {
            bool isHklm = false;
            // The hive is taken from the key's own full name rather than from the caller. Keys
            // opened under the LocalMachine base key have names that begin "HKEY_LOCAL_MACHINE";
            // any other key counts as per-user.
            if (ProgId.Name.StartsWith("HKEY_LOCAL_MACHINE"))
                isHklm = true;

            Psf_Configs tmpConfigs = SetPsfConfigsFromUI();
            PsfProgID progId = new PsfProgID(isHklm, sProgId, tmpConfigs);

            bool modified = false;
            Microsoft.Win32.RegistryKey shellKey = ProgId.OpenSubKey("shell");
            if (shellKey != null)
            {
                // Each verb is read from shell\<verb>\command, using the command key's default
                // value. Verbs without a command key or a default value are skipped.
                foreach (string sVerb in shellKey.GetSubKeyNames())
                {
                    Microsoft.Win32.RegistryKey verbKey = shellKey.OpenSubKey(sVerb);
                    if (verbKey != null)
                    {
                        Microsoft.Win32.RegistryKey commandKey = verbKey.OpenSubKey("command");
                        if (commandKey != null)
                        {
                            Object oCommands = commandKey.GetValue("");
                            if (oCommands != null)
                            {
                                string sCommands = commandKey.GetValue("").ToString();
                                if (sCommands != null && sCommands.Length > 0)
                                {
                                    if (sCommands[0] == '\"')
                                    {
                                        // For the quoted command "C:\P\a.exe" "%1", the closing
                                        // quote lies at index 10 of the string after the first
                                        // character, so 10 + 2 = 12 characters are taken, which is
                                        // the path with both quotes. If there is no closing quote,
                                        // IndexOf gives -1 and only the opening quote character is
                                        // taken.
                                        string sExecutableName = sCommands.Substring(0, sCommands.Substring(1).IndexOf("\"") + 2); // skip the "
                                        if (IsCommandRelevant(sExecutableName))
                                        {
                                            // Everything after the executable and one separator
                                            // character becomes the parameters, with an outer pair
                                            // of quotes removed. In the example above that is "%1"
                                            // reduced to %1. A command made up only of the quoted
                                            // executable gets empty parameters.
                                            string sParms = sCommands.Length > sExecutableName.Length ? DropExternalQuotes(sCommands.Substring(sExecutableName.Length + 1)) : "";
                                            // Each verb records its name, the executable exactly
                                            // as parsed (quotes kept), the parameters and the full
                                            // registry path of its command key.
                                            progId.Shell.Verbs.Add(new PsfShellVerb(sVerb, sExecutableName, sParms, commandKey.Name));
                                            modified = true;
                                        }
                                    }
                                    else if (sCommands[0] == '\'') // single ticks? not sure MS supports this. People may have "stuck the landing" somehow, but we won't handle this yet here. We could?
                                    {
                                        // Same slicing as the double-quote case, but with single
                                        // quotes as the delimiters.
                                        string sExecutableName = sCommands.Substring(0, sCommands.Substring(1).IndexOf("'") + 2); // skip the '
                                        if (IsCommandRelevant(sExecutableName))
                                        {
                                            string sParms = sCommands.Length > sExecutableName.Length ? DropExternalQuotes(sCommands.Substring(sExecutableName.Length + 1)) : "";
                                            progId.Shell.Verbs.Add(new PsfShellVerb(sVerb, sExecutableName, sParms, commandKey.Name));
                                            modified = true;
                                        }
                                    }
                                    else       // no quotes
                                    {
                                        if (sCommands.Contains(" "))
                                        {
                                            // IndexOf searches from the second character, and
                                            // adding 1 maps the result back to the full string.
                                            // For "C:\P\a.exe %1" that gives 9 + 1 = 10, so the
                                            // executable is C:\P\a.exe and the parameters are %1.
                                            // An unquoted path that contains a space, such as
                                            // C:\Program Files\a.exe, is cut at that space, and
                                            // relevance is tested on C:\Program only.
                                            string sExecutableName = sCommands.Substring(0, sCommands.Substring(1).IndexOf(" ") + 1);
                                            if (IsCommandRelevant(sExecutableName))
                                            {
                                                string sParms = DropExternalQuotes(sCommands.Substring(sExecutableName.Length + 1));
                                                progId.Shell.Verbs.Add(new PsfShellVerb(sVerb, sExecutableName, sParms, commandKey.Name));
                                                modified = true;
                                            }
                                        }
                                        else
                                        {
                                            // A command with no space and no quote is taken whole
                                            // as the executable, with empty parameters.
                                            if (IsCommandRelevant(sCommands))
                                            {
                                                progId.Shell.Verbs.Add(new PsfShellVerb(sVerb, sCommands, "", commandKey.Name));
                                                modified = true;
                                            }
                                        }
                                    }
                                }
                            }
                            commandKey.Close();
                        }
                        verbKey.Close();
                    }
                }
                shellKey.Close();
                // A PsfProgID is returned only when at least one verb was added. Otherwise the
                // method falls through to null.
                if (modified)
                {
                    return progId;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a shell key into a PsfShell holding one verb per relevant command, parsed the same
        /// way as in ProcessProgID. It accepts a null key and returns null both in that case and
        /// when no command mentions a PVAD path. Callers treat null as "nothing to record".
        /// </summary>
        private PsfShell ProcessShell(Microsoft.Win32.RegistryKey kShell)
        {
            bool modified = false;
            PsfShell psfShell = new PsfShell();
            if (kShell != null)
            {
                foreach (string sVerb in kShell.GetSubKeyNames())
                {
                    Microsoft.Win32.RegistryKey verbKey = kShell.OpenSubKey(sVerb);
                    if (verbKey != null)
                    {
                        Microsoft.Win32.RegistryKey commandKey = verbKey.OpenSubKey("command");
                        if (commandKey != null)
                        {
                            Object oCommands = commandKey.GetValue("");
                            if (oCommands != null)
                            {
                                string sCommands = commandKey.GetValue("").ToString();
                                if (sCommands != null && sCommands.Length > 0)
                                {
                                    if (sCommands[0] == '\"')
                                    {
                                        // The executable keeps its surrounding quotes, and
                                        // parameters start one character after it. For example,
                                        // "C:\P\a.exe" "%1" gives the path in quotes and %1.
                                        string sExecutableName = sCommands.Substring(0, sCommands.Substring(1).IndexOf("\"") + 2); // skip the "
                                        if (IsCommandRelevant(sExecutableName))
                                        {
                                            string sParms = sCommands.Length > sExecutableName.Length ? DropExternalQuotes(sCommands.Substring(sExecutableName.Length + 1)) : "";
                                            psfShell.Verbs.Add(new PsfShellVerb(sVerb, sExecutableName, sParms, commandKey.Name));
                                            modified = true;
                                        }
                                    }
                                    else if (sCommands[0] == '\'') // single ticks? not sure MS supports this. People may have "stuck the landing" somehow, but we won't handle this yet here.
                                    {
                                        string sExecutableName = sCommands.Substring(0, sCommands.Substring(1).IndexOf("'") + 2); // skip the '
                                        if (IsCommandRelevant(sExecutableName))
                                        {
                                            string sParms = sCommands.Length > sExecutableName.Length ? DropExternalQuotes(sCommands.Substring(sExecutableName.Length + 1)) : "";
                                            psfShell.Verbs.Add(new PsfShellVerb(sVerb, sExecutableName, sParms, commandKey.Name));
                                            modified = true;
                                        }
                                    }
                                    else       // no quotes
                                    {
                                        if (sCommands.Contains(" "))
                                        {
                                            // Cuts at the first space after the first character. A
                                            // path that contains a space and has no quotes is
                                            // therefore split at that space.
                                            string sExecutableName = sCommands.Substring(0, sCommands.Substring(1).IndexOf(" ") + 1); // search remainder of string for first space
                                            if (IsCommandRelevant(sExecutableName))
                                            {
                                                string sParms = DropExternalQuotes(sCommands.Substring(sExecutableName.Length + 1));
                                                psfShell.Verbs.Add(new PsfShellVerb(sVerb, sExecutableName, sParms, commandKey.Name));
                                                modified = true;
                                            }
                                        }
                                        else
                                        {
                                            if (IsCommandRelevant(sCommands))
                                            {
                                                psfShell.Verbs.Add(new PsfShellVerb(sVerb, sCommands, "", commandKey.Name));    // whole thing is executable name
                                                modified = true;
                                            }
                                        }
                                    }
                                }
                            }
                            commandKey.Close();
                        }
                        verbKey.Close();
                    }
                }
            }
            // An empty PsfShell is never returned. Callers test for null instead of testing the
            // verb count, although one FTA branch also tests the count.
            if (modified) return psfShell;
            return null;
        }

        /// <summary>
        /// Walks the values of Software\RegisteredApplications under a hive root. Each value holds
        /// a capabilities path. Under that path, the FileAssociations and URLAssociations keys are
        /// used only when written within the interval, and each association's ProgID is resolved
        /// and parsed under Software\Classes of the same hive. A missing RegisteredApplications key
        /// gives an empty loop.
        /// </summary>
        private void ProcessRegisteredApplicationsKey4New(bool isHklm, Microsoft.Win32.RegistryKey key, TimeSpan interval)
        {
            Debug.WriteLine("PsfTooling: Start UCforFTAs ProcessRegisteredApplicationsKey4New isHklm=" + isHklm.ToString());

            Microsoft.Win32.RegistryKey registeredApplicationsKey = key.OpenSubKey("Software\\RegisteredApplications");
            foreach (string name in registeredApplicationsKey?.GetValueNames() ?? new string[0])
            {
                // the values of registered applications are either a relative path to a subkey or an absolute path to a capabilities key.
                Debug.WriteLine("PsfTooling: ProcessRegisteredApplicationsKey4New: Process " + name);
                try
                {
                    // Non-string data gives null here. OpenSubKey then throws, and the catch at
                    // the end of this loop skips that application.
                    string sCapabilitiesPath = registeredApplicationsKey.GetValue(name) as string;
                    // The capabilities path is opened relative to the hive root passed in, not
                    // relative to RegisteredApplications.
                    Microsoft.Win32.RegistryKey Capabilities = key.OpenSubKey(sCapabilitiesPath);
                    if (Capabilities != null)
                    {
                        Microsoft.Win32.RegistryKey FileAssociationsKey = Capabilities.OpenSubKey("FileAssociations");
                        Microsoft.Win32.RegistryKey URLAssociationsKey;
                        // Start of key analysis
                        if (FileAssociationsKey != null)
                        {
                            // The timestamp is checked once for the whole FileAssociations key. If
                            // it is recent, every association under it is processed, including
                            // ones that were not changed.
                            string targetPath = FileAssociationsKey.Name.Substring(FileAssociationsKey.Name.IndexOf("\\") + 1);
                            if (WasKeyUpdatedWithin(isHklm, targetPath, interval))
                            {
                                Debug.WriteLine("New RegisteredApplication FileAssociation:" + sCapabilitiesPath + " / " + targetPath);
                                foreach (string assocName in FileAssociationsKey.GetValueNames())
                                {
                                    try
                                    {
                                        // The value name is the association, for example ".txt",
                                        // and its data is the ProgID. The ProgID is always looked
                                        // up in the same hive as the application.
                                        string sProgId = (string)FileAssociationsKey.GetValue(assocName);
                                        Microsoft.Win32.RegistryKey pathAssociation = key.OpenSubKey("Software\\Classes\\" + sProgId);
                                        if (pathAssociation != null)
                                        {
                                            PsfProgID progID = ProcessProgID(pathAssociation, sProgId);
                                            if (progID != null)
                                            {
                                                // IsProgIdListedInFta also returns false when the
                                                // lookup fails, so an error there records the entry
                                                // as not handled by the FTA.
                                                bool isListedInFta = IsProgIdListedInFta(isHklm, assocName, sProgId);   // true if this progid is already handled by the FTA
                                                Psf_RegisteredApplicationFTA registeredApplicationFTA = new Psf_RegisteredApplicationFTA(assocName, progID, isHklm, isListedInFta);
                                                try
                                                {
                                                    // If the snapshot throws, the entry keeps whatever
                                                    // PsfConfigs its constructor set and is still added.
                                                    registeredApplicationFTA.PsfConfigs = SetPsfConfigsFromUI();
                                                }
                                                catch
                                                {
                                                }
                                                // Registered-application entries are not checked for
                                                // duplicates, so repeated scans add them again.
                                                Psf_RegisteredApplicationFTAList.Add(registeredApplicationFTA);
                                            }
                                            pathAssociation.Close();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                                Debug.WriteLine("old RegisteredApplication FileAssociation:" + sCapabilitiesPath + " / " + targetPath);
                            FileAssociationsKey.Close();

                        }
                        URLAssociationsKey = Capabilities.OpenSubKey("URLAssociations");
                        if (URLAssociationsKey != null)
                        {
                            string targetPath = URLAssociationsKey.Name.Substring(URLAssociationsKey.Name.IndexOf("\\") + 1);
                            // Same flow for URL associations, where each value name is a scheme
                            // and its data is a ProgID.
                            if (WasKeyUpdatedWithin(isHklm, targetPath, interval))
                            {
                                // as above, but for URL associations. https://learn.microsoft.com/en-us/windows/win32/shell/fa-http-handlers
                                foreach (string assocUriName in URLAssociationsKey.GetValueNames())
                                {
                                    try
                                    {
                                        string sProgId = (string)URLAssociationsKey.GetValue(assocUriName);
                                        Microsoft.Win32.RegistryKey progIdWithCommandKey = key.OpenSubKey("Software\\Classes\\" + sProgId);
                                        if (progIdWithCommandKey != null)
                                        {
                                            PsfProgID value = ProcessProgID(progIdWithCommandKey, sProgId);
                                            if (value != null)
                                            {
                                                // No separate options snapshot is assigned to URL
                                                // entries here. The ProgID passed in already carries
                                                // the snapshot taken in ProcessProgID.
                                                UrlAssociation urlAssociation = new UrlAssociation(assocUriName, sProgId);
                                                Psf_RegisteredApplicationURL psf_RegisteredApplicationURL = new Psf_RegisteredApplicationURL(urlAssociation, value, isHklm);
                                                Psf_RegisteredApplicationURLsList.Add(psf_RegisteredApplicationURL);
                                            }
                                            progIdWithCommandKey.Close();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.WriteLine("ProcessRegisteredApplicationKey4New URL exception: " + e.Message);
                                    }
                                }
                            }
                            URLAssociationsKey.Close();
                        }
                        Capabilities.Close();
                    }
                    else
                        Debug.WriteLine("PsfTooling: ProcessRegisteredApplicationsKey4New: Capabilities==null");
                }
                catch (Exception e)
                {
                    Debug.WriteLine("ProcessRegisteredApplicationKey4New main exception: " + e.Message);
                }
            }
            // Closed after the loop. The null-conditional covers a hive without a
            // RegisteredApplications key.
            registeredApplicationsKey?.Close();
            Debug.WriteLine("PsfTooling: End UCforFTAs ProcessRegisteredApplicationsKey4New isHklm=" + isHklm.ToString());
        }

        /// <summary>
        /// RegistryKey exposes no last-write time, so the key is opened through the native API and
        /// queried with RegQueryInfoKey. It returns true when the time since the last write is no
        /// longer than the interval. For example, with a 30-minute window, a key written 10 minutes
        /// ago gives true and one written 45 minutes ago gives false.
        /// </summary>
        private bool WasKeyUpdatedWithin(bool isHklm, string path, TimeSpan interval)
        {
            int regType = 1;   // KEY_QUERY_VALUE
            // Root handle for the hive. The first value is used when isHklm is true and the second
            // otherwise, and the path must be relative to that root.
            UIntPtr key = (UIntPtr)UInt32.Parse("80000002", System.Globalization.NumberStyles.HexNumber);
            if (!isHklm)
                key = (UIntPtr)UInt32.Parse("80000001", System.Globalization.NumberStyles.HexNumber);
            UIntPtr hResult;
            int result = RegOpenKeyEx_DllImport(key, path, 0, regType, out hResult);      // not using the local result wrappper

            bool returnPathInfo = true;

            // https://learn.microsoft.com/en-us/windows/win32/api/winreg/nf-winreg-regqueryinfokeyw

            StringBuilder RetClass = new StringBuilder(1024);
            // The character count passed in and out for the class-name buffer. Only the last-write
            // time is used from this query.
            uint cchClass = (uint)RetClass.Capacity + 1;
            uint lpcSubKeys;
            uint lpcbMaxSubKeyLen;
            uint lpcbMaxClassLen;
            uint lpcValues;
            uint lpcbMaxValueNameLen;
            uint lpcbMaxValueLen;
            uint lpcbSecurityDescriptor;
            Int64 lpftLastWriteTime;
            int ret = RegQueryInfoKey(hResult, RetClass, ref cchClass, IntPtr.Zero, out lpcSubKeys, out lpcbMaxSubKeyLen,
                out lpcbMaxClassLen, out lpcValues, out lpcbMaxValueNameLen, out lpcbMaxValueLen,
                out lpcbSecurityDescriptor, out lpftLastWriteTime);
            // The handle is closed only when the open call returned 0, that is, when it succeeded.
            if (result == 0)
                RegCloseKey(hResult);
            // FromFileTime converts the UTC file time to local time, which matches the
            // DateTime.Now used in the comparison below.
            DateTime lastWrite = DateTime.FromFileTime(lpftLastWriteTime);

            // CompareTo is positive only when the elapsed time is strictly longer than the
            // interval. A key written exactly one interval ago still counts as recent.
            if (DateTime.Now.Subtract(lastWrite).CompareTo(interval) > 0)
            {
                if (returnPathInfo == false)
                    return false;
                return false;
            }
            return true;
        }

        private bool WereValueUpdatedWithin(bool isHklm, string path, string value, TimeSpan interval)
        {
            int regType = 1;   // KEY_QUERY_VALUE
            UIntPtr key = (UIntPtr)UInt32.Parse("80000002", System.Globalization.NumberStyles.HexNumber);
            if (!isHklm)
                key = (UIntPtr)UInt32.Parse("80000001", System.Globalization.NumberStyles.HexNumber);
            UIntPtr hResult;
            int result = RegOpenKeyEx_DllImport(key, path, 0, regType, out hResult);      // not using the local result wrappper

            bool returnPathInfo = true;
            if (result == 0)
                RegCloseKey(hResult);

            return false;
        }

        /// <summary>
        /// Native query for key information. Its last argument receives the key's last write time
        /// as a 64-bit file time.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryInfoKey(UIntPtr hkey, [Out] StringBuilder lpClass, ref uint lpcbClass, IntPtr lpReserved,
            out uint lpcSubKeys, out uint lpcbMaxSubKeyLen, out uint lpcbMaxClassLen, out uint lpcValues, out uint lpcbMaxValueNameLen, out uint lpcbMaxValueLen,
            out uint lpcbSecurityDescriptor, out Int64 lpftLastWriteTime);

        /// <summary>
        /// Native key open. A return value of 0 means success, and the handle in phkResult must
        /// then be released with RegCloseKey.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx_DllImport(
    UIntPtr hKey,
    string  lpSubKey,
    uint  ulOptions,
    int samDesired,
    out UIntPtr phkResult);

        /// <summary>
        /// Releases a handle obtained from RegOpenKeyEx.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// This is limited to FTAs, as FSLogix only supports that path
        /// </summary>
        private List<string> ProgIDisReferencedWithOpenWithProgID(bool isHklm, Microsoft.Win32.RegistryKey classesKey, string progIdName)
        {
            List<string> outp = new List<string>();
            foreach (string name in classesKey.GetSubKeyNames())
            {
                if (name.StartsWith(".") || name.Equals("*") || name.Equals("Directory") || name.Equals("Folder") || name.Equals("Drive"))   // Program FTAs are Capital ProgIds with per machine extension subkeys
                {
                    Microsoft.Win32.RegistryKey extKey = classesKey.OpenSubKey(name);
                    if (extKey != null)
                    {
                        Microsoft.Win32.RegistryKey openWithProgIdsKey = extKey.OpenSubKey("OpenWithProgIds");
                        if (openWithProgIdsKey != null)
                        {
                            foreach (String valueName in openWithProgIdsKey.GetValueNames())
                            {
                                if (valueName.Equals(progIdName))
                                {
                                    outp.Add(name);
                                }
                            }
                        }
                    }
                }
            }
            return outp;
        }

        /// <summary>
        /// A command is relevant when it contains any PVAD item path, compared case-insensitively
        /// through ToUpper. For example, C:\PROGRAM FILES\VENDOR\APP.EXE matches an item path of
        /// c:\program files\vendor. An empty item list makes every command irrelevant, and a list
        /// that Setup never assigned throws.
        /// </summary>
        private bool IsCommandRelevant(string command)
        {
            foreach (PVAD_PotentialItem i in Pvad_PotentialItems)
            {
                if (command.ToUpper().Contains(i.Path.ToUpper()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether a ProgID is already tied to an extension in the given hive, either as
        /// the default value of Software\Classes\&lt;extension&gt; or as a value name under its
        /// OpenWithProgIds subkey. The compares are case-sensitive. A missing key or any exception
        /// gives false.
        /// </summary>
        private bool IsProgIdListedInFta(bool isHklm, string ftaname, string ftaprogid)
        {
            bool ret = false;
            Microsoft.Win32.RegistryKey baseKey;
            if (isHklm)
                baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            else
                baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            try
            {
                // The key is opened read-only, with ReadSubTree and ExecuteKey rights. The 64-bit
                // view is used, as in the scan.
                Microsoft.Win32.RegistryKey ftaKey = baseKey.OpenSubKey(@"Software\Classes\" + ftaname, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                if (ftaKey != null)
                {
                    // A missing default value reads as an empty string, so the compare below does
                    // not have to deal with null.
                    String defaultValue = (String)ftaKey.GetValue("", "");
                    if (defaultValue.Equals(ftaprogid))
                        return true;
                    else
                    {
                        Microsoft.Win32.RegistryKey ftaOpenWithProgid = ftaKey.OpenSubKey("OpenWithProgIds", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                        if (ftaOpenWithProgid != null)
                        {
                            foreach (String value in ftaOpenWithProgid.GetValueNames())
                            {
                                if (value.Equals(ftaprogid))
                                    return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("PsfTooling: IsProgIdListedInFta " + ftaname + " Exception: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. Entries with a null name are skipped.
        /// </summary>
        private bool IsInPsfProgIdList(String name)
        {
            foreach (PsfProgID l in PsfProgIdsList)
            {
                if (l.Name != null && l.Name.Equals(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes one pair of matching outer quotes, double or single, and leaves anything else
        /// unchanged. For example, "%1" in quotes gives %1, a string of one quote character stays
        /// as it is, and mismatched ends stay. Only the first and last characters are tested, so
        /// two separately quoted arguments lose just their outermost quotes.
        /// </summary>
        private string DropExternalQuotes(string inputstring)
        {
            if (inputstring.Length < 2)
                return inputstring;
            if ((inputstring[0] == '\"' && inputstring[inputstring.Length - 1] == '\"') || (inputstring[0] == '\'' && inputstring[inputstring.Length - 1] == '\''))
            {
                return inputstring.Substring(1, inputstring.Length - 2);
            }
            else
            {
                return inputstring;
            }
        }

        /// <summary>
        /// With a VFS reference, the AppData-specific redirection boxes are disabled and All Known
        /// Folders is checked. That check also triggers FRF_IsAllKnownFolders_Checked, which hides
        /// the two boxes. The null checks cover calls made while InitializeComponent has not yet
        /// created those controls.
        /// </summary>
        private void UseVFSRef_Checked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null)
                FRF_IsAppDataRoaming.IsEnabled = false;
            if (FRF_IsAppDataLocal != null)
                FRF_IsAppDataLocal.IsEnabled = false;
            if (FRF_IsAllKnownFolders != null)
                FRF_IsAllKnownFolders.IsChecked = true;
        }

        /// <summary>
        /// This re-enables the two AppData boxes but does not uncheck All Known Folders, so they
        /// may stay hidden until that box is cleared.
        /// </summary>
        private void UseVFSRef_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null)
                FRF_IsAppDataRoaming.IsEnabled = true;
            if (FRF_IsAppDataLocal != null)
                FRF_IsAppDataLocal.IsEnabled = true;
        }

        /// <summary>
        /// Shows or hides the legacy registry editor area.
        /// </summary>
        private void InjectRegLegacy_Checked(object sender, RoutedEventArgs e)
        {
            RegLegacyConfig_Label.Visibility = Visibility.Visible;
            RegLegacyConfig.Visibility = Visibility.Visible;
        }

        private void InjectRegLegacy_Unchecked(object sender, RoutedEventArgs e)
        {
            RegLegacyConfig_Label.Visibility = Visibility.Hidden;
            RegLegacyConfig.Visibility = Visibility.Hidden;
        }

        private void InjectWaitForDebugger_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void InjectWaitForDebugger_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Trace and file redirection exclude each other in this panel. Checking trace unchecks
        /// redirection and hides its area, forces InjectMonitor on, shows the monitor reminder and
        /// shows the trace options.
        /// </summary>
        private void InjectTrace_Checked(object sender, RoutedEventArgs e)
        {
            InjectFileRedirection.IsChecked = false;
            FRFConfig_Label.Visibility = Visibility.Hidden;
            FRFConfig.Visibility = Visibility.Hidden;
            InjectMonitor.IsChecked = true;
            MonitorReminder.Visibility = Visibility.Visible;
            TraceConfig_Label.Visibility = Visibility.Visible;
            TraceConfig.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clearing trace also clears InjectMonitor. That raises InjectMonitor_Unchecked when the
        /// value changes, which collapses the reminder.
        /// </summary>
        private void InjectTrace_Unchecked(object sender, RoutedEventArgs e)
        {
            TraceConfig_Label.Visibility = Visibility.Hidden;
            TraceConfig.Visibility = Visibility.Hidden;
            InjectMonitor.IsChecked = false;
            MonitorReminder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The reminder follows the monitor box. Collapsed is used rather than Hidden, so the
        /// reminder gives up its layout space.
        /// </summary>
        private void InjectMonitor_Checked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Visible;
        }
        private void InjectMonitor_Unchecked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Collapsed;
        }

        private void Wait4Debugger_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Wait4Debugger_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The other side of the trace exclusion. Unchecking InjectTrace here can raise
        /// InjectTrace_Unchecked, which also turns the monitor off. Every control is tested for
        /// null because this handler can fire while InitializeComponent is still building the tree.
        /// </summary>
        private void InjectFileRedirection_Checked(object sender, RoutedEventArgs e)
        {
            if (InjectTrace != null)
            {
                InjectTrace.IsChecked = false;
            }
            if (TraceConfig != null)
            {
                // Only TraceConfig is tested, but its label is changed as well. Both are declared
                // in the XAML, so they exist together once InitializeComponent is done.
                TraceConfig_Label.Visibility = Visibility.Hidden;
                TraceConfig.Visibility = Visibility.Hidden;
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
                FRFConfig_Label.Visibility = Visibility.Hidden;
                FRFConfig.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// With All Known Folders checked, the separate Roaming and Local AppData boxes are hidden.
        /// </summary>
        private void FRF_IsAllKnownFolders_Checked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null)
                FRF_IsAppDataRoaming.Visibility = Visibility.Hidden;
            if (FRF_IsAppDataLocal != null)
                FRF_IsAppDataLocal.Visibility = Visibility.Hidden;
        }

        private void FRF_IsAllKnownFolders_Unchecked(object sender, RoutedEventArgs e)
        {
            // "== !true" compares with false, so the boxes reappear only when UseVFSRef is
            // explicitly unchecked. When UseVFSRef is checked or indeterminate, they stay hidden.
            if (UseVFSRef != null && UseVFSRef.IsChecked == !true)
            {
                if (FRF_IsAppDataRoaming != null)
                    FRF_IsAppDataRoaming.Visibility = Visibility.Visible;
                if (FRF_IsAppDataLocal != null)
                    FRF_IsAppDataLocal.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Dynamic library injection also turns trace off and hides the trace options, as file
        /// redirection does.
        /// </summary>
        private void InjectDynamicLibrary_Checked(object sender, RoutedEventArgs e)
        {
            InjectTrace.IsChecked = false;
            TraceConfig_Label.Visibility = Visibility.Hidden;
            TraceConfig.Visibility = Visibility.Hidden;
        }

        private void InjectDynamicLibrary_Unchecked(object sender, RoutedEventArgs e)
        {
            // The redirection area is hidden only when redirection is not checked, so turning this
            // option off never hides an active redirection setup.
            if (InjectFileRedirection.IsChecked != true)
            {
                FRFConfig_Label.Visibility = Visibility.Hidden;
                FRFConfig.Visibility = Visibility.Hidden;
            }
        }

        private void InjectEnvVar_Checked(object sender, RoutedEventArgs e)
        {
            SetEnvVarConfigItemEnablement(true);
        }

        private void InjectEnvVar_Unchecked(object sender, RoutedEventArgs e)
        {
            SetEnvVarConfigItemEnablement(false);
        }

        private void SetEnvVarConfigItemEnablement(bool doEnable)
        {
        }

        /// <summary>
        /// Shows or hides the whole scripts area. The start and end script grids underneath have
        /// their own toggles.
        /// </summary>
        private void InjectScripts_Checked(object sender, RoutedEventArgs e)
        {
            ScriptsConfig_Label.Visibility = Visibility.Visible;
            ScriptsConfig.Visibility = Visibility.Visible;
        }

        private void InjectScripts_Unchecked(object sender, RoutedEventArgs e)
        {
            ScriptsConfig_Label.Visibility = Visibility.Hidden;
            ScriptsConfig.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Each script grid follows its own checkbox, independent of InjectScripts.
        /// </summary>
        private void Check_StartScript_Checked(object sender, RoutedEventArgs e)
        {
            Grid_StartScript.Visibility = Visibility.Visible;
        }

        private void Check_StartScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_StartScript.Visibility = Visibility.Hidden;
        }

        private void Check_EndScript_Checked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Visible;
        }

        private void Check_EndScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Removes the FTA row whose remove button was clicked. It finds the enclosing ListViewItem
        /// from the click source, selects that row, finds the bound object, and removes it by
        /// reference only if it is not yet processed into the action list. An entry already
        /// processed triggers a message box and stays in the list.
        /// </summary>
        private void Button_RemoveChange_FTA_Click(object sender, RoutedEventArgs e)
        {
            // need to know which list we're in. We have these at hand, but still must ascertain where we clicked
            Button clickedButton = sender as Button;
            // OriginalSource is the element actually hit inside the button's template. Walking up
            // to the ListViewItem links the click to its row, even when the row is not the current
            // selection.
            ListViewItem item = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item != null)
            {
                PsfFTAsView.SelectedIndex = PsfFTAsView.ItemContainerGenerator.IndexFromContainer(item);
                Psf_FTA o = PsfFTAsView.ItemContainerGenerator.ItemFromContainer(item) as Psf_FTA;

                if (o != null)
                {
                    bool bFound = false;
                    // Matches by reference, so only the exact bound instance qualifies. An item
                    // missing from the list, for example after a rebind, is left untouched.
                    foreach (Psf_FTA f in PsfFtasList)
                    {
                        if (o == f)
                        {
                            if (f.IsProcessedIntoActionList == false)
                            {
                                bFound = true;
                                break;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }

                    if (bFound)
                    {
                        // The view is refreshed by hand after the removal, because the list raises
                        // no change event.
                        PsfFtasList.Remove(o);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the FTA remove button, for the ProgID list and its view.
        /// </summary>
        private void Button_RemoveChange_PID_Click(object sender, RoutedEventArgs e)
        {
            // need to know which list we're in. We have these at hand, but still must ascertain where we clicked
            Button clickedButton = sender as Button;
            ListViewItem item = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item != null)
            {
                PsfProgIDsView.SelectedIndex = PsfProgIDsView.ItemContainerGenerator.IndexFromContainer(item);
                PsfProgID o = PsfProgIDsView.ItemContainerGenerator.ItemFromContainer(item) as PsfProgID;

                if (o != null)
                {
                    bool bFound = false;
                    foreach (PsfProgID f in PsfProgIdsList)
                    {
                        if (o == f)
                        {
                            if (f.IsProcessedIntoActionList == false)
                            {
                                bFound = true;
                                break;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }

                    if (bFound)
                    {
                        PsfProgIdsList.Remove(o);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow for registered-application file associations.
        /// </summary>
        private void Button_RemoveChange_RaFTA_Click(object sender, RoutedEventArgs e)
        {
            // need to know which list we're in. We have these at hand, but still must ascertain where we clicked
            Button clickedButton = sender as Button;
            ListViewItem item = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item != null)
            {
                PsfRAProgIDsView.SelectedIndex = PsfRAProgIDsView.ItemContainerGenerator.IndexFromContainer(item);
                Psf_RegisteredApplicationFTA o = PsfRAProgIDsView.ItemContainerGenerator.ItemFromContainer(item) as Psf_RegisteredApplicationFTA;

                if (o != null)
                {
                    bool bFound = false;
                    foreach (Psf_RegisteredApplicationFTA f in Psf_RegisteredApplicationFTAList)
                    {
                        if (o == f)
                        {
                            if (f.IsProcessedIntoActionList == false)
                            {
                                bFound = true;
                                break;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }

                    if (bFound)
                    {
                        Psf_RegisteredApplicationFTAList.Remove(o);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow for registered-application URL associations.
        /// </summary>
        private void Button_RemoveChange_RaURL_Click(object sender, RoutedEventArgs e)
        {
            // need to know which list we're in. We have these at hand, but still must ascertain where we clicked
            Button clickedButton = sender as Button;
            ListViewItem item = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item != null)
            {
                Psf_RegisteredApplicationURLsView.SelectedIndex = Psf_RegisteredApplicationURLsView.ItemContainerGenerator.IndexFromContainer(item);
                Psf_RegisteredApplicationURL o = Psf_RegisteredApplicationURLsView.ItemContainerGenerator.ItemFromContainer(item) as Psf_RegisteredApplicationURL;

                if (o != null)
                {
                    bool bFound = false;
                    foreach (Psf_RegisteredApplicationURL f in Psf_RegisteredApplicationURLsList)
                    {
                        if (o == f)
                        {
                            if (f.IsProcessedIntoActionList == false)
                            {
                                bFound = true;
                                break;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }

                    if (bFound)
                    {
                        Psf_RegisteredApplicationURLsList.Remove(o);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow for Applications entries.
        /// </summary>
        private void Button_RemoveChange_ClassesApplication_Click(object sender, RoutedEventArgs e)
        {
            // need to know which list we're in. We have these at hand, but still must ascertain where we clicked
            Button clickedButton = sender as Button;
            ListViewItem item = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item != null)
            {
                Psf_ClassesApplicationsView.SelectedIndex = Psf_ClassesApplicationsView.ItemContainerGenerator.IndexFromContainer(item);
                Psf_ClassesApplication o = Psf_ClassesApplicationsView.ItemContainerGenerator.ItemFromContainer(item) as Psf_ClassesApplication;

                if (o != null)
                {
                    bool bFound = false;
                    foreach (Psf_ClassesApplication f in Psf_ClassesApplicationList)
                    {
                        if (o == f)
                        {
                            if (f.IsProcessedIntoActionList == false)
                            {
                                bFound = true;
                                break;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }

                    if (bFound)
                    {
                        Psf_ClassesApplicationList.Remove(o);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from an element until it finds one whose runtime type equals
        /// the given type exactly, so subclasses do not match. It returns null when the root is
        /// passed without a match, or when the start element is null.
        /// </summary>
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            if (element == null) return null;
            else if (element.GetType() == type) return element;
            else return GetAncestorByType(System.Windows.Media.VisualTreeHelper.GetParent(element), type);
        }
    }
}
