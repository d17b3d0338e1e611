/*
 * Handles the main window's menu commands and turns the wizards' results into a list of actions.
 * Menu handlers choose the visible overlay through HideOverlays. They load and save the JSON
 * config held in config and EditedJsonConfigFilename, and they track unsaved work in
 * ChangesInProgress, which blocks Exit. ImplementFixes gathers the processed shortcuts, file-type
 * associations, classes, ProgIDs and URL handlers from the separate wizards and from the
 * fix-everything control, and hands each one to a Create, Update or Remove method. Each of those
 * builds an Action and performs it only when DontPerform is false. It then merges the Action into
 * UC_ActionsInstance.ActionList through FindSameAction, so an equal entry is replaced instead of
 * repeated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using IWshRuntimeLibrary;
using PsfJson;
using PsfTooling.UserControlComponents;

namespace PsfTooling

{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rewrites a script path so it is reached from %MsixPackageRoot% instead of an absolute
        /// location. A network path, or a path on a different drive than the target, comes back
        /// unchanged. UseVFSRef of true picks the VFS form, and false or null picks the form
        /// relative to PvadFolder. ScriptPath's second character is read, so it needs at least two
        /// characters.
        /// </summary>
        private string FixUpScriptFileReference(
            string ScriptPath,
            string TargetPath,
            string PvadFolder,
            bool? UseVFSRef,
            bool? ForceCWD)
        {
            // Implements patch rules - Caller must decide if a fix should be done
            // path to 	%PACKAGEROOT%\<Frag1>\...\<FragN>\<LAST>

            // No fix for network path.
            if (ScriptPath.StartsWith(@"\\"))
                return ScriptPath;

            // No fix if script and target are on different drives.
            if (ScriptPath[1] == ':')
            {
                // TargetPath is read only when ScriptPath has a drive letter, and it then needs
                // two or more characters. For example, D:\Tools\run.cmd with target C:\App\app.exe
                // is returned unchanged, while c:\App\run.cmd with the same target is rewritten. A
                // lettered script with a target that has no drive letter also falls through and is
                // rewritten.
                if (TargetPath[1] == ':')
                {
                    // The drive letters are compared without regard to case, so "c:" and "C:"
                    // count as the same drive.
                    if (!char.ToUpperInvariant(TargetPath[0]).Equals(char.ToUpperInvariant(ScriptPath[0])))
                        return ScriptPath;
                }
            }

            // C)Through VFS
            if (UseVFSRef == true)
            {
                // PvadFolder is not passed in this branch; the VFS form is built from the script
                // path alone.
                cFileName fnt = new cFileName(ScriptPath);
                fnt.ConvertToVFS();

                // The result is always the %MsixPackageRoot% token, a backslash and the converted
                // name, whatever the converted name starts with.
                return "%MsixPackageRoot%\\" + fnt.GetFullName();
            }
            else
            {
                // A)From Right with Root or
                // B)Left with PVAD as Base            
                cFileName fnt = new cFileName(ScriptPath);
                // PvadFolder is the base the script path is made relative to, taken as the caller
                // gives it.
                fnt.ConvertToRelative(PvadFolder);
                return "%MsixPackageRoot%\\" + fnt.GetFullName();

            }

        }



        /// <summary>
        /// Returns to the actions list without touching config or the editor text, so View JSON
        /// shows the same content again.
        /// </summary>
        private void Button_Click_JsonConfig_CloseView(object sender, RoutedEventArgs e)
        {
            HideOverlays();
            UC_ActionOverlay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides all seven overlays. Callers that show an overlay run this first and only then make
        /// one visible; in the other order the overlay just shown would be hidden again.
        /// </summary>
        private void HideOverlays()
        {
            UC_JsonConfigOverlay.Visibility = Visibility.Hidden;
            UC_ShortcutsOverlay.Visibility = Visibility.Hidden;
            UC_ExecutablesOverlay.Visibility = Visibility.Hidden;
            UC_FTAsOverlay.Visibility = Visibility.Hidden;
            UC_ActionOverlay.Visibility = Visibility.Hidden;
            UC_OptionsOverlay.Visibility = Visibility.Hidden;
            UC_EverythingOverlay.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Applies UseAdvancedMode to the menus. Simple mode hides the File menu, the wizards menu
        /// and the three separate fix items, leaving only Fix Everything; advanced mode is the
        /// reverse. Fix items are disabled as well as hidden, so their enabled state always matches
        /// their visibility.
        /// </summary>
        private void AdjustMenusAndButtons()
        {
            if (!PsfToolingConfiguration.UseAdvancedMode)
            {
                _Menu_Header_File.Visibility = Visibility.Hidden;
                _Menu_Header_Wizards.Header = "Wizard";
                _Menu_Header_Wizards.Visibility = Visibility.Hidden;
                _Menu_Fix_Shortcuts.Visibility = Visibility.Hidden;
                _Menu_Fix_Shortcuts.IsEnabled = false;
                _Menu_Fix_Executables.Visibility = Visibility.Hidden;
                _Menu_Fix_Executables.IsEnabled = false;
                _Menu_Fix_FTAs.Visibility = Visibility.Hidden;
                _Menu_Fix_FTAs.IsEnabled = false;
                _Menu_Fix_Everything.Visibility = Visibility.Visible;
                _Menu_Fix_Everything.IsEnabled = true;
            }
            else
            {
                _Menu_Header_File.Visibility = Visibility.Visible;
                _Menu_Header_Wizards.Header = "Wizards";
                _Menu_Header_Wizards.Visibility = Visibility.Visible;
                _Menu_Fix_Shortcuts.Visibility = Visibility.Visible;
                _Menu_Fix_Shortcuts.IsEnabled = true;
                _Menu_Fix_Executables.Visibility = Visibility.Visible;
                _Menu_Fix_Executables.IsEnabled = true;
                _Menu_Fix_FTAs.Visibility = Visibility.Visible;
                _Menu_Fix_FTAs.IsEnabled = true;
                _Menu_Fix_Everything.Visibility = Visibility.Hidden;
                _Menu_Fix_Everything.IsEnabled = false;
            }
        }
        /// <summary>
        /// Starts a fresh config and shows its OrigFile text in the editor. ChangesInProgress is
        /// set, so Exit does nothing until Save or Save As clears it.
        /// </summary>
        private void MenuItem_File_New(object sender, RoutedEventArgs e)
        {
            config = new PsfJson.PsfJson();
            // A new config has no file yet, so Save asks for one.
            EditedJsonConfigFilename = null;
            UC_JsonConfigInstance.jcfile.Text = config.OrigFile;
            HideOverlays();
            UC_JsonConfigOverlay.Visibility = Visibility.Visible;
            ChangesInProgress = true;
        }

        /// <summary>
        /// Cancelling the dialog still opens the JSON overlay with whatever config was already
        /// held, and still sets ChangesInProgress.
        /// </summary>
        private void MenuItem_File_Edit(object sender, RoutedEventArgs e)
		{
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Title = "Select the AppV package file to edit.",
                Filter = "All JSON Files|*.json|All Files|*.*",
                Multiselect = false
            };
            if (dlg.ShowDialog() == true)
            {
                EditedJsonConfigFilename = dlg.FileName;
                config = new PsfJson.PsfJson();
                bool r = config.ReadFile(EditedJsonConfigFilename);
                // On a read error the editor keeps its previous text, while config and
                // EditedJsonConfigFilename already refer to the new file. A later Save therefore
                // passes that text and that file name to WriteFile.
                if (config.readErrorInfo != null)
                    MessageBox.Show(config.readErrorInfo.FormatError(), "PsfTooling", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                else
                {
                    UC_JsonConfigInstance.jcfile.Text = config.OrigFile;
                }
            }

            HideOverlays();
            UC_JsonConfigOverlay.Visibility = Visibility.Visible;
            ChangesInProgress = true;
        }

        private void MenuItem_File_Save(object sender, RoutedEventArgs e)
		{
            // With no file name yet, Save falls through to Save As, which hides the overlays and
            // clears ChangesInProgress only when a file is chosen.
            if (EditedJsonConfigFilename == null)
            {
                MenuItem_File_SaveAs( sender,  e);
                return;
            }
            else
            {
                // After a save, the config, the editor text and the file name are cleared, so the
                // next save with nothing loaded writes nothing. A failed write keeps them all.
                if (config != null && !config.WriteFile(EditedJsonConfigFilename, UC_JsonConfigInstance.jcfile.Text))
                {
                    MessageBox.Show("Unable to write " + EditedJsonConfigFilename, "PsfTooling", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                UC_JsonConfigInstance.jcfile.Text = "";
                config = null;
                EditedJsonConfigFilename = null;
            }
            HideOverlays();
            ChangesInProgress = false;
        }
		/// <summary>
		/// Writes to the chosen file and then clears config, the editor text and the file name, as
		/// Save does; cancelling leaves everything as it was. When config is null the write is
		/// skipped, and the state is still cleared as after a success.
		/// </summary>
		private void MenuItem_File_SaveAs(object sender, RoutedEventArgs e)
		{
            SaveFileDialog dlg = new SaveFileDialog()
            {
                Title = "Save file as...",
                Filter = "All JSON Files|*.json|All Files|*.*"
            };

            if (dlg.ShowDialog() == true)
            {
                string fn = dlg.FileName;
                if (config != null && !config.WriteFile(fn, UC_JsonConfigInstance.jcfile.Text))
                {
                    MessageBox.Show("Unable to write " + fn, "PsfTooling", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                config = null;
                UC_JsonConfigInstance.jcfile.Text = "";
                EditedJsonConfigFilename = null;
                HideOverlays();
                ChangesInProgress = false;
            }


        }

        /// <summary>
        /// Gives the shortcuts control the configuration, whether PVAD style is ticked, and the
        /// PVAD folder text. HaveUsedShortcutsWiz, set here, is what lets the Executables and FTAs
        /// wizards seed themselves from this one.
        /// </summary>
        private void MenuItem_Fix_Shortcuts(object sender, RoutedEventArgs e)
		{
            UC_ShortcutsInstance.Setup(PsfToolingConfiguration, UsePVADStyle.IsChecked == true, PVAD.Text);
            HideOverlays();
            UC_ShortcutsOverlay.Visibility = Visibility.Visible;
            HaveUsedShortcutsWiz = true;
        }

  
        private void MenuItem_Fix_Executables(object sender, RoutedEventArgs e)
        {
            // The current config is passed along with the PVAD folder, the potential PVAD items
            // and the search minutes from the options.
            UC_ExecutablesInstance.Setup(PsfToolingConfiguration,PVAD.Text, PVAD_PotentialItems, PsfToolingConfiguration.SearchMinutes, UsePVADStyle.IsChecked == true,config);
            // Seeding runs only on the first opening of this wizard, and only if the shortcuts
            // wizard was opened before. The flag set below stops later openings from copying the
            // shortcuts' settings again.
            if (!HaveUsedExecutablesWiz && HaveUsedShortcutsWiz)
                UC_ExecutablesInstance.SetUIFromPsfConfigs(UC_ShortcutsInstance.SetPsfConfigsFromUI());
            HideOverlays();
            UC_ExecutablesOverlay.Visibility = Visibility.Visible;
            HaveUsedExecutablesWiz = true; 
        }

        private void MenuItem_Fix_FTAs(object sender, RoutedEventArgs e)
		{
            UC_FTAsInstance.Setup(PsfToolingConfiguration, PVAD_PotentialItems, UsePVADStyle.IsChecked == true, PVAD.Text);

            // Same one-time seeding as the executables wizard, built from the shortcuts control's
            // current UI state.
            if (!HaveUsedFTAsWiz && HaveUsedShortcutsWiz)
                UC_FTAsInstance.SetUIFromPsfConfigs(UC_ShortcutsInstance.SetPsfConfigsFromUI());
            HideOverlays();
            UC_FTAsOverlay.Visibility = Visibility.Visible;
            HaveUsedFTAsWiz = true;
        }
        private void MenuItem_Fix_Everything(object sender, RoutedEventArgs e)
		{
            StartupFixEverything();
        }

        /// <summary>
        /// The apply button is disabled before Setup receives it, so it starts off whatever its
        /// earlier state was.
        /// </summary>
        private void StartupFixEverything()
        {
            ApplyEverythingButton.IsEnabled = false;
            UC_EverythingInstance.Setup(PsfToolingConfiguration, UsePVADStyle.IsChecked == true,PVAD.Text, PVAD_PotentialItems,PsfToolingConfiguration.SearchMinutes, config, ApplyEverythingButton);
            HideOverlays();
            UC_EverythingOverlay.Visibility = Visibility.Visible;
        }

        private void MenuItem_ViewJson(object sender, RoutedEventArgs e)
		{
            ViewJson();
        }
        /// <summary>
        /// Only changes visibility; config and the editor text are left as they are.
        /// </summary>
        public void ViewJson()
        {
            HideOverlays();
            UC_JsonConfigOverlay.Visibility = Visibility.Visible;
        }

        private void MenuItem_ViewChanges(object sender, RoutedEventArgs e)
		{
            // Runs ImplementFixes in preview, so the actions list is rebuilt and merged but no
            // file or registry value is changed.
            ImplementFixes(true);
            HideOverlays();
            UC_ActionOverlay.Visibility = Visibility.Visible;
        }
		private void MenuItem_About(object sender, RoutedEventArgs e)
		{

            // Show opens the about window without blocking the main window, so each click opens
            // another one.
            AboutPsfTooling about = new AboutPsfTooling();
            about.Show();
        }

        private void MenuItem_Options(object sender, RoutedEventArgs e)
        {
            // The form is refilled from the stored configuration each time, so values typed
            // earlier and not saved are dropped.
            UC_OptionsInstance.TimeSpan.Text = PsfToolingConfiguration.SearchMinutes.ToString();
            UC_OptionsInstance.DefRedirBase.Text = PsfToolingConfiguration.DefRedirBase;
            UC_OptionsInstance.UseAdvancedMode.IsChecked = PsfToolingConfiguration.UseAdvancedMode;
            HideOverlays();
            UC_OptionsOverlay.Visibility = Visibility.Visible;
        }
        private void Button_Click_SaveOptions(object sender, RoutedEventArgs e)
        {
            int minutes;
            // Text that does not parse as an int, such as "abc" or an empty box, keeps the old
            // SearchMinutes. "-5" parses and is stored as it is.
            if (int.TryParse(UC_OptionsInstance.TimeSpan.Text, out minutes))
                PsfToolingConfiguration.SearchMinutes = minutes;
            PsfToolingConfiguration.DefRedirBase = UC_OptionsInstance.DefRedirBase.Text;
            PsfToolingConfiguration.UseAdvancedMode = UC_OptionsInstance.UseAdvancedMode.IsChecked == true;
            // If SaveOptions throws, the new values stay in memory for this session, and the menus
            // are still adjusted to them below.
            try
            {
                PsfToolingConfiguration.SaveOptions();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PsfTooling: Options not saved", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Menus are refreshed here because UseAdvancedMode may have just changed.
            AdjustMenusAndButtons();
            HideOverlays();
            UC_ActionOverlay.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Builds the actions list from what the program holds: config.json into the package
        /// folder, the processed shortcuts' added, modified and removed links, and the processed
        /// file-type associations, classes, ProgIDs and URL handlers. With DontPerform true nothing
        /// is written (preview).
        /// </summary>
        public void ImplementFixes(bool DontPerform)
        {
            string PackageRoot = PVAD.Text;
            // With no PVAD folder, the system folder is the fallback, so config.json is aimed
            // there; on a usual Windows install that is the System32 folder under the Windows
            // directory.
            if (PackageRoot == null || PackageRoot.Length == 0) PackageRoot = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // config.json is handled first in each rebuild. When an equal action already exists,
            // it is moved to the top of the list.
            Create_PsfConfigJson(DontPerform, PackageRoot);
            // Copying into a new list lets both controls' shortcuts be walked together without
            // changing either control's own list.
            List<PsfShortcuts> shortcuts = new List<PsfShortcuts>(UC_ShortcutsInstance.PsfShortcutsList);
            shortcuts.AddRange(UC_EverythingInstance.PsfShortcutsList);
            foreach (PsfShortcuts scs in shortcuts)
            {
                // Unprocessed entries are skipped. A processed entry can add, modify and remove
                // links in one pass, in that order.
                if (!scs.IsProcessedIntoActionList) continue;
                if (scs.Added != null) CreateLinkFile(DontPerform, scs.Added);
                if (scs.Modified != null) UpdateLinkFile(DontPerform, scs.Modified);
                if (scs.Removed != null) RemoveLinkFile(DontPerform, scs.Removed);
            }
            List<Psf_FTA> ftas = new List<Psf_FTA>(UC_FTAsInstance.PsfFtasList);
            ftas.AddRange(UC_EverythingInstance.PsfFtasList);
            foreach (Psf_FTA fta in ftas)
            {
                if (fta.IsProcessedIntoActionList) UpdateFTA(DontPerform, fta);
            }
            // Processed Classes\Applications entries have their verbs rewritten under
            // Applications\<exe>, as ApplyClassesApplications configured them.
            List<Psf_ClassesApplication> classes = new List<Psf_ClassesApplication>(UC_FTAsInstance.Psf_ClassesApplicationList);
            classes.AddRange(UC_EverythingInstance.Psf_ClassesApplicationList);
            foreach (Psf_ClassesApplication cls in classes)
            {
                if (cls.IsProcessedIntoActionList) UpdateFTA(DontPerform, new Psf_FTA(cls.IsHKLM, @"Applications\" + cls.ExeName) { Shell = cls.Shell });
            }
            // Processed ProgIDs, and the ProgIDs of processed URL handlers, have their verbs'
            // commands rewritten the way an FTA's OpenWithProgIds are.
            List<PsfProgID> progids = new List<PsfProgID>();
            List<PsfProgID> allprogids = new List<PsfProgID>(UC_FTAsInstance.PsfProgIdsList);
            allprogids.AddRange(UC_EverythingInstance.PsfProgIdsList);
            foreach (PsfProgID pid in allprogids)
                if (pid.IsProcessedIntoActionList) progids.Add(pid);
            List<Psf_RegisteredApplicationURL> urls = new List<Psf_RegisteredApplicationURL>(UC_FTAsInstance.Psf_RegisteredApplicationURLsList);
            urls.AddRange(UC_EverythingInstance.Psf_RegisteredApplicationURLsList);
            foreach (Psf_RegisteredApplicationURL url in urls)
                if (url.IsProcessedIntoActionList && url.PsfProgID != null) progids.Add(url.PsfProgID);
            foreach (PsfProgID pid in progids)
                UpdateFTA(DontPerform, new Psf_FTA(pid.IsHklm, pid.Name) { OpenWithProgId = new List<PsfProgID>() { pid } });
            // ActionList is a plain List, so the view is told to read it again.
            UC_ActionsInstance.ActionsView.Items.Refresh();
        }

        /// <summary>
        /// The entry of the actions list with the same type, source and destination, else null.
        /// </summary>
        private Action FindSameAction(Action cc)
        {
            foreach (Action a in UC_ActionsInstance.ActionList)
            {
                if (a.ActionType == cc.ActionType && a.SourceFile == cc.SourceFile && a.DestinationFile == cc.DestinationFile)
                    return a;
            }
            return null;
        }

        private void MenuItem_Exit(object sender, RoutedEventArgs e)
        {
            // While New or Edit has work pending, the menu item does nothing. It closes only after
            // Save or Save As has cleared ChangesInProgress.
            if (!ChangesInProgress)
                Close();
        }
        private void Create_PsfConfigJson(bool DontPerform, string targetfolder)
        {
            // For example, a folder of C:\Pkg gives C:\Pkg\config.json.
            string TargetFile = targetfolder+ "\\config.json";
            Action cc = new Action()
            {
                ActionType = ActionTypes.JsonConfigAdded,
            };
            if (EditedJsonConfigFilename != null)
            {
                cc.SourceFile = EditedJsonConfigFilename;
            }
            else
            {
                // A new config has no file, so a fixed note goes into SourceFile. That note is
                // also part of the duplicate test in FindSameAction.
                cc.SourceFile = "No source file, this is a new file.";
            }
            cc.DestinationFile = TargetFile;
            
            // In preview no result is set, so the entry keeps whatever default ActionResult an
            // Action starts with.
            if (!DontPerform)
            {
                try
                {
                    // The action is OK only when a loaded config was written; with no config, or
                    // when WriteFile fails, it is an Error.
                    cc.ActionResult = ActionResults.Error;
                    if (config != null)
                    {
                        // Writes to the same path as DestinationFile, passing the editor's current
                        // text.
                        if (config.WriteFile(targetfolder + "\\config.json", UC_JsonConfigInstance.jcfile.Text))
                            cc.ActionResult = ActionResults.OK;
                    }
                   
                }
                catch (Exception go)
                {
                    Debug.WriteLine("PsfTooling: CreatePsfJson: " + go.Message);
                    cc.ActionResult = ActionResults.Error;
                    cc.Notes = go.Message;
                }
            }
            // A repeat replaces the earlier entry and moves to the top of the list; a first
            // occurrence is appended at the end.
            Action same = FindSameAction(cc);
            if (same != null)
            {
                UC_ActionsInstance.ActionList.Remove(same);
                UC_ActionsInstance.ActionList.Insert(0, cc);
            }
            else {
                UC_ActionsInstance.ActionList.Add(cc);
            }

        }
        

        /// <summary>
        /// Creates a .lnk at sc.FullName through the Windows Script Host shortcut object. Only
        /// non-null properties are copied, so unset ones keep the new shortcut's defaults;
        /// WindowStyle is always copied. Any exception, including one from Save, becomes an Error
        /// with its message in Notes.
        /// </summary>
        private void CreateLinkFile(bool DontPerform, PsfShortcut sc)
        {
            Action cc = new Action()
            {
                ActionType = ActionTypes.FileAdded,
                SourceFile = "No source file, this is a new file.",
                DestinationFile = sc.FullName
            };
            if (!DontPerform)
            {
                try
                {
                    WshShell wsh = new WshShell();
                    
                    IWshRuntimeLibrary.IWshShortcut sh = (IWshRuntimeLibrary.IWshShortcut) wsh.CreateShortcut(sc.FullName);
                    if (sh != null)
                    {
                        if (sc.Arguments != null)
                            sh.Arguments = sc.Arguments;
                        if (sc.Description != null)
                            sh.Description = sc.Description;
                        if (sc.Hotkey != null)
                            sh.Hotkey = sc.Hotkey;
                        if (sc.IconLocation != null)
                            sh.IconLocation = sc.IconLocation;
                        if (sc.TargetPath != null)
                            sh.TargetPath = sc.TargetPath;
                        sh.WindowStyle = sc.WindowStyle;
                        if (sc.WorkingDirectory != null)
                            sh.WorkingDirectory = sc.WorkingDirectory;
                        sh.Save();
                        cc.ActionResult = ActionResults.OK;
                    }
                    else
                    {
                        cc.ActionResult = ActionResults.Error;
                        cc.Notes = "Unable to create lnk file.";
                    }
                }
                catch (Exception go)
                {
                    Debug.WriteLine("PsfTooling: CreateLinkFile: " + go.Message);
                    cc.ActionResult = ActionResults.Error;
                    cc.Notes = go.Message;
                }
            }
            // Unlike the other action builders, this one puts a repeat at the end of the list
            // rather than at the top.
            Action same = FindSameAction(cc);
            if (same != null)
            {
                UC_ActionsInstance.ActionList.Remove(same);
                UC_ActionsInstance.ActionList.Add(cc);

            }
            else {
                UC_ActionsInstance.ActionList.Add(cc);
            }
        }

        /// <summary>
        /// Copies fields the same way as CreateLinkFile. CreateShortcut on an existing path loads
        /// that shortcut, so properties left null in sc keep their current values in the file.
        /// </summary>
        private void UpdateLinkFile(bool DontPerform, PsfShortcut sc)
        {
            Action cc = new Action()
            {
                ActionType = ActionTypes.FileModified,
                SourceFile = sc.FullName,
                DestinationFile = sc.FullName
            };
            if (!DontPerform)
            {
                try
                {
                    WshShell wsh = new WshShell();
                    IWshRuntimeLibrary.IWshShortcut sh = (IWshRuntimeLibrary.IWshShortcut) wsh.CreateShortcut(sc.FullName);
                    if (sh != null)
                    {
                        if (sc.Arguments != null)
                            sh.Arguments = sc.Arguments;
                        if (sc.Description != null)
                            sh.Description = sc.Description;
                        if (sc.Hotkey != null)
                            sh.Hotkey = sc.Hotkey;
                        if (sc.IconLocation != null)
                            sh.IconLocation = sc.IconLocation;
                        if (sc.TargetPath != null)
                            sh.TargetPath = sc.TargetPath;
                        sh.WindowStyle = sc.WindowStyle;
                        if (sc.WorkingDirectory != null)
                            sh.WorkingDirectory = sc.WorkingDirectory;
                        sh.Save();
                        cc.ActionResult = ActionResults.OK;
                    }
                    else
                    {
                        cc.ActionResult = ActionResults.Error;
                        cc.Notes = "Unable to create link.";
                    }
                }
                catch (Exception go)
                {
                    Debug.WriteLine("PsfTooling: UpdateLinkFile: " + go.Message);
                    cc.ActionResult = ActionResults.Error;
                    cc.Notes = go.Message;
                }
            }
            Action same = FindSameAction(cc);
            if (same != null)
            {
                UC_ActionsInstance.ActionList.Remove(same);
                UC_ActionsInstance.ActionList.Insert(0, cc);

            }
            else {
                UC_ActionsInstance.ActionList.Add(cc);
            }

        }

        /// <summary>
        /// A file that does not exist is not an error: the result is OK whether or not anything was
        /// deleted. DestinationFile is a fixed note, so repeats are matched by type and SourceFile
        /// alone.
        /// </summary>
        private void RemoveLinkFile(bool DontPerform, PsfShortcut sc)
        {
            Action cc = new Action()
            {
                ActionType = ActionTypes.FileRemoved,
                SourceFile = sc.FullName,
                DestinationFile = "Not Applicable"
            };
           if (!DontPerform)
            {
                try
                {
                    FileInfo sf = new FileInfo(sc.FullName);
                    if (sf.Exists)
                        sf.Delete();
                    cc.ActionResult = ActionResults.OK;
                }
                catch (Exception go)
                {
                    Debug.WriteLine("PsfTooling: RemoveLinkFile: " + go.Message);
                    cc.ActionResult = ActionResults.Error;
                    cc.Notes = go.Message;
                }
            }
            Action same = FindSameAction(cc);
            if (same != null)
            {
                UC_ActionsInstance.ActionList.Remove(same);
                UC_ActionsInstance.ActionList.Insert(0, cc);

            }
            else
            {
                UC_ActionsInstance.ActionList.Add(cc);
            }
        }
        
        /// <summary>
        /// Rewrites shell verb commands in the 64-bit registry view of HKLM or HKCU, chosen by
        /// fta.IsHKLM. First it handles the verbs under Software\Classes\&lt;DottedExt&gt;\Shell,
        /// then those under each OpenWithProgId ProgID's own key. Each verb becomes one FtaModified
        /// action whose SourceFile and DestinationFile hold the verb key followed by the old and
        /// the new command. A null fta adds nothing.
        /// </summary>
        private void UpdateFTA(bool DontPerform, Psf_FTA fta)        
        {
            if (fta != null)
            {
                System.Diagnostics.Debug.WriteLine("UpdateFTA:"+fta.DottedExt);
                if (fta.Shell != null && fta.Shell.Verbs != null)
                {
                    foreach (PsfShellVerb ver in fta.Shell.Verbs)
                    {
                        try
                        {
                            Action cc = new Action()
                            {
                                ActionType = ActionTypes.FtaModified,

                            };
                            // For example, Key "open" with a replacement command R gives
                            // DestinationFile "open R". These strings are also what FindSameAction
                            // matches repeats on.
                            string pre = ver.Key + " ";
                            cc.SourceFile = pre + ver.CommandWithQuotesIfNeeded;
                            cc.DestinationFile = pre + ver.ReplacementCommandWithQuotesIfNeeded;
                            if (!DontPerform)
                            {
                                RegistryKey regkey;
                                if (fta.IsHKLM)
                                    regkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                                else
                                    regkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                                try
                                {
                                    // root
                                    using RegistryKey subkey = regkey.OpenSubKey(@"Software\Classes\"  + fta.DottedExt +@"\Shell\" + ver.Name + @"\command", true);
                                    if (subkey != null)
                                    {
                                        try
                                        {

                                            string StubExename = ver.ReplacementCommandWithQuotesIfNeeded;
                                            // The registry value gets the arguments appended,
                                            // while DestinationFile does not. With R and Arguments
                                            // "%1", the default value becomes "R %1".
                                            if (ver.Arguments!=null && ver.Arguments.Length > 0)
                                                StubExename = StubExename + " " + ver.Arguments;
                                            // The empty name sets the key's default value, which
                                            // is where the shell reads a verb's command line from.
                                            subkey.SetValue("", StubExename);
                                            cc.ActionResult = ActionResults.OK;
                                        }
                                        catch (Exception gi)
                                        {
                                            Debug.WriteLine("PsfTooling: UpdateFTA:Registry error: " + gi.Message);
                                            cc.ActionResult = ActionResults.Error;
                                            cc.Notes = "Registry error: "+ @"Software\Classes\" + fta.DottedExt + @"\Shell\" + ver.Name + @"\command" + "\n" + gi.Message;
                                            // Each failing verb shows its own message box in
                                            // addition to recording the error in Notes.
                                            MessageBox.Show(cc.Notes, "PsfTooling UpdateFTA", MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                    }
                                    else
                                    {
                                        Debug.WriteLine("PsfTooling: UpdateFTA Key not found");
                                        cc.ActionResult = ActionResults.Error;
                                        cc.Notes = "Key not found: " + @"Software\Classes\" + fta.DottedExt + @"\Shell\" + ver.Name + @"\command";
                                        
                                        MessageBox.Show(cc.Notes, "PsfTooling UpdateFTA", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }
                                catch (Exception gy)
                                {
                                    Debug.WriteLine("PsfTooling: UpdateFTA key error: " + gy.Message);
                                    cc.ActionResult = ActionResults.Error;
                                    cc.Notes = "Registry Key error: " +@"Software\Classes\" + fta.DottedExt + @"\Shell\" + ver.Name + @"\command" + "\n" + gy.Message;
                                    MessageBox.Show(cc.Notes, "PsfTooling UpdateFTA", MessageBoxButton.OK, MessageBoxImage.Error);

                                }

                            }

                            // The merge runs in preview and after a recorded failure alike, so
                            // failed verbs appear in the list too.
                            Action same = FindSameAction(cc);
                            if (same != null)
                            {
                                UC_ActionsInstance.ActionList.Remove(same);
                                UC_ActionsInstance.ActionList.Insert(0, cc);

                            }
                            else
                            {
                                UC_ActionsInstance.ActionList.Add(cc);
                            }
                            
                        }
                        catch (Exception go)
                        {
                            // An exception that the inner handlers do not catch lands here, and
                            // that verb then gets no action entry.
                            MessageBox.Show(go.Message, "PsfTooling UpdateFTA", MessageBoxButton.OK, MessageBoxImage.Error);
                            
                        }
                    }
                }
                // The hive still follows fta.IsHKLM rather than the ProgID. ImplementFixes builds
                // each wrapping FTA from the ProgID's own IsHklm, so the two agree there.
                if (fta.OpenWithProgId != null && fta.OpenWithProgId.Count >0)
                {
                    foreach (PsfProgID pref in fta.OpenWithProgId)
                    {
                        if (pref.Shell != null)
                        {
                            foreach (PsfShellVerb ver in pref.Shell.Verbs)
                            {
                                Action cc = new Action()
                                {
                                    ActionType = ActionTypes.FtaModified,
                                  
                                };
                                string pre = ver.Key + " ";
                                cc.SourceFile = pre+  ver.CommandWithQuotesIfNeeded;
                                cc.DestinationFile = pre + ver.ReplacementCommandWithQuotesIfNeeded;
                                if (!DontPerform)
                                {
                                    try
                                    {
                                        RegistryKey regkey;
                                        if (fta.IsHKLM)
                                            regkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                                        else
                                            regkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                                        try
                                        {
                                            // affects root configurations
                                            using RegistryKey subkey = regkey.OpenSubKey(@"Software\Classes\" + pref.Name + @"\Shell\" + ver.Name + @"\command", true);
                                            if (subkey != null)
                                            {
                                                try
                                                {
                                                    string StubExename =  ver.ReplacementCommandWithQuotesIfNeeded;
                                                    if (ver.Arguments != null && ver.Arguments.Length > 0)
                                                        StubExename = StubExename + " " + ver.Arguments;
                                                    subkey.SetValue("", StubExename);
                                                    cc.ActionResult = ActionResults.OK;
                                                    
                                                }
                                                catch (Exception gi) {
                                                    Debug.WriteLine("PsfTooling: UpdateFTA Error: " + gi.Message);
                                                    cc.ActionResult = ActionResults.Error;
                                                    cc.Notes = "ProdId err: "+@"Software\Classes\" + pref.Name + @"\Shell\" + ver.Name + @"\command" + "\n" + gi.Message;
                                                    MessageBox.Show(cc.Notes, "UpdateFTA Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                                }
                                            }
                                            else
                                            {
                                                Debug.WriteLine("PsfTooling: UpdateFTA Error");
                                                cc.ActionResult = ActionResults.Error;
                                                // A key that does not exist is recorded as Error,
                                                // although its message box uses the warning icon.
                                                cc.Notes = "ProdId wrn "+@"Software\Classes\" + pref.Name + @"\Shell\" + ver.Name + @"\command" + "\nKey not present";
                                                MessageBox.Show(cc.Notes, "UpdateFTA Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        catch (Exception gi) {
                                            Debug.WriteLine("PsfTooling: UpdateFTA Error: " + gi.Message);
                                            cc.ActionResult = ActionResults.Error;
                                            cc.Notes = "ProdId " + @"Software\Classes\" + pref.Name + @"\Shell\" + ver.Name + @"\command" + "\n" + gi.Message;
                                            MessageBox.Show(cc.Notes, "UpdateFTA Error", MessageBoxButton.OK, MessageBoxImage.Error);

                                        }

                                    }
                                    catch (Exception gi) {
                                        // This outermost handler also covers opening the base key.
                                        cc.ActionResult = ActionResults.Error;
                                        cc.Notes = "Root " + @"Software\Classes\" + pref.Name + @"\Shell\" + ver.Name + @"\command" + "\n" + gi.Message;
                                        MessageBox.Show(cc.Notes, "UpdateFTA Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                     }

                                }
                                Action same = FindSameAction(cc);
                                if (same != null)
                                {
                                    UC_ActionsInstance.ActionList.Remove(same);
                                    UC_ActionsInstance.ActionList.Insert(0, cc);

                                }
                                else
                                {
                                    UC_ActionsInstance.ActionList.Add(cc);
                                }

                            }

                            
                        }
                    }

                }

            }

        }
 
	}
}
