/*
 * Edits the spacing stored in GlobalState.EspacoTalude, which defaults to "1". OK saves the text
 * only if it validates as a positive real; otherwise it alerts and keeps the window open.
 */
using System.Windows;
using Padronizando.Core;
using Padronizando.Helpers;

namespace Padronizando.Dialogs
{
    public partial class SlopeDialog : Window
    {
        public string Espacamento { get; set; }

        public SlopeDialog()
        {
            InitializeComponent();
            DataContext = this;
            Espacamento = GlobalState.EspacoTalude ?? "1";
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // A spacing of zero or below is rejected.
            if (FormatHelper.ValidateReal(txtEspaco.Text, 0.0) <= 0.0)
            {
                MessageHelper.Alert("Valor inválido para espaçamento!");
                return;
            }
            // The text is saved as typed.
            GlobalState.EspacoTalude = txtEspaco.Text;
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
