/*
 * Applies the shortcut edits from the shortcuts page to the loaded package configuration, then
 * refreshes the pages and runs the fix step. The click handler disables its button and shows a
 * wait cursor. It passes the page's list to ApplyShortcuts, refreshes the view, copies config's
 * updated text into the JSON page, then calls ImplementFixes(true) and shows the action overlay.
 * ApplyShortcuts marks each entry as processed, so a later click skips entries already handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void Button_Click_ApplyShortcuts(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            (sender as System.Windows.Controls.Button).IsEnabled = false;
            Debug.WriteLine("PsfTooling: Start ApplyShortcuts");
            ApplyShortcuts(UC_ShortcutsInstance.PsfShortcutsList);
            UC_ShortcutsInstance.ViewRefresh();
            // The JSON page holds the text that Execute writes, so it takes the applied shortcuts.
            if (config != null)
                UC_JsonConfigInstance.jcfile.Text = config.GetUpdatedFormat;

            // Errors from ImplementFixes are shown in a message box instead of ending the handler,
            // so the overlay is still shown and the button and cursor are still restored.
            try
            {
                ImplementFixes(true);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in Shortcut Implmentation setup: " + ex.Message);
                MessageBox.Show(ex.Message, "Error in Shortcut Implmentation setup", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
            HideOverlays();
            UC_ActionOverlay.Visibility = Visibility.Visible;
            Debug.WriteLine("PsfTooling: End ApplyShortcuts");
            // Blocks the UI thread for 500 ms before the button is re-enabled and the cursor is
            // cleared.
            Thread.Sleep(500);
            (sender as System.Windows.Controls.Button).IsEnabled = true;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// If config is null, nothing is applied and no entry is marked processed. EnvVarlist is
        /// passed unchanged to every ApplyConfigShortcut call.
        /// </summary>
        private void ApplyShortcuts(List<PsfShortcuts> PsfShortcutsList, List<Psf_EnvVar> EnvVarlist = null)
        {
            try
            {
                if (config != null)
                {
                    //config is the PsfJson class of packaged PSF app being worked on.
                    config.SetEnableReportError = true;
                    foreach (PsfShortcuts psfShortcut in PsfShortcutsList)
                    {
                        // When both Modified and Added are set with Existing, Modified wins. An
                        // entry with only Existing, or with none of the three, gets no apply call.
                        if (!psfShortcut.IsProcessedIntoActionList)
                        {
                            if ((psfShortcut.Existing != null) && (psfShortcut.Modified != null))
                            {
                                Debug.WriteLine("PsfTooling:       ApplyConfigShortcut Modify Exist/Modify.");
                                ApplyConfigShortcut(psfShortcut, psfShortcut.Modified, psfShortcut.PsfUltimateTarget, EnvVarlist);
                            }
                            else if ((psfShortcut.Existing != null) && (psfShortcut.Added != null))
                            {
                                Debug.WriteLine("PsfTooling:       ApplyConfigShortcut Modify Exist/Added.");
                                ApplyConfigShortcut(psfShortcut, psfShortcut.Added, psfShortcut.PsfUltimateTarget, EnvVarlist);
                            }
                            else if ((psfShortcut.Added != null) && (psfShortcut.Existing == null))
                            {
                                Debug.WriteLine("PsfTooling:       ApplyConfigShortcut Modify Added.");
                                ApplyConfigShortcut(psfShortcut, psfShortcut.Added, psfShortcut.PsfUltimateTarget, EnvVarlist);
                            }
                        }

                        // Entries are marked even when no branch ran. If ApplyConfigShortcut
                        // throws, the loop stops, later entries stay unmarked, and the catch below
                        // reports the error.
                        if (!psfShortcut.IsProcessedIntoActionList)
                        {
                            psfShortcut.IsProcessedIntoActionList = true;
                        }
                    }

                    Debug.WriteLine("PsfTooling ApplyShortcuts end.");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error in applying Shortcut processing to list", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
