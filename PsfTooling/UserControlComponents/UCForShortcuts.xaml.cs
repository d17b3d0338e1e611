/*
 * Builds a list of PsfShortcuts rows from a WPF panel of checkboxes and text fields, where each
 * row pairs a shortcut with the fixup settings the user chose. Rows come from three sources: .lnk
 * files picked in a dialog for modifying, duplicating or removing; files found under the Start
 * Menu and desktop folders that were created within ConfigSearchMiniutes; and picked executables
 * that get brand-new shortcuts. AddShortcutsToList or AddExesToList reads the panel's current
 * state into each row and appends it to PsfShortcutsList, and ViewRefresh then makes
 * PsfShortcutsView show it. Setup should run first so the search age, the default redirect base
 * and the remembered PVAD folder are in place. The Checked and Unchecked handlers keep trace, file
 * redirection and dynamic library from being ticked together, and show or hide each option panel.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UCForShortcuts.xaml
    /// </summary>
    public partial class UCForShortcuts : UserControl
    {
        bool _ModifiedColumnVisible;
        public bool ModifiedColumnVisible
        {
            get { return _ModifiedColumnVisible; }
            set
            {
                _ModifiedColumnVisible = value;
            }

        }

        bool _AddedColumnVisible;
        public bool AddedColumnVisible
        {
            get { return _AddedColumnVisible; }
            set
            {
                _AddedColumnVisible = value;
            }

        }

        /// <summary>
        /// Folder passed to Setup. Both script browse dialogs open in it, and it stays null until
        /// Setup runs.
        /// </summary>
        private string RememberedPVAD;

        /// <summary>
        /// Every path handed to AddShortcutsToList, kept so that the same path is not listed twice.
        /// The comparison is ordinal and case-sensitive, and a path is recorded before its file is
        /// checked, so a path that fails to load is still remembered.
        /// </summary>
        public List<string> ShortcutNames = new List<string>(); // Keep it all
        /// <summary>
        /// Rows bound to PsfShortcutsView. A plain List raises no change notices, so every add or
        /// remove is followed by ViewRefresh.
        /// </summary>
        public List<PsfShortcuts> PsfShortcutsList = new List<PsfShortcuts>();
        /// <summary>
        /// Last launcher number handed out. It only grows, so deleting a row never frees a number
        /// that a listed entry still uses.
        /// </summary>
        private int LauncherNumber = 0;

        /// <summary>
        /// Age limit in minutes for both shortcut searches. Setup replaces this default with
        /// config.SearchMinutes.
        /// </summary>
        private int ConfigSearchMiniutes = 60;
        public UCForShortcuts()
        {
            InitializeComponent();

            ShortcutNames = new List<string>();
            PsfShortcutsList = new List<PsfShortcuts>();

            // Every optional settings panel starts collapsed. The Checked handler of the matching
            // checkbox shows it again.
            RegLegacyConfig_Label.Visibility = Visibility.Collapsed;
            RegLegacyConfig.Visibility = Visibility.Collapsed;

            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;

            FRFConfig_Label.Visibility = Visibility.Collapsed;
            FRFConfig.Visibility = Visibility.Collapsed;

            ScriptsConfig_Label.Visibility = Visibility.Collapsed;
            ScriptsConfig.Visibility = Visibility.Collapsed;
            // The start and end script grids are hidden separately from the scripts panel, so
            // ticking InjectScripts alone shows only the outer panel, and each grid waits for its
            // own checkbox.
            Grid_StartScript.Visibility = Visibility.Collapsed;
            Grid_EndScript.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Prepares the panel for a package. It collapses the option panels, copies the search age
        /// and default redirect base from config, remembers PVAD for the script dialogs, and
        /// chooses between PVAD and VFSRef mode.
        /// </summary>
        public void Setup(PsfConfiguration config, bool UsePVAD, string PVAD)
        {
            RememberedPVAD = PVAD;
            // The Unchecked handlers are called directly, with null arguments they never read, so
            // each panel collapses whatever the checkboxes show. InjectTrace_Unchecked also clears
            // InjectMonitor.
            InjectRegLegacy_Unchecked(null, null);
            InjectTrace_Unchecked(null, null);
            InjectFileRedirection_Unchecked(null, null);
            InjectDynamicLibrary_Unchecked(null, null);
            InjectWaitForDebugger_Unchecked(null, null);
            InjectScripts_Unchecked(null, null);

            // Feeds both shortcut searches. With 0 or a negative value, only files stamped with a
            // future creation time could fall inside the window, so the dialogs would fall back to
            // the common Start Menu.
            ConfigSearchMiniutes = config.SearchMinutes;
            // The start script timeout box is reset on every Setup. SetPsfConfigsFromUI and
            // AddShortcutsToList later parse it as a UInt32.
            Timeout_StartScript.Text = 30000.ToString();

            FRF_redirectTargetBase.Text = config.DefRedirBase;

            Timeout_StartScript.Text = 30000.ToString();

            // Assigning IsChecked runs UseVFSRef_Checked or UseVFSRef_Unchecked when the value
            // changes, which locks or frees the AppData and known-folder redirection boxes.
            UseVFSRef.IsChecked = !UsePVAD; // Not checked --> PVAD. Checked --> VFSRef.  Just like the UCForPsfFixups.
        }


        /// <summary>
        /// Reads the panel into a fresh Psf_Configs and leaves PsfShortcutsList untouched. Trace,
        /// file redirection, registry and script sub-options are copied only when their parent box
        /// is ticked; otherwise they stay as the new Psf_Configs holds them.
        /// </summary>
        public Psf_Configs SetPsfConfigsFromUI() // This expects the GUI is already processed for Gen containing PsfLaunch.
        {                                        // This is called from Button_UsePsfInThisPackageYes_Click.
                                                 //                Or from ModifiedShortGrid_PreviewMouseDown, but no need to set Existing in that case, as Configs are not changing.
            Psf_Configs v = new Psf_Configs();

            // IsChecked is a nullable bool and is copied unchanged, so an indeterminate checkbox
            // reaches the config as null rather than false.
            v.PsfLaunch = PsfLaunch.IsChecked;

            v.UseVFSRef = UseVFSRef.IsChecked;
            v.ForceCWD = ForceCWD.IsChecked;
            v.InjectTrace = InjectTrace.IsChecked;
            v.LaunchWaitForDebugger = LauncherWaitForDebug.IsChecked;

            // Comparing with == true treats null (indeterminate) as off, so ETW, monitor and
            // debugger settings are read only for a definite tick.
            if (v.InjectTrace == true)
            {
                // The UseEventLog box supplies TraceUsesEtw; the two names differ, but this is the
                // only source of that value here.
                v.TraceUsesEtw = UseEventLog.IsChecked;
                v.InjectMonitor = InjectMonitor.IsChecked;
                v.TraceWaitForDebugger = Wait4Debugger.IsChecked;
            }

            v.InjectFileRedirection = InjectFileRedirection.IsChecked;

            if (v.InjectFileRedirection == true)
            {
                // All nine redirection fields, including the three text boxes, are taken as typed;
                // no path in them is checked or normalised here.
                v.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                v.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                v.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                v.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                v.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                v.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                v.FRF_base = FRF_base.Text;
                v.FRF_pattern = FRF_pattern.Text;
                v.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
            }

            v.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

            v.InjectRegLegacy = InjectRegLegacy.IsChecked;
            if (v.InjectRegLegacy == true)
            {
                // Items from the registry panel are appended in panel order to the RegLegacyItems
                // list that the new Psf_Configs provides.
                foreach (RegLegacyItem x in UC_RegLegacyConfigInstance.ConfigItems)
                {
                    v.RegLegacyItems.Add(x);
                }
            }

            // The environment-variable settings are copied whatever other boxes show, unlike the
            // trace and file redirection settings above.
            v.InjectEnvVar = InjectEnvVarFixup.IsChecked;
            v.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;

            v.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;

            // When scripts are on, every script flag gets an explicit true or false, so the config
            // never keeps a default for a setting the user could see.
            if (InjectScripts.IsChecked == true)
            {
                v.InjectScripts = true;
                if (StopOnScriptError.IsChecked == true)
                    v.StopOnScriptError = true;
                else v.StopOnScriptError = false;
                if (ExecuteScriptByPassMode.IsChecked == true)
                    v.ExecuteScriptByPassMode = true;
                else v.ExecuteScriptByPassMode = false;

                // Start script fields are read only when its own checkbox is ticked; otherwise
                // only Inject_StartScript is set false, and the path and arguments are not copied.
                if (Check_StartScript.IsChecked == true)
                {
                    v.Inject_StartScript = true;
                    if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                        v.StartScript_RunInVirtualEnvironment = true;
                    else v.StartScript_RunInVirtualEnvironment = false;
                    if (RunOnce_StartScript.IsChecked == true)
                        v.StartScript_RunOnce = true;
                    else v.StartScript_RunOnce = false;
                    v.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                    v.StartScript_ScriptPath = ScriptPath_StartScript.Text;
                    if (ShowWindow_StartScript.IsChecked == true)
                        v.StartScript_ShowWindow = true;
                    else v.StartScript_ShowWindow = false;
                    if (Wait_StartScript.IsChecked == true)
                    {
                        v.StartScript_Wait = true;
                        try
                        {
                            // Convert.ToUInt32 throws on text such as "abc", "" or "-5", or on
                            // anything above 4294967295. The catch then stores 0 and writes "0"
                            // back into the box, so the user sees the value that was used.
                            v.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                        }
                        catch
                        {
                            v.StartScript_Timeout = 0;
                            Timeout_StartScript.Text = "0";
                        }
                    }
                    else v.StartScript_Wait = false;
                }
                else v.Inject_StartScript = false;
                // The end script has no wait or timeout fields; only the start script carries
                // them.
                if (Check_EndScript.IsChecked == true)
                {
                    v.Inject_EndScript = true;
                    if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                        v.EndScript_RunInVirtualEnvironment = true;
                    else v.EndScript_RunInVirtualEnvironment = false;
                    if (RunOnce_EndScript.IsChecked == true)
                        v.EndScript_RunOnce = true;
                    else v.EndScript_RunOnce = false;
                    v.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                    v.EndScript_ScriptPath = ScriptPath_EndScript.Text;
                    if (ShowWindow_EndScript.IsChecked == true)
                        v.EndScript_ShowWindow = true;
                    else v.EndScript_ShowWindow = false;
                }
                else v.Inject_EndScript = false;
            }
            else // We are overriding a pkg setting. We need to explicitly paint that override using false.
            {
                // Only InjectScripts is written here; the start and end script fields stay as the
                // new Psf_Configs holds them.
                v.InjectScripts = false;
            }
            return v;
        }

        /// <summary>
        /// The three selection buttons share one routine, and its two flags choose the mode:
        /// (false, false) modifies, (true, false) duplicates and (false, true) removes.
        /// </summary>
        public void Button_Click_SelModShortcuts(object sender, RoutedEventArgs e)
        {
            Process_Button_Click_SelShortcuts(false, false); // For Modification
        }

        public void Button_Click_SelDupShortcuts(object sender, RoutedEventArgs e)
        {
            Process_Button_Click_SelShortcuts(true, false); // For Duplication
        }

        /// <summary>
        /// Adds, as modifications and without a dialog, every file created within the search window
        /// under the four shortcut roots.
        /// </summary>
        private void Button_Click_FindShortcuts(object sender, RoutedEventArgs e)
        {
            // Runs the same script argument check as the dialog buttons, but only for a script
            // whose own checkbox is ticked. If the check fails, nothing is added.
            if ((Check_StartScript.IsChecked == true && MightBeBadPseudo(ScriptArguments_StartScript.Text))
                || (Check_EndScript.IsChecked == true && MightBeBadPseudo(ScriptArguments_EndScript.Text)))
            {
                MessageBox.Show("Script argument contains incorrect Pseudo-variable. Please correct using one of these:\n\t%MsixPackageRoot%\n\t%MsixWritablePackageRoot%"
                                , "Script Warning"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Information);
            }
            else
            {
                // Every recent file is returned, not only .lnk files. AddShortcutsToList drops any
                // file whose processing throws.
                List<string> NewLnks = FindAllNewShortcuts();
                AddShortcutsToList(NewLnks.ToArray(), false, false); // False to two booleans means to modify default way.
                // Setting ItemsSource to the same list and then refreshing makes the ListView read
                // it again, because List<T> reports no additions.
                PsfShortcutsView.ItemsSource = PsfShortcutsList;
                ViewRefresh();
            }
        }

        public void Button_Click_SelRemShortcuts(object sender, RoutedEventArgs e)
        {
            Process_Button_Click_SelShortcuts(false, true); // For Removal
        }


        /// <summary>
        /// Checks the script arguments, shows a multi-select .lnk dialog, and passes the chosen
        /// files to AddShortcutsToList in the caller's mode. Cancelling the dialog changes nothing.
        /// </summary>
        private void Process_Button_Click_SelShortcuts(bool ForDuplication, bool ForRemoval)
        {
            if ((Check_StartScript.IsChecked == true && MightBeBadPseudo(ScriptArguments_StartScript.Text))
                || (Check_EndScript.IsChecked == true && MightBeBadPseudo(ScriptArguments_EndScript.Text)))
            {
                MessageBox.Show("Script argument contains incorrect Pseudo-variable. Please correct using one of these:\n\t%MsixPackageRoot%\n\t%MsixWritablePackageRoot%"
                                , "Script Warning"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Information);
            }
            else
            {
                // Create OpenFileDialog
                OpenFileDialog dlg = new OpenFileDialog();

                // Set filter for file extension and default file extension
                if (ForDuplication)
                    dlg.Title = "Select the Shortcuts to be duplicated.";
                else if (ForRemoval)
                    dlg.Title = "Select the Shortcuts to be removed.";
                else dlg.Title = "Select the Shortcuts to be modified.";
                dlg.Filter = "All LNK Files|*.lnk";
                dlg.Multiselect = true;

                // The dialog opens in the first folder that has something created within the
                // search window, or in the common Start Menu when no folder does.
                dlg.InitialDirectory = FindFirstNewShortcutFolder(); // No matter if Run by tree first button or third.

                // Display OpenFileDialog by calling ShowDialog method
                Nullable<bool> result = dlg.ShowDialog();

                // ShowDialog returns a nullable bool, and only an explicit true (the user pressed
                // OK) continues.
                if (result == true)
                {
                    AddShortcutsToList(dlg.FileNames, ForDuplication, ForRemoval);
                    PsfShortcutsView.ItemsSource = PsfShortcutsList;
                    ViewRefresh();
                }
            }
        }


        /// <summary>
        /// Flags arguments that use an MSIX-style name other than the two the warning lists.
        /// "%TEMP%\x" passes because it has no %MSIX. "%MSIXPACKAGEROOT%" fails, because the prefix
        /// test ignores case but the exact names are matched with case. "%MsixPackageRoot%
        /// %MsixOther%" passes, because one correct name anywhere is enough.
        /// </summary>
        private bool MightBeBadPseudo(string args)
        {
            if (args.Contains(@"%"))
            {
                if (args.ToUpper().Contains(@"%MSIX"))
                {
                    if (!args.Contains(@"%MsixPackageRoot%") && !args.Contains(@"%MsixWritablePackageRoot%"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Tries the four shortcut roots in a fixed order and returns the first hit, so a recent
        /// folder under the common Start Menu wins over anything on a desktop.
        /// </summary>
        private string FindFirstNewShortcutFolder()
        {
            string Results;

            // ConfigSearchMiniutes is an int and TicksPerSecond is a long, so the product is
            // computed as a long. For 60 minutes that is 60 × 10,000,000 × 60 = 36,000,000,000
            // ticks, which is one hour.
            TimeSpan NotTooOldTimeSpan = new TimeSpan(ConfigSearchMiniutes * TimeSpan.TicksPerSecond * 60); // 60 seconds, as method is minutes, in thinking human

            string StartStart = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            string StartStartCurrent = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string DestktopAllUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            string DestktopCurrent = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            // These calls are not inside a try, so an error while reading a root folder itself, as
            // opposed to one of its subfolders, reaches the caller.
            Results = FindFirstNewShortcutFolder(StartStart, NotTooOldTimeSpan);
            if (Results == null) Results = FindFirstNewShortcutFolder(StartStartCurrent, NotTooOldTimeSpan);
            if (Results == null) Results = FindFirstNewShortcutFolder(DestktopAllUsers, NotTooOldTimeSpan);
            if (Results == null) Results = FindFirstNewShortcutFolder(DestktopCurrent, NotTooOldTimeSpan);

            // Null from every root means no recent folder or file was found, and the common Start
            // Menu is used instead.
            if (Results == null) Results = StartStart;

            return Results;
        }

        /// <summary>
        /// Depth-first search. It returns curLevel when that folder, or any file directly in it,
        /// was created less than ts ago; otherwise it tries each subfolder in turn and returns the
        /// first non-null result, or null. With one hour and a shortcut made ten minutes ago in
        /// Programs\App, the result is Programs\App unless a folder visited earlier matched first.
        /// </summary>
        public string FindFirstNewShortcutFolder(string curLevel, TimeSpan ts)
        {
            string Level = null;
            DirectoryInfo d = new DirectoryInfo(curLevel);
            DateTime fileTime = d.CreationTime;

            // A recently created folder is returned at once, without its contents being examined,
            // so even a new empty folder counts.
            if ((DateTime.Now - fileTime) < ts)
            {
                return curLevel;
            }
            else
            {  // Need to test each File too.
                // A folder that cannot be listed throws here. For subfolders the caller's catch
                // skips it; for a root folder the exception is not caught.
                foreach (FileInfo file in d.EnumerateFiles())
                {
                    try
                    {
                        // A file whose creation time cannot be read is skipped by the empty catch,
                        // and the remaining files are still tested.
                        DateTime filefileTime = file.CreationTime;
                        if ((DateTime.Now - filefileTime) < ts)
                            return curLevel;
                    }
                    catch { }
                }
                // Subfolders are tried in enumeration order. The try also catches an exception
                // from a recursive call for an unreadable subfolder, so the search moves on to the
                // next subfolder.
                foreach (DirectoryInfo subitem in d.EnumerateDirectories())
                {
                    try
                    {
                        Level = FindFirstNewShortcutFolder(subitem.FullName, ts);
                        if (Level != null) return Level;
                    }
                    catch { }
                }
                // Level can only be null here, because any non-null result has already been
                // returned inside the loop.
                return Level;
            }
        }

        /// <summary>
        /// Collects the matches from all four roots, in the same order FindFirstNewShortcutFolder
        /// uses, and joins them. Duplicates across roots are left for AddShortcutsToList to filter.
        /// </summary>
        private List<string> FindAllNewShortcuts()
        {
            List<string> Results = new List<string>();

            TimeSpan NotTooOldTimeSpan = new TimeSpan(ConfigSearchMiniutes * TimeSpan.TicksPerSecond * 60); // 60 seconds, as method is minutes, in thinking human

            string StartStart = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            string StartStartCurrent = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string DestktopAllUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            string DestktopCurrent = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            // Every root is walked in full, even when an earlier root has already produced
            // results.
            List<string> AllStartStart = FindAllNewShortcuts(StartStart, NotTooOldTimeSpan);
            foreach (string s in AllStartStart) { Results.Add(s); }

            List<string> AllStartStartCurrent = FindAllNewShortcuts(StartStartCurrent, NotTooOldTimeSpan);
            foreach (string s in AllStartStartCurrent) { Results.Add(s); }

            List<string> AllDestktopAllUsers = FindAllNewShortcuts(DestktopAllUsers, NotTooOldTimeSpan);
            foreach (string s in AllDestktopAllUsers) { Results.Add(s); }

            List<string> AllDestktopCurrent = FindAllNewShortcuts(DestktopCurrent, NotTooOldTimeSpan);
            foreach (string s in AllDestktopCurrent) { Results.Add(s); }

            return Results;
        }

        /// <summary>
        /// Returns the full paths of every file at any depth under baseFolder that was created less
        /// than ts ago, listing this folder's files first and then each subfolder's results in
        /// enumeration order. The file extension is not checked.
        /// </summary>
        private List<string> FindAllNewShortcuts(string baseFolder, TimeSpan ts)
        {
            List<string> Results = new List<string>();

            DirectoryInfo BaseDirInfo = new DirectoryInfo(baseFolder);

            // Failing to list this folder's files leaves its own results empty, but its subfolders
            // are still walked. A folder whose subfolders cannot be listed, such as one the user
            // may not read, is skipped, and the walk goes on with its siblings.
            try
            {
                foreach (FileInfo file in BaseDirInfo.EnumerateFiles())
                {
                    try
                    {
                        DateTime fileTime = file.CreationTime;
                        // Each file's age is measured against DateTime.Now at the moment it is
                        // tested, so during a long walk the cut-off moves slowly forward.
                        if ((DateTime.Now - fileTime) < ts)
                        {
                            Results.Add(file.FullName);
                        }
                    }
                    catch { }
                }
            }
            catch { }
            try
            {
                foreach (DirectoryInfo nestedDI in BaseDirInfo.EnumerateDirectories())
                {
                    // Recursion follows every subfolder with no depth limit, and each nested list
                    // is appended after this folder's own files.
                    List<string> NestedResults = FindAllNewShortcuts(nestedDI.FullName, ts);
                    foreach (string s in NestedResults)
                    {
                        Results.Add(s);
                    }
                }
            }
            catch { }


            return Results;
        }


        /// <summary>
        /// Turns each path into one PsfShortcuts row. A path already in ShortcutNames is skipped;
        /// otherwise the path is recorded, and if the file exists the row is built in one of two
        /// ways. A removal row holds only the shortcut's current fields, in Removed. A modify or
        /// duplicate row holds the panel's fixup settings plus Existing and a Modified or Added
        /// shortcut that points at a numbered PsfLauncher. An exception while building a row drops
        /// that row only.
        /// </summary>
        private void AddShortcutsToList(string[] shortlist, bool ForDuplication, bool ForRemoval)
        {
            // One WSH shell object reads every shortcut. CreateShortcut on an existing .lnk path
            // loads that shortcut's fields, and nothing is written because Save is never called.
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            foreach (string s in shortlist)
            {
                bool Skip = false;
                // The comparison is ordinal and case-sensitive, so C:\A.lnk and c:\a.lnk count as
                // different paths. Repeats within shortlist are caught as well, because each path
                // is added to ShortcutNames before the next one is checked.
                foreach (string ps in ShortcutNames)
                {
                    if (ps.Equals(s))
                    {
                        Skip = true;
                        break;
                    }
                }
                // If for a second attempt at shortcut selection after first mod/fixup done, do not stack actionsABOUT TO BE THE SAME target lnks
                // Actually, duplicates are okay. How do we know which shortcut was the one the user wants to stack two fixes into?

                if (!Skip)
                {
                    // The path is recorded before File.Exists and before the try, so a missing
                    // file, or one that throws later, is still skipped on any later pick.
                    ShortcutNames.Add(s);
                    try
                    {
                        // A path that does not exist adds no row and shows no message.
                        if (File.Exists(s))
                        {
                            PsfShortcuts psf = new PsfShortcuts();

                            if (ForRemoval) // Empty out all existing configs and all modified and added configs
                            {
                                // Both the PsfConfigs copy and the row's own flags are cleared, so
                                // a removal row carries no fixup settings whatever the panel
                                // shows.
                                psf.PsfConfigs.PsfLaunch = false;
                                psf.PsfConfigs.ForceCWD = false;
                                psf.PsfConfigs.InjectTrace = false;
                                psf.PsfConfigs.InjectMonitor = false;
                                psf.PsfConfigs.TraceWaitForDebugger = false;
                                psf.PsfConfigs.InjectFileRedirection = false;
                                psf.PsfConfigs.InjectDynamicLibrary = false;
                                psf.PsfConfigs.LaunchWaitForDebugger = false;

                                psf.UsePsfLaunch = false;
                                psf.ForceCwdToTargetFolder = false;
                                psf.InjectTrace = false;
                                psf.InjectMonitor = false;
                                psf.InjectFileRedirection = false;
                                psf.InjectDynamicLibrary = false;
                                psf.LauncherWaitForDebug = false;

                                // Removal rows fill only Removed; Modified and Added are not set
                                // in this branch.
                                psf.Removed = new PsfShortcut();

                                // The shortcut is loaded through WSH and seven of its fields are
                                // copied, with FullName taken from the chosen path instead.
                                IWshRuntimeLibrary.IWshShortcut var = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(s);
                                psf.Removed.Arguments = var.Arguments;
                                psf.Removed.Description = var.Description;
                                psf.Removed.FullName = s;
                                psf.Removed.Hotkey = var.Hotkey;
                                psf.Removed.IconLocation = var.IconLocation;
                                psf.Removed.TargetPath = var.TargetPath;
                                psf.Removed.WindowStyle = var.WindowStyle;
                                psf.Removed.WorkingDirectory = var.WorkingDirectory;

                                psf.PsfUltimateTarget = psf.Removed.TargetPath; // This is the aspect of the PsfShortcut that would have changed in transforming Exitsting to Modified or Added


                                // These are special for this. Otherwise, we may have up to three records for any one target. Confusing and redundant. Really, the Removed should be the Existing, the PsfForRALS is not removed, and psfLauncher#.exe does nto exist yet.
                                psf.PsfUltimateArguments = psf.Removed.Arguments;

                                PsfShortcuts found = null; // There can only be one, so we cannot stack fixups. Be an accident if we did.
                                // Looks for a row whose Existing shortcut has the same full path,
                                // using the same ordinal comparison. Rows without an Existing are
                                // never matched.
                                foreach (PsfShortcuts psfs in PsfShortcutsList)
                                {
                                    if (psfs.Existing != null && psfs.Existing.FullName.Equals(psf.Removed.FullName))
                                    {
                                        found = psfs;
                                        break;
                                    }
                                }
                                // Only the first match is removed. The new removal row is still
                                // added further down, so the earlier entry is replaced rather than
                                // joined.
                                if (found != null) PsfShortcutsList.Remove(found); // We have a stack of one in this case. Just remove the one.
                            }
                            else
                            {
                                // Modify and duplicate rows copy the panel into PsfConfigs by the
                                // same rules as SetPsfConfigsFromUI, then repeat the main flags on
                                // the row itself.
                                psf.PsfConfigs.PsfLaunch = PsfLaunch.IsChecked;
                                psf.PsfConfigs.UseVFSRef = UseVFSRef.IsChecked;
                                psf.PsfConfigs.ForceCWD = ForceCWD.IsChecked;
                                psf.PsfConfigs.InjectTrace = InjectTrace.IsChecked;
                                psf.PsfConfigs.LaunchWaitForDebugger = LauncherWaitForDebug.IsChecked;

                                if (psf.PsfConfigs.InjectTrace == true)
                                {
                                    psf.PsfConfigs.TraceUsesEtw = UseEventLog.IsChecked;
                                    psf.PsfConfigs.InjectMonitor = InjectMonitor.IsChecked;
                                    psf.PsfConfigs.TraceWaitForDebugger = Wait4Debugger.IsChecked;
                                }

                                psf.PsfConfigs.InjectFileRedirection = InjectFileRedirection.IsChecked;

                                if (psf.PsfConfigs.InjectFileRedirection == true)
                                {
                                    psf.PsfConfigs.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                                    psf.PsfConfigs.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                                    psf.PsfConfigs.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                                    psf.PsfConfigs.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                                    psf.PsfConfigs.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                                    psf.PsfConfigs.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                                    psf.PsfConfigs.FRF_base = FRF_base.Text;
                                    psf.PsfConfigs.FRF_pattern = FRF_pattern.Text;
                                    psf.PsfConfigs.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
                                }

                                psf.PsfConfigs.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

                                psf.PsfConfigs.InjectRegLegacy = InjectRegLegacy.IsChecked;
                                if (psf.PsfConfigs.InjectRegLegacy == true)
                                {
                                    foreach (RegLegacyItem x in UC_RegLegacyConfigInstance.ConfigItems)
                                    {
                                        psf.PsfConfigs.RegLegacyItems.Add(x);
                                    }
                                }
                                psf.PsfConfigs.InjectEnvVar = InjectEnvVarFixup.IsChecked;
                                psf.PsfConfigs.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;

                                psf.PsfConfigs.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;

                                if (InjectScripts.IsChecked == true)
                                {
                                    psf.PsfConfigs.InjectScripts = true;
                                    if (StopOnScriptError.IsChecked == true)
                                        psf.PsfConfigs.StopOnScriptError = true;
                                    else psf.PsfConfigs.StopOnScriptError = false;
                                    if (ExecuteScriptByPassMode.IsChecked == true)
                                        psf.PsfConfigs.ExecuteScriptByPassMode = true;
                                    else psf.PsfConfigs.ExecuteScriptByPassMode = false;

                                    if (Check_StartScript.IsChecked == true)
                                    {
                                        psf.PsfConfigs.Inject_StartScript = true;
                                        if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                                            psf.PsfConfigs.StartScript_RunInVirtualEnvironment = true;
                                        else psf.PsfConfigs.StartScript_RunInVirtualEnvironment = false;
                                        if (RunOnce_StartScript.IsChecked == true)
                                            psf.PsfConfigs.StartScript_RunOnce = true;
                                        else psf.PsfConfigs.StartScript_RunOnce = false;
                                        psf.PsfConfigs.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                                        psf.PsfConfigs.StartScript_ScriptPath = ScriptPath_StartScript.Text;
                                        if (ShowWindow_StartScript.IsChecked == true)
                                            psf.PsfConfigs.StartScript_ShowWindow = true;
                                        else psf.PsfConfigs.StartScript_ShowWindow = false;
                                        if (Wait_StartScript.IsChecked == true)
                                        {
                                            psf.PsfConfigs.StartScript_Wait = true;
                                            try
                                            {
                                                // Parsed the same way as in SetPsfConfigsFromUI:
                                                // text that fails becomes 0, and the box is reset to
                                                // "0".
                                                psf.PsfConfigs.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                                            }
                                            catch
                                            {
                                                psf.PsfConfigs.StartScript_Timeout = 0;
                                                Timeout_StartScript.Text = "0";
                                            }
                                        }
                                        else psf.PsfConfigs.StartScript_Wait = false;
                                    }
                                    else psf.PsfConfigs.Inject_StartScript = false;
                                    if (Check_EndScript.IsChecked == true)
                                    {
                                        psf.PsfConfigs.Inject_EndScript = true;
                                        if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                                            psf.PsfConfigs.EndScript_RunInVirtualEnvironment = true;
                                        else psf.PsfConfigs.EndScript_RunInVirtualEnvironment = false;
                                        if (RunOnce_EndScript.IsChecked == true)
                                            psf.PsfConfigs.EndScript_RunOnce = true;
                                        else psf.PsfConfigs.EndScript_RunOnce = false;
                                        psf.PsfConfigs.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                                        psf.PsfConfigs.EndScript_ScriptPath = ScriptPath_EndScript.Text;
                                        if (ShowWindow_EndScript.IsChecked == true)
                                            psf.PsfConfigs.EndScript_ShowWindow = true;
                                        else psf.PsfConfigs.EndScript_ShowWindow = false;
                                    }
                                    else psf.PsfConfigs.Inject_EndScript = false;
                                }
                                else // We are overriding a pkg setting. We need to explicitly paint that override using false.
                                {
                                    psf.PsfConfigs.InjectScripts = false;
                                }

                                // Row-level copies of the main flags, kept separately from
                                // PsfConfigs.
                                psf.UsePsfLaunch = PsfLaunch.IsChecked;
                                psf.ForceCwdToTargetFolder = ForceCWD.IsChecked;
                                psf.InjectTrace = InjectTrace.IsChecked;
                                psf.LauncherWaitForDebug = LauncherWaitForDebug.IsChecked;

                                if (psf.InjectTrace == true)
                                {
                                    psf.TraceUsesEtw = UseEventLog.IsChecked;
                                    psf.InjectMonitor = InjectMonitor.IsChecked;
                                    // And we aren't going to tamper with the Xml app element - DnInjectTrace.SetExecutionToConsole == "Off",
                                    // if UseEventLog.IsChecked == false;
                                }

                                psf.InjectFileRedirection = InjectFileRedirection.IsChecked;

                                if (InjectFileRedirection.IsChecked == true)
                                {
                                    psf.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                                    psf.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                                    psf.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                                    psf.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                                    psf.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                                    psf.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                                    psf.FRF_base = FRF_base.Text;
                                    psf.FRF_pattern = FRF_pattern.Text;
                                    psf.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
                                }

                                psf.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

                                psf.InjectRegLegacy = InjectRegLegacy.IsChecked;
                                if (psf.InjectRegLegacy == true)
                                {
                                    foreach (RegLegacyItem x in UC_RegLegacyConfigInstance.ConfigItems)
                                    {
                                        psf.RegLegacyItems.Add(x);
                                    }
                                }
                                psf.InjectEnvVarFixup = InjectEnvVarFixup.IsChecked;
                                psf.EnvVar_IsReadOnly = EnvVar_IsReadOnly.IsChecked;

                                psf.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;
                                // FixupIcon is read only here and in AddExesToList;
                                // SetPsfConfigsFromUI has no field for it.
                                psf.InjectIconIntoLauncher = FixupIcon.IsChecked;

                                // Existing is filled from the .lnk for both modify and duplicate
                                // rows, and its fields feed the target, working folder and icon
                                // worked out below.
                                psf.Existing = new PsfShortcut();

                                IWshRuntimeLibrary.IWshShortcut va = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(s);
                                psf.Existing.Arguments = va.Arguments;
                                psf.Existing.Description = va.Description;
                                psf.Existing.FullName = s;
                                psf.Existing.Hotkey = va.Hotkey;
                                psf.Existing.IconLocation = va.IconLocation;
                                psf.Existing.TargetPath = va.TargetPath;
                                psf.Existing.WindowStyle = va.WindowStyle;
                                psf.Existing.WorkingDirectory = va.WorkingDirectory;

                                // These three locals may be rewritten below, while Existing keeps
                                // the shortcut's own values.
                                string ultimateTarget = psf.Existing.TargetPath;
                                string ultWorkingDirectory = psf.Existing.WorkingDirectory;
                                string ultimateIconLocation = psf.Existing.IconLocation;
                                // An empty working folder is taken from the target, so
                                // C:\App\bin\app.exe gives C:\App\bin. A target with no backslash
                                // makes Substring throw, and the outer catch drops the row.
                                if (ultWorkingDirectory == null || ultWorkingDirectory.Length == 0)
                                    ultWorkingDirectory = ultimateTarget.Substring(0, ultimateTarget.LastIndexOf(@"\"));

                                // Protocol Shortcuts do not have an extension, so attempt to find the exe in the same path.
                                if (!File.Exists(ultimateTarget))
                                {
                                    // When the target is missing and starts with the system folder
                                    // path, its first 19 characters, the length of
                                    // C:\Windows\System32, are replaced with C:\Windows\SysWOW64.
                                    // For example, C:\Windows\System32\foo.exe becomes
                                    // C:\Windows\SysWOW64\foo.exe, which is used only if that file
                                    // exists. The length test keeps Substring(19) in range.
                                    if (ultimateTarget.ToUpper().StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System).ToUpper()) && ultimateTarget.Length > 19)
                                    {
                                        string newultimateTarget = @"C:\Windows\SysWOW64" + ultimateTarget.Substring(19);
                                        if (File.Exists(newultimateTarget))
                                        {
                                            ultimateTarget = newultimateTarget;
                                            // The working folder and the icon path move to
                                            // SysWOW64 with the target only when they also start
                                            // with the system folder.
                                            if (ultWorkingDirectory.ToUpper().StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System).ToUpper()))
                                                ultWorkingDirectory = @"C:\Windows\SysWOW64" + ultWorkingDirectory.Substring(19);
                                            if (ultimateIconLocation.ToUpper().StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.System).ToUpper()))
                                                ultimateIconLocation = @"C:\Windows\SysWOW64" + ultimateIconLocation.Substring(19);
                                        }
                                    }
                                }

                                if (psf.PsfConfigs.InjectScripts == true)
                                {
                                    if (psf.PsfConfigs.Inject_StartScript == true)
                                    {
                                        psf.PsfConfigs.StartScript_ScriptPath = psf.PsfConfigs.StartScript_ScriptPath; // PVAD will be seen as a relative path to the package by psflauncher.
                                    }
                                    if (psf.PsfConfigs.Inject_EndScript == true)
                                    {
                                        psf.PsfConfigs.EndScript_ScriptPath = psf.PsfConfigs.EndScript_ScriptPath; // PVAD will be seen as a relative path to the package by psflauncher.
                                    }
                                }

                                // Duplicate mode keeps the original shortcut and describes a
                                // second one, Added, beside it. The other mode describes Modified,
                                // which has the same path as the original.
                                if (ForDuplication)
                                {
                                    if (psf.Existing != null && psf.Added == null)
                                    {
                                        psf.Added = new PsfShortcut();
                                        // The new name inserts _Fixed before the last dot, so
                                        // ...\App.lnk becomes ...\App_Fixed.lnk.
                                        psf.Added.FullName = psf.Existing.FullName.Substring(0, psf.Existing.FullName.LastIndexOf('.')) + "_Fixed" + psf.Existing.FullName.Substring(psf.Existing.FullName.LastIndexOf('.')); // Existing is the PsfForRALS or the original shortcut
                                        psf.Added.Arguments = psf.Existing.Arguments;
                                        psf.Added.LauncherWaitForDebug = psf.LauncherWaitForDebug;

                                        // ArgumentsWillBeMigrated is set only when there are
                                        // arguments; with null or empty arguments it is left
                                        // untouched.
                                        if (psf.Added.Arguments != null && psf.Added.Arguments.Length > 0)
                                        {
                                            psf.Added.ArgumentsWillBeMigrated = true;
                                        }

                                        psf.Added.Description = psf.Existing.Description;
                                        if (psf.Existing.IconLocation != null) // Fixup is expecting a -, empty string, or a comma, then the index, unless it is consolidated with the target with a comma
                                        {
                                            // Icon choice, traced: ",3" gives ultimateTarget +
                                            // ",3", for example C:\App\app.exe,3. ",0" gives the
                                            // bare target. Any other value, such as
                                            // C:\Icons\a.ico,0, uses ultimateIconLocation, which
                                            // may have moved to SysWOW64. Null gives the bare
                                            // target.
                                            if (psf.Existing.IconLocation.StartsWith(","))
                                            {
                                                if (!psf.Existing.IconLocation.Equals(",0"))
                                                    psf.Added.IconLocation = ultimateTarget + psf.Existing.IconLocation;
                                                else psf.Added.IconLocation = ultimateTarget;
                                            }
                                            else psf.Added.IconLocation = ultimateIconLocation;
                                        }
                                        else
                                            psf.Added.IconLocation = ultimateTarget;

                                        // The launcher sits in the target's folder and takes the
                                        // next number of a running counter. With two launchers handed
                                        // out, C:\App\app.exe gives C:\App\PsfLauncher3.exe, even
                                        // after rows were deleted.
                                        psf.Added.TargetPath = ultimateTarget.Substring(0, ultimateTarget.LastIndexOf('\\') + 1) + @"PsfLauncher" + (++LauncherNumber).ToString() + @".exe";
                                        psf.Added.WindowStyle = psf.Existing.WindowStyle;
                                        psf.Added.WorkingDirectory = ultWorkingDirectory;

                                        // Script settings for Added are read from the panel again,
                                        // except the two script paths, which are taken from
                                        // PsfConfigs.
                                        if (InjectScripts.IsChecked == true)
                                        {
                                            psf.Added.InjectScripts = true;
                                            if (StopOnScriptError.IsChecked == true)
                                                psf.Added.StopOnScriptError = true;
                                            else psf.Added.StopOnScriptError = false;
                                            if (ExecuteScriptByPassMode.IsChecked == true)
                                                psf.Added.ExecuteScriptByPassMode = true;
                                            else psf.Added.ExecuteScriptByPassMode = false;

                                            if (Check_StartScript.IsChecked == true)
                                            {
                                                psf.Added.Inject_StartScript = true;
                                                if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                                                    psf.Added.StartScript_RunInVirtualEnvironment = true;
                                                else psf.Added.StartScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_StartScript.IsChecked == true)
                                                    psf.Added.StartScript_RunOnce = true;
                                                else psf.Added.StartScript_RunOnce = false;
                                                psf.Added.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                                                psf.Added.StartScript_ScriptPath = psf.PsfConfigs.StartScript_ScriptPath;
                                                if (ShowWindow_StartScript.IsChecked == true)
                                                    psf.Added.StartScript_ShowWindow = true;
                                                else psf.Added.StartScript_ShowWindow = false;
                                                if (Wait_StartScript.IsChecked == true)
                                                {
                                                    psf.Added.StartScript_Wait = true;
                                                    try
                                                    {
                                                        psf.Added.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                                                    }
                                                    catch
                                                    {
                                                        psf.Added.StartScript_Timeout = 0;
                                                        Timeout_StartScript.Text = "0";
                                                    }
                                                }
                                                else psf.Added.StartScript_Wait = false;
                                            }
                                            else psf.Added.Inject_StartScript = false;
                                            if (Check_EndScript.IsChecked == true)
                                            {
                                                psf.Added.Inject_EndScript = true;
                                                if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                                                    psf.Added.EndScript_RunInVirtualEnvironment = true;
                                                else psf.Added.EndScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_EndScript.IsChecked == true)
                                                    psf.Added.EndScript_RunOnce = true;
                                                else psf.Added.EndScript_RunOnce = false;
                                                psf.Added.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                                                psf.Added.EndScript_ScriptPath = psf.PsfConfigs.EndScript_ScriptPath;
                                                if (ShowWindow_EndScript.IsChecked == true)
                                                    psf.Added.EndScript_ShowWindow = true;
                                                else psf.Added.EndScript_ShowWindow = false;
                                            }
                                            else psf.Added.Inject_EndScript = false;
                                        }
                                        else // We are overriding a pkg setting. We need to explicitly paint that override using false.
                                        {
                                            psf.Added.InjectScripts = false;
                                        }

                                    }
                                }
                                else
                                {
                                    // Modified keeps the original FullName and arguments but
                                    // points at a numbered launcher in the target's folder.
                                    if (psf.Existing != null && psf.Modified == null)
                                    {
                                        psf.Modified = new PsfShortcut();
                                        psf.Modified.FullName = psf.Existing.FullName;
                                        psf.Modified.Arguments = psf.Existing.Arguments;
                                        psf.Modified.LauncherWaitForDebug = psf.LauncherWaitForDebug;

                                        if (psf.Modified.Arguments != null && psf.Modified.Arguments.Length > 0)
                                        {
                                            psf.Modified.ArgumentsWillBeMigrated = true;
                                        }


                                        psf.Modified.Description = psf.Existing.Description;
                                        if (psf.Existing.IconLocation != null) // Fixup is expecting a -, empty string, or a comma, then the index, unless it is consolidated with the target with a comma
                                        {
                                            if (psf.Existing.IconLocation.StartsWith(","))
                                            {
                                                if (!psf.Existing.IconLocation.Equals(",0"))
                                                    psf.Modified.IconLocation = ultimateTarget + psf.Existing.IconLocation;
                                                else psf.Modified.IconLocation = ultimateTarget;
                                            }
                                            else psf.Modified.IconLocation = ultimateIconLocation;
                                        }
                                        else
                                            psf.Modified.IconLocation = ultimateTarget;
                                        // Uses the same running counter as the duplicate branch,
                                        // so launchers from modify rows and duplicate rows never
                                        // share a number within this control.
                                        psf.Modified.TargetPath = ultimateTarget.Substring(0, ultimateTarget.LastIndexOf('\\') + 1) + @"PsfLauncher" + (++LauncherNumber).ToString() + @".exe";
                                        psf.Modified.WindowStyle = psf.Existing.WindowStyle;
                                        psf.Modified.WorkingDirectory = ultWorkingDirectory;
                                        if (InjectScripts.IsChecked == true)
                                        {
                                            psf.Modified.InjectScripts = true;
                                            if (StopOnScriptError.IsChecked == true)
                                                psf.Modified.StopOnScriptError = true;
                                            else psf.Modified.StopOnScriptError = false;
                                            if (ExecuteScriptByPassMode.IsChecked == true)
                                                psf.Modified.ExecuteScriptByPassMode = true;
                                            else psf.Modified.ExecuteScriptByPassMode = false;

                                            if (Check_StartScript.IsChecked == true)
                                            {
                                                psf.Modified.Inject_StartScript = true;
                                                if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                                                    psf.Modified.StartScript_RunInVirtualEnvironment = true;
                                                else psf.Modified.StartScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_StartScript.IsChecked == true)
                                                    psf.Modified.StartScript_RunOnce = true;
                                                else psf.Modified.StartScript_RunOnce = false;
                                                psf.Modified.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                                                psf.Modified.StartScript_ScriptPath = psf.PsfConfigs.StartScript_ScriptPath;
                                                if (ShowWindow_StartScript.IsChecked == true)
                                                    psf.Modified.StartScript_ShowWindow = true;
                                                else psf.Modified.StartScript_ShowWindow = false;
                                                if (Wait_StartScript.IsChecked == true)
                                                {
                                                    psf.Modified.StartScript_Wait = true;
                                                    try
                                                    {
                                                        psf.Modified.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                                                    }
                                                    catch
                                                    {
                                                        psf.Modified.StartScript_Timeout = 0;
                                                        Timeout_StartScript.Text = "0";
                                                    }
                                                }
                                                else psf.Modified.StartScript_Wait = false;
                                            }
                                            else psf.Modified.Inject_StartScript = false;
                                            if (Check_EndScript.IsChecked == true)
                                            {
                                                psf.Modified.Inject_EndScript = true;
                                                if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                                                    psf.Modified.EndScript_RunInVirtualEnvironment = true;
                                                else psf.Modified.EndScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_EndScript.IsChecked == true)
                                                    psf.Modified.EndScript_RunOnce = true;
                                                else psf.Modified.EndScript_RunOnce = false;
                                                psf.Modified.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                                                psf.Modified.EndScript_ScriptPath = psf.PsfConfigs.EndScript_ScriptPath;
                                                if (ShowWindow_EndScript.IsChecked == true)
                                                    psf.Modified.EndScript_ShowWindow = true;
                                                else psf.Modified.EndScript_ShowWindow = false;
                                            }
                                            else psf.Modified.Inject_EndScript = false;
                                        }
                                        else // We are overriding a pkg setting. We need to explicitly paint that override using false.
                                        {
                                            psf.Modified.InjectScripts = false;
                                        }
                                    }
                                }
                                // PsfUltimateTarget is read only after Existing and Added or
                                // Modified are filled in. PsfUltimateArguments is always the
                                // original shortcut's arguments.
                                psf.PsfUltimateTarget = psf.GetUltimateTargetFullPath;
                                psf.PsfUltimateArguments = psf.Existing.Arguments;
                            }

                            // Reached in both modes, but only when the file exists and nothing
                            // above threw.
                            PsfShortcutsList.Add(psf);
                        }
                    }
                    catch { }
                }
            }

        }

        /// <summary>
        /// Creates brand-new shortcuts for executables picked under Program Files. No script
        /// argument check runs on this path.
        /// </summary>
        public void Button_Click_SelExes(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Title = "Select the Exes for targets to new Psf Shortcuts.";
            dlg.Filter = "All EXE Files|*.exe";
            dlg.Multiselect = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                AddExesToList(dlg.FileNames);
                PsfShortcutsView.ItemsSource = PsfShortcutsList;
                ViewRefresh();

            }

        }


        /// <summary>
        /// Builds one Added-only row per executable, with no duplicate check, so picking the same
        /// .exe twice lists it twice. Unlike AddShortcutsToList, every sub-option is copied whether
        /// or not its parent box is ticked, and no launcher number is taken: TargetPath is the
        /// executable itself.
        /// </summary>
        private void AddExesToList(string[] exelist)
        {
            foreach (string s in exelist)
            {
                PsfShortcuts psf = new PsfShortcuts();

                psf.PsfConfigs.PsfLaunch = PsfLaunch.IsChecked;
                psf.PsfConfigs.UseVFSRef = UseVFSRef.IsChecked;
                psf.PsfConfigs.ForceCWD = ForceCWD.IsChecked;
                psf.PsfConfigs.InjectTrace = InjectTrace.IsChecked;
                psf.PsfConfigs.InjectMonitor = InjectMonitor.IsChecked;
                psf.PsfConfigs.TraceWaitForDebugger = Wait4Debugger.IsChecked;
                psf.PsfConfigs.TraceUsesEtw = UseEventLog.IsChecked;
                psf.PsfConfigs.LaunchWaitForDebugger = LauncherWaitForDebug.IsChecked;

                psf.PsfConfigs.InjectFileRedirection = InjectFileRedirection.IsChecked;
                psf.PsfConfigs.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                psf.PsfConfigs.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                psf.PsfConfigs.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                psf.PsfConfigs.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                psf.PsfConfigs.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                psf.PsfConfigs.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;
                psf.PsfConfigs.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
                psf.PsfConfigs.FRF_pattern = FRF_pattern.Text;
                psf.PsfConfigs.FRF_base = FRF_base.Text;

                psf.PsfConfigs.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

                psf.PsfConfigs.InjectRegLegacy = InjectRegLegacy.IsChecked;
                if (psf.PsfConfigs.InjectRegLegacy == true)
                {
                    foreach (RegLegacyItem x in UC_RegLegacyConfigInstance.ConfigItems)
                    {
                        psf.PsfConfigs.RegLegacyItems.Add(x);
                    }
                }

                psf.PsfConfigs.InjectEnvVar = InjectEnvVarFixup.IsChecked;
                psf.PsfConfigs.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;

                psf.PsfConfigs.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;

                if (InjectScripts.IsChecked == true)
                {
                    psf.PsfConfigs.InjectScripts = true;
                    if (StopOnScriptError.IsChecked == true)
                        psf.PsfConfigs.StopOnScriptError = true;
                    else psf.PsfConfigs.StopOnScriptError = false;
                    if (ExecuteScriptByPassMode.IsChecked == true)
                        psf.PsfConfigs.ExecuteScriptByPassMode = true;
                    else psf.PsfConfigs.ExecuteScriptByPassMode = false;

                    if (Check_StartScript.IsChecked == true)
                    {
                        psf.PsfConfigs.Inject_StartScript = true;
                        if (RunInVirtualEnvironment_StartScript.IsChecked == true)
                            psf.PsfConfigs.StartScript_RunInVirtualEnvironment = true;
                        else psf.PsfConfigs.StartScript_RunInVirtualEnvironment = false;
                        if (RunOnce_StartScript.IsChecked == true)
                            psf.PsfConfigs.StartScript_RunOnce = true;
                        else psf.PsfConfigs.StartScript_RunOnce = false;
                        psf.PsfConfigs.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                        psf.PsfConfigs.StartScript_ScriptPath = ScriptPath_StartScript.Text;
                        if (ShowWindow_StartScript.IsChecked == true)
                            psf.PsfConfigs.StartScript_ShowWindow = true;
                        else psf.PsfConfigs.StartScript_ShowWindow = false;
                        if (Wait_StartScript.IsChecked == true)
                        {
                            psf.PsfConfigs.StartScript_Wait = true;
                            try
                            {
                                psf.PsfConfigs.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                            }
                            catch
                            {
                                psf.PsfConfigs.StartScript_Timeout = 0;
                                Timeout_StartScript.Text = "0";
                            }
                        }
                        else psf.PsfConfigs.StartScript_Wait = false;
                    }
                    else psf.PsfConfigs.Inject_StartScript = false;
                    if (Check_EndScript.IsChecked == true)
                    {
                        psf.PsfConfigs.Inject_EndScript = true;
                        if (RunInVirtualEnvironment_EndScript.IsChecked == true)
                            psf.PsfConfigs.EndScript_RunInVirtualEnvironment = true;
                        else psf.PsfConfigs.EndScript_RunInVirtualEnvironment = false;
                        if (RunOnce_EndScript.IsChecked == true)
                            psf.PsfConfigs.EndScript_RunOnce = true;
                        else psf.PsfConfigs.EndScript_RunOnce = false;
                        psf.PsfConfigs.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                        psf.PsfConfigs.EndScript_ScriptPath = ScriptPath_EndScript.Text;
                        if (ShowWindow_EndScript.IsChecked == true)
                            psf.PsfConfigs.EndScript_ShowWindow = true;
                        else psf.PsfConfigs.EndScript_ShowWindow = false;
                    }
                    else psf.PsfConfigs.Inject_EndScript = false;
                }
                else // We are overriding a pkg setting. We need to explicitly paint that override using false.
                {
                    psf.PsfConfigs.InjectScripts = false;
                }

                // Row-level flags. The detailed trace, redirection, environment and script fields
                // are kept only in PsfConfigs for these rows.
                psf.UsePsfLaunch = PsfLaunch.IsChecked;
                psf.ForceCwdToTargetFolder = ForceCWD.IsChecked;
                psf.InjectTrace = InjectTrace.IsChecked;
                psf.InjectMonitor = InjectMonitor.IsChecked;
                psf.InjectFileRedirection = InjectFileRedirection.IsChecked;
                psf.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

                psf.InjectRegLegacy = InjectRegLegacy.IsChecked;
                psf.LauncherWaitForDebug = LauncherWaitForDebug.IsChecked;
                if (psf.InjectRegLegacy == true)
                {
                    foreach (RegLegacyItem x in UC_RegLegacyConfigInstance.ConfigItems)
                    {
                        psf.RegLegacyItems.Add(x);
                    }
                }

                psf.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;
                psf.InjectIconIntoLauncher = FixupIcon.IsChecked;

                // New Shortcut
                psf.Added = new PsfShortcut();
                psf.Added.TargetPath = s;
                psf.Added.Arguments = "";
                psf.Added.LauncherWaitForDebug = psf.LauncherWaitForDebug;
                // For C:\Program Files\App\app.exe, the working folder is C:\Program Files\App and
                // the icon is app.exe itself.
                psf.Added.WorkingDirectory = s.Substring(0, s.LastIndexOf('\\'));
                psf.Added.IconLocation = s;
                string shortcutName = s.Substring(s.LastIndexOf('\\') + 1);
                // Only the last dot is cut, so my.tool.exe gives my.tool, and a name with no dot
                // is kept whole.
                if (shortcutName.Contains('.')) shortcutName = shortcutName.Substring(0, shortcutName.LastIndexOf('.'));
                // The new shortcut always goes straight into the common Start Menu, for example
                // <common Start Menu>\app.lnk, whatever folder the executable is in.
                psf.Added.FullName =
                     Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + @"\" + shortcutName + ".lnk";

                psf.PsfUltimateTarget = s;
                psf.PsfUltimateArguments = @"";  // This is really only for existing shortcuts 
                PsfShortcutsList.Add(psf);
            }
        }

        /// <summary>
        /// Asks the default collection view over PsfShortcutsList to read it again. This is needed
        /// after every add or remove, because List&lt;T&gt; sends no change notices.
        /// </summary>
        public void ViewRefresh()
        {
            var shortcutsCollection = CollectionViewSource.GetDefaultView(PsfShortcutsList);
            if (shortcutsCollection != null) shortcutsCollection.Refresh();
        }

        /// <summary>
        /// The null checks cover the handler running while InitializeComponent is still creating
        /// the controls. VFSRef mode forces All Known Folders on and locks it, which also fires
        /// FRF_IsAllKnownFolders_Checked and hides the AppData boxes.
        /// </summary>
        private void UseVFSRef_Checked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null) FRF_IsAppDataRoaming.IsEnabled = false;
            if (FRF_IsAppDataLocal != null) FRF_IsAppDataLocal.IsEnabled = false;
            if (FRF_IsAllKnownFolders != null)
            {
                FRF_IsAllKnownFolders.IsChecked = true;
                FRF_IsAllKnownFolders.IsEnabled = false;
            }
        }

        /// <summary>
        /// All Known Folders is unlocked but stays ticked, so the AppData boxes stay hidden until
        /// the user clears it.
        /// </summary>
        private void UseVFSRef_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null) FRF_IsAppDataRoaming.IsEnabled = true;
            if (FRF_IsAppDataLocal != null) FRF_IsAppDataLocal.IsEnabled = true;
            if (FRF_IsAllKnownFolders != null) FRF_IsAllKnownFolders.IsEnabled = true;
        }

        private void InjectRegLegacy_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the registry panel whose ConfigItems are copied into each row while this box
            // is ticked.
            RegLegacyConfig_Label.Visibility = Visibility.Visible;
            RegLegacyConfig.Visibility = Visibility.Visible;
        }
        private void InjectRegLegacy_Unchecked(object sender, RoutedEventArgs e)
        {
            RegLegacyConfig_Label.Visibility = Visibility.Collapsed;
            RegLegacyConfig.Visibility = Visibility.Collapsed;
        }
        private void InjectWaitForDebugger_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing visable, but saves us extra button on UI - Just because this is checked, doesnot mean it is used in fixup exe.
        }
        private void InjectWaitForDebugger_Unchecked(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Trace is exclusive with file redirection and dynamic library. Ticking it clears both,
        /// which fires their Unchecked handlers when they were ticked, and turns Monitor on.
        /// </summary>
        private void InjectTrace_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing this box fires InjectFileRedirection_Unchecked only if it was ticked, so
            // the panel is also collapsed directly here.
            InjectFileRedirection.IsChecked = false;
            FRFConfig_Label.Visibility = Visibility.Collapsed;
            FRFConfig.Visibility = Visibility.Collapsed;

            InjectMonitor.IsChecked = true;
            MonitorReminder.Visibility = Visibility.Visible;


            InjectDynamicLibrary.IsChecked = false; // Trace does not use DynamicLibrary

            // The trace panel is shown last, after the other panels have been collapsed.
            TraceConfig_Label.Visibility = Visibility.Visible;
            TraceConfig.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Unticking trace always clears Monitor as well, even if the user ticked Monitor by hand.
        /// </summary>
        private void InjectTrace_Unchecked(object sender, RoutedEventArgs e)
        {
            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;

            InjectMonitor.IsChecked = false;
            // Hidden, unlike the Collapsed used elsewhere, keeps the reminder's space in the
            // layout, so the rows around it do not shift.
            MonitorReminder.Visibility = Visibility.Hidden;
        }
        private void InjectMonitor_Checked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Visible;
        }

        private void InjectMonitor_Unchecked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Hidden;
        }

        private void Wait4Debugger_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing visable, but saves us extra button on UI - Just because this is checked, doesnot mean it is used in fixup exe.
        }
        private void Wait4Debugger_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// File redirection and trace are exclusive. Clearing InjectTrace fires
        /// InjectTrace_Unchecked when trace was ticked, and that also clears Monitor.
        /// </summary>
        private void InjectFileRedirection_Checked(object sender, RoutedEventArgs e)
        {
            InjectTrace.IsChecked = false;
            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;

            FRFConfig_Label.Visibility = Visibility.Visible;
            FRFConfig.Visibility = Visibility.Visible;
        }
        private void InjectFileRedirection_Unchecked(object sender, RoutedEventArgs e)
        {
            FRFConfig_Label.Visibility = Visibility.Collapsed;
            FRFConfig.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// The two AppData boxes are hidden while All Known Folders is ticked.
        /// </summary>
        private void FRF_IsAllKnownFolders_Checked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null) FRF_IsAppDataRoaming.Visibility = Visibility.Collapsed;
            if (FRF_IsAppDataLocal != null) FRF_IsAppDataLocal.Visibility = Visibility.Collapsed;
        }

        private void FRF_IsAllKnownFolders_Unchecked(object sender, RoutedEventArgs e)
        {
            // IsChecked == !true means false, so the boxes come back only in PVAD mode and stay
            // hidden while VFSRef is ticked.
            if (UseVFSRef != null && UseVFSRef.IsChecked == !true)
            {
                if (FRF_IsAppDataRoaming != null) FRF_IsAppDataRoaming.Visibility = Visibility.Visible;
                if (FRF_IsAppDataLocal != null) FRF_IsAppDataLocal.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Dynamic library and trace are exclusive; the file redirection panel is left as it is.
        /// </summary>
        private void InjectDynamicLibrary_Checked(object sender, RoutedEventArgs e)
        {
            InjectTrace.IsChecked = false;
            TraceConfig_Label.Visibility = Visibility.Collapsed;
            TraceConfig.Visibility = Visibility.Collapsed;
        }
        private void InjectDynamicLibrary_Unchecked(object sender, RoutedEventArgs e)
        {
            // The file redirection panel stays shown while that fixup is still ticked.
            if (InjectFileRedirection.IsChecked != true)
            {
                FRFConfig_Label.Visibility = Visibility.Collapsed;
                FRFConfig.Visibility = Visibility.Collapsed;
            }
        }

        private void InjectScripts_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the outer scripts panel. The start and end grids inside it depend on their own
            // checkboxes.
            ScriptsConfig_Label.Visibility = Visibility.Visible;
            ScriptsConfig.Visibility = Visibility.Visible;
        }

        private void InjectScripts_Unchecked(object sender, RoutedEventArgs e)
        {
            ScriptsConfig_Label.Visibility = Visibility.Collapsed;
            ScriptsConfig.Visibility = Visibility.Collapsed;
        }

        private void Check_StartScript_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the start script fields that SetPsfConfigsFromUI and AddShortcutsToList read
            // while this box is ticked.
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

        /// <summary>
        /// Generate_EndScript is collapsed here, and no handler shown here makes it visible again.
        /// </summary>
        private void Check_EndScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Collapsed;
            Generate_EndScript.Visibility = Visibility.Collapsed; // Backstop. Default was visible while dress rehearsal.
        }

        private void Generate_StartScript_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Generate_EndScript_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Opens in the folder remembered by Setup; if that is null, the dialog picks its own
        /// folder. The full chosen path goes into the box unchanged.
        /// </summary>
        private void Browse_StartScriptFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Title = "Select the PowerShell file to be used for Start Script.";
            dlg.Filter = "PS1 Files|*.ps1";
            dlg.Multiselect = false;
            dlg.InitialDirectory = RememberedPVAD;

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true && dlg.FileNames.Length == 1)
            {
                ScriptPath_StartScript.Text = dlg.FileNames[0];
            }
        }

        /// <summary>
        /// Same as the start script browse, but fills the end script path box.
        /// </summary>
        private void Browse_EndScriptFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Title = "Select the PowerShell file to be used for End Script.";
            dlg.Filter = "PS1 Files|*.ps1";
            dlg.Multiselect = false;
            dlg.InitialDirectory = RememberedPVAD;

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true && dlg.FileNames.Length == 1)
            {
                ScriptPath_EndScript.Text = dlg.FileNames[0];
            }
        }


        /// <summary>
        /// Deletes the row whose button was clicked. The click's OriginalSource is walked up to its
        /// ListViewItem, the row is selected, and its item is removed only if it is in
        /// PsfShortcutsList and not yet processed into the action list.
        /// </summary>
        private void Button_Click_DelRow(object sender, RoutedEventArgs e)
        {
            Button item = sender as Button;
            var listviewitem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (listviewitem != null)
            {
                // The row is selected before the checks, so it stays selected even when deletion
                // is refused.
                PsfShortcutsView.SelectedIndex = PsfShortcutsView.ItemContainerGenerator.IndexFromContainer(listviewitem);

                PsfShortcuts psfShort = PsfShortcutsView.ItemContainerGenerator.ItemFromContainer(listviewitem) as PsfShortcuts;
                if (psfShort != null)
                {
                    bool Eligible = false;
                    // Rows are matched by reference. A processed row shows a message and returns
                    // without removing anything.
                    foreach (PsfShortcuts p in PsfShortcutsList) // See if it is in our list, and that it has not been Json Processed.
                    {
                        if (psfShort == p)
                        {
                            if (!p.IsProcessedIntoActionList)
                            {
                                Eligible = true;
                                break;
                            }
                            else { MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling Shortcut Wizard", MessageBoxButton.OK); return; }
                        }
                    }

                    if (Eligible)
                    {
                        // The path stays in ShortcutNames, so AddShortcutsToList still skips that
                        // .lnk after its row is deleted.
                        PsfShortcutsList.Remove(psfShort);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual parents until it finds an element whose runtime type is exactly
        /// type, so a subclass would not match. It returns null at the top of the tree or when
        /// element is null.
        /// </summary>
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            if (element == null) return null;
            if (element.GetType() == type) return element;
            return GetAncestorByType(VisualTreeHelper.GetParent(element), type);
        }

        private void LauncherWaitForDebug_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing visable, but saves us extra button on UI - Just because this is checked, doesnot mean it is used in fixup exe.
        }
        private void LauncherWaitForDebug_Unchecked(object sender, RoutedEventArgs e)
        {
        }


        private void InjectEnvVar_Checked(object sender, RoutedEventArgs e)
        {
            // No Json even need be generated for Env var reload.
            // This acts like a manifest gen flag
        }

        private void InjectEnvVar_Unchecked(object sender, RoutedEventArgs e)
        {
            // This acts like a manifest gen flag
        }
    }


}
