/*
 * Shows a Psf_ClassesApplication list in a dialog: the constructor hands the list to the
 * ClassesDetail control, and the close button dismisses the window.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for ClassesWindow.xaml
    /// </summary>
    public partial class ClassesWindow : Window
    {
        public ClassesWindow(List<Psf_ClassesApplication> list)
        {
            InitializeComponent();
            // ClassesDetail exists only after InitializeComponent has run.
            ClassesDetail.SetupData(list);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
