/*
 * WPF window that passes its Psf_RegisteredApplicationURL list to RAURLsDetail and closes on a
 * button click.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for RaURLsWindow.xaml
    /// </summary>
    public partial class RaURLsWindow : Window
    {
        public RaURLsWindow(List<Psf_RegisteredApplicationURL> list)
        {
            InitializeComponent();
            this.RAURLsDetail.SetupData(list);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing sets no DialogResult, so the window hands no result back to the code that
            // opened it.
            this.Close();
        }
    }
}
