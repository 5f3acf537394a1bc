/*
 * Yes/no confirmation window: OK sets DialogResult to true, Cancel sets it to false, and it holds
 * no other state.
 */
using System.Windows;

namespace Padronizando.Dialogs
{
    public partial class UninstallDialog : Window
    {
        public UninstallDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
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
