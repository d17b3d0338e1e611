/*
 * Shows a PsfExe list in a dialog: the constructor hands the list to the ExDetail control, and the
 * close button dismisses the window.
 */
using PsfTooling.UserControlComponents;
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for ExecutablesWindow.xaml
    /// </summary>
    public partial class ExecutablesWindow : Window
    {
        public ExecutablesWindow(List<PsfExe>psfexeslist)
        {
            InitializeComponent();
            // ExDetail is created by InitializeComponent, so this call must come after it.
            ExDetail.SetupData(psfexeslist);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
