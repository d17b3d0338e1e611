/*
 * Lets the user pick a folder and writes the chosen path into DefRedirBase.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UCForOptions.xaml
    /// </summary>
    public partial class UCForOptions : System.Windows.Controls.UserControl
    {
        public UCForOptions()
        {
            InitializeComponent();
        }

        private void Button_Browse(object sender, RoutedEventArgs e)
        {
            // The new-folder button is hidden, so folders can't be created from this dialog.
            FolderBrowserDialog dlgfolder = new FolderBrowserDialog
            {
                Description = "Select a default folder for redirection.",
                ShowNewFolderButton = false,
            };

            // The dialog opens at the path already typed in DefRedirBase; when the box is empty,
            // it starts from the computer root.
            if (DefRedirBase.Text.Length > 0)
            {
                dlgfolder.SelectedPath = DefRedirBase.Text;
            }
            else
            {
                dlgfolder.RootFolder = Environment.SpecialFolder.MyComputer;
            }
            DialogResult dr = dlgfolder.ShowDialog();
            // Cancelling the dialog leaves the existing text unchanged.
            if (dr == DialogResult.OK)
                DefRedirBase.Text = dlgfolder.SelectedPath;
        }
    }
}
