/*
 * WPF window whose code only loads its XAML layout and closes when its close button is clicked.
 */
using System.Windows;
using Microsoft.Win32;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Logique d'interaction pour SuggestionBoxWindow.xaml
    /// </summary>
    public partial class SuggestionBoxWindow : Window
    {
        public SuggestionBoxWindow()
        {
            // Any content or behaviour other than closing comes from the XAML that loads here.
            InitializeComponent();
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
