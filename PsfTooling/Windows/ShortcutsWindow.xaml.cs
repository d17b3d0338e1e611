/*
 * WPF window that gives its ScDetail control two lists, the shortcut names and the PsfShortcuts
 * entries, and closes on its button.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    public partial class ShortcutsWindow : Window
    {
        public ShortcutsWindow(List<string> shortcutnames, List<PsfShortcuts> psfshortcutslist)
        {
            InitializeComponent();
            // The names are passed first, then the entries, and the window does not inspect either
            // list itself.
            this.ScDetail.SetupData(shortcutnames, psfshortcutslist);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
