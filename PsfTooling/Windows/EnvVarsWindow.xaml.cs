/*
 * Shows a Psf_EnvVar list in a dialog: the constructor hands the list to the EnvVarsDetail
 * control, and the close button dismisses the window.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for EnvVarsWindow.xaml
    /// </summary>
    public partial class EnvVarsWindow : Window
    {
        public EnvVarsWindow(List<Psf_EnvVar> list)
        {
            InitializeComponent();
            // EnvVarsDetail exists only after InitializeComponent has run.
            EnvVarsDetail.SetupData(list);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
