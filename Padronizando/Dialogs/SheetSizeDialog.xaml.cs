/*
 * Lets the user pick a sheet size from five radio buttons and, after OK, exposes the matching
 * template file name through SelectedSheet.
 */
using System.Windows;

namespace Padronizando.Dialogs
{
    public partial class SheetSizeDialog : Window
    {
        public string SelectedSheet { get; private set; }

        public SheetSizeDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no button checked the choice falls back to A0. On Cancel, SelectedSheet stays
            // null.
            if (rbA0.IsChecked == true) SelectedSheet = "A0.dwg";
            else if (rbA1.IsChecked == true) SelectedSheet = "A1.dwg";
            else if (rbA2.IsChecked == true) SelectedSheet = "A2.dwg";
            else if (rbA3.IsChecked == true) SelectedSheet = "A3.dwg";
            else if (rbA4.IsChecked == true) SelectedSheet = "A4.dwg";
            else SelectedSheet = "A0.dwg";

            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
