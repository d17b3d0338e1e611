/*
 * WPF window that passes its Psf_FTA list to the FTAsDetail control and closes when its button is
 * clicked.
 */
using System.Collections.Generic;
using System.Windows;
using PsfTooling.Properties;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for FTAsWindow.xaml
    /// </summary>
    public partial class FTAsWindow : Window
    {
        public FTAsWindow(List<Psf_FTA> psfftaslist)
        {
            InitializeComponent();
            // InitializeComponent must come first, because it creates FTAsDetail from the XAML.
            this.FTAsDetail.SetupData(psfftaslist);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
