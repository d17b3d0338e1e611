/*
 * WPF window that shows the given PsfProgID list through its ProgIdsDetail control and is closed
 * by its button.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    public partial class ProgIDsWindow : Window
    {
        public ProgIDsWindow(List<PsfProgID> psfprogidslist)
        {
            InitializeComponent();
            // This runs after InitializeComponent, because ProgIdsDetail exists only once the XAML
            // has loaded.
            this.ProgIdsDetail.SetupData(psfprogidslist);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
