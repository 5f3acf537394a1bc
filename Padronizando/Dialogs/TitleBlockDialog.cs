/*
 * Offers a choice between two title-block drawing file names. The caller should read
 * SelectedTitleBlock only when ShowDialog returns true.
 */
using System.Windows;

namespace Padronizando.Dialogs
{
    public partial class TitleBlockDialog : Window
    {
        public string SelectedTitleBlock { get; private set; }

        public TitleBlockDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than rbGrande being checked, including no selection, picks the small
            // title block.
            SelectedTitleBlock = rbGrande.IsChecked == true ? "carimboGrande.dwg" : "carimboPequeno.dwg";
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
