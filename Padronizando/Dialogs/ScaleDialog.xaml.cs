/*
 * Edits the drawing scale and the text height held in GlobalState, starting from their current
 * values or from "1000" and "2". While the auto-height box is checked, the height field is
 * disabled and recomputed from the scale on every scale edit. OK writes the texts back only if the
 * scale is a positive integer; Cancel leaves GlobalState untouched.
 */
using System.Windows;
using Padronizando.Core;
using Padronizando.Helpers;

namespace Padronizando.Dialogs
{
    public partial class ScaleDialog : Window
    {
        public string Escala { get; set; }
        public string HText { get; set; }
        public bool FlagHText { get; set; }

        public ScaleDialog()
        {
            InitializeComponent();
            DataContext = this;
            Escala = GlobalState.Escala ?? "1000";
            HText = GlobalState.HText ?? "2";
            FlagHText = GlobalState.FlagHText;
        }

        private void TxtEscala_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The null check guards against TextChanged running before chkFlagHText has been
            // assigned.
            if (chkFlagHText != null && chkFlagHText.IsChecked == true)
                UpdateHTextFromEscala();
        }

        private void ChkFlagHText_Changed(object sender, RoutedEventArgs e)
        {
            if (chkFlagHText.IsChecked == true)
            {
                txtHText.IsEnabled = false;
                // Recomputes the height immediately, so checking the box takes effect without
                // another scale edit.
                UpdateHTextFromEscala();
            }
            else
            {
                txtHText.IsEnabled = true;
            }
        }

        private void UpdateHTextFromEscala()
        {
            // The scale is divided by 500, with 1000 passed to ToInt as its fallback. For example,
            // "1000" gives 2, shown as "2", and "750" gives 1.5, shown with "G" in the current
            // culture, so the decimal separator may be a comma.
            double h = FormatHelper.ToInt(txtEscala.Text, 1000) / 500.0;
            txtHText.Text = (h == (int)h) ? h.ToString("F0") : h.ToString("G");
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // A scale of zero or below is rejected and the window stays open.
            if (FormatHelper.ValidateInt(txtEscala.Text, 0) <= 0)
            {
                MessageBox.Show("Valor inválido para escala!", "PADRONIZANDO",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The text is stored as typed, not as a parsed number.
            GlobalState.Escala = txtEscala.Text;
            GlobalState.HText = txtHText.Text;
            GlobalState.FlagHText = chkFlagHText.IsChecked == true;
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
