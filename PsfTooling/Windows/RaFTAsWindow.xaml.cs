/*
 * WPF window that hands its Psf_RegisteredApplicationFTA list to the RAFTAsDetail control and
 * closes when its button is clicked.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for RaFTAsWindow.xaml
    /// </summary>
    public partial class RaFTAsWindow : Window
    {
        public RaFTAsWindow(List<Psf_RegisteredApplicationFTA> list)
        {
            InitializeComponent();
            // The list goes straight to the control, and the window keeps no reference to it.
            this.RAFTAsDetail.SetupData(list);
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
