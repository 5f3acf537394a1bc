/*
 * Edits the grid settings kept in GlobalState: the NE/XY choice, the interval text and whether the
 * interval follows the scale. The constructor loads them and the checkbox handler recomputes the
 * interval. Only OK writes back, and Cancel leaves GlobalState untouched.
 */
using System.Windows;
using Padronizando.Core;
using Padronizando.Helpers;

namespace Padronizando.Dialogs {
    public partial class GridDialog : Window {
        public string Intervalo { get; set; }
        public bool FlagIntMalha { get; set; }

        public GridDialog() {
            InitializeComponent();
            DataContext = this;
            FlagIntMalha = GlobalState.FlagIntMalha;
            // With the flag set, the stored interval is ignored and the integer scale divided by
            // ten is shown. Integer division makes 2500 give 250 and 1005 give 100.
            Intervalo = GlobalState.FlagIntMalha
                ? (FormatHelper.ToInt(GlobalState.Escala, 1000) / 10).ToString()
                : GlobalState.IntMalha ?? (FormatHelper.ToInt(GlobalState.Escala, 1000) / 10).ToString();
            rbNE.IsChecked = GlobalState.NeXy == 1;
            rbXY.IsChecked = GlobalState.NeXy == 2;
        }

        private void ChkFlag_Changed(object sender, RoutedEventArgs e) {
            if (chkFlag.IsChecked == true) {
                var escala = FormatHelper.ToInt(GlobalState.Escala, 1000);
                txtIntervalo.Text = (escala / 10).ToString();
                txtIntervalo.IsEnabled = false;
            } else {
                txtIntervalo.IsEnabled = true;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e) {
            // Anything other than NE checked, including neither button checked, is saved as 2.
            GlobalState.NeXy = rbNE.IsChecked == true ? 1 : 2;
            GlobalState.IntMalha = txtIntervalo.Text;
            GlobalState.FlagIntMalha = chkFlag.IsChecked == true;

            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
