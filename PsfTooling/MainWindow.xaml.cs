/*
 * Drives the Everything tab from the main window: a pre-scan that runs and then writes its
 * results, and an apply pass that feeds each category of findings held by the Everything control
 * (shortcuts, executables, FTAs, ProgIDs, registered apps, URLs, classes) into the configuration.
 * Most apply steps also receive that control's Psf_EnvVarsList. After applying, the JSON config
 * editor is refreshed from the config, fixes are implemented and the action overlay is shown.
 * Executing actions reruns ImplementFixes with false, and closing actions empties the action list
 * and shows the overlay again.
 */
namespace PsfTooling
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        ///  Run the scanner aspect of the Everything tab.
        /// </summary>
        private void MenuItem_Run_PreScan(object sender, RoutedEventArgs e)
        {
            // A failure in the scan or the write is shown in an error box, and the completion box
            // only appears when both calls succeed.
            try
            {
                // The scan runs before the write so the write has results to save; if the scan
                // throws, the write is skipped and only the error box appears.
                this.UC_EverythingInstance.Run_PreScanInUIE();
                this.UC_EverythingInstance.Write_PreScan();
                _ = MessageBox.Show("Pre-scan is complete. Shut down PsfTooling and take your VM snapshot.", "PsfTooling");
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in PreScan", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// HaveRunEverything is set before any step, so it stays true even if every later step
        /// fails. The wait cursor and the disabled button last for the whole handler, which runs on
        /// the UI thread.
        /// </summary>
        private void Button_Click_ApplyEverythingToActions(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            (sender as System.Windows.Controls.Button).IsEnabled = false;
            System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyEverythingToActions");
            this.HaveRunEverything = true;

            // Each category has its own try/catch, so a failure shows its error box and the next
            // category still runs, leaving the config partly applied.
            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyShortcuts");
                this.ApplyShortcuts(this.UC_EverythingInstance.PsfShortcutsList, this.UC_EverythingInstance.Psf_EnvVarsList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in ShortcutProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyExecutables");
                this.ApplyExecutables(this.UC_EverythingInstance.PsfExesList, this.UC_EverythingInstance.Psf_EnvVarsList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in ExecutableProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyFTAs");
                this.ApplyFTAs(this.UC_EverythingInstance.PsfFtasList, this.UC_EverythingInstance.Psf_EnvVarsList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in FTAProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyProgIDs");
                this.ApplyProgIDs(this.UC_EverythingInstance.PsfProgIdsList, this.UC_EverythingInstance.Psf_EnvVarsList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in ProgIDProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyRegisteredApps");
                // Unlike the other apply steps, registered apps get no environment variable list.
                this.ApplyRegisteredApps(this.UC_EverythingInstance.Psf_RegisteredApplicationFTAList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in RegisteredAppProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyUrls");
                this.ApplyUrls(this.UC_EverythingInstance.Psf_RegisteredApplicationURLsList, this.UC_EverythingInstance.Psf_EnvVarsList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in URLProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ApplyClassesApplications");
                this.ApplyClassesApplications(this.UC_EverythingInstance.Psf_ClassesApplicationList, this.UC_EverythingInstance.Psf_EnvVarsList);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in ClassesProcessing", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                // The editor text is replaced with config.GetUpdatedFormat only after all apply
                // steps, so it reflects whatever they added. UpdateLayout forces an immediate
                // layout pass on the text box.
                this.UC_JsonConfigInstance.jcfile.Text = this.config.GetUpdatedFormat;
                this.UC_JsonConfigInstance.jcfile.UpdateLayout();
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in Json formation", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The Everything view refresh runs after the JSON update and before ImplementFixes,
            // outside any try block.
            this.UC_EverythingInstance.ViewRefresh();
            // Runs ImplementFixes with true here and with false from Button_Click_ExecuteActions.
            // Any exception is shown in an error box, and the action overlay is still shown.
            try
            {
                System.Diagnostics.Debug.WriteLine("PsfTooling:       ImplementFixes");
                this.ImplementFixes(true);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in ImplementFixes", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The action overlay is made visible after HideOverlays, so HideOverlays cannot undo
            // it.
            this.HideOverlays();
            this.UC_ActionOverlay.Visibility = Visibility.Visible;
            System.Diagnostics.Debug.WriteLine("PsfTooling: End ApplyEverything");
            // The sleep blocks the UI thread for 500 ms, which keeps the wait cursor and the
            // disabled button in place that much longer before they are restored.
            System.Threading.Thread.Sleep(500);
            (sender as System.Windows.Controls.Button).IsEnabled = true;
            // Setting OverrideCursor to null hands the cursor back to each element's own setting.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// An exception from ImplementFixes is shown in an error box; the overlay is still shown and
        /// the button and cursor are restored.
        /// </summary>
        private void Button_Click_ExecuteActions(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            (sender as System.Windows.Controls.Button).IsEnabled = false;
            System.Diagnostics.Debug.WriteLine("PsfTooling: Start ExecuteActions");
            // Only ImplementFixes runs here, with false. HaveRunEverything and the JSON editor are
            // left untouched.
            try
            {
                this.ImplementFixes(false);
            }
            catch (System.Exception eX)
            {
                System.Windows.MessageBox.Show(eX.Message, "Error in ImplementFixes", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            this.HideOverlays();
            this.UC_ActionOverlay.Visibility = Visibility.Visible;
            System.Diagnostics.Debug.WriteLine("PsfTooling: End ExecuteActions");
            (sender as System.Windows.Controls.Button).IsEnabled = true;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Empties the action list and calls Items.Refresh so ActionsView re-reads its now-empty
        /// items, then shows the action overlay again in the same order as the other handlers.
        /// </summary>
        private void Button_Click_CloseActions(object sender, RoutedEventArgs e)
        {
            this.UC_ActionsInstance.ActionList.Clear();
            this.UC_ActionsInstance.ActionsView.Items.Refresh();
            this.HideOverlays();
            this.UC_ActionOverlay.Visibility = Visibility.Visible;
        }
    }
}
