/*
 * Collects the KML line width and UTM zone before an export, prefilled from GlobalState with
 * fallbacks of "2" and zone 22. OK checks both inputs first. Only when both pass are they written
 * to GlobalState and the zone exposed through Fuso; otherwise the dialog stays open with nothing
 * saved.
 */
using System.Windows;
using Padronizando.Core;
using Padronizando.Helpers;

namespace Padronizando.Dialogs {
    public partial class KmlExportDialog : Window {
        public string LineWidth { get; set; }
        public string FusoUtm { get; set; }

        /// <summary>
        /// Set only by a valid OK, so after Cancel it keeps the int default of 0.
        /// </summary>
        public int Fuso { get; private set; }

        public KmlExportDialog() {
            InitializeComponent();
            DataContext = this;
            LineWidth = GlobalState.KmlLineWidth ?? "2";
            FusoUtm = GlobalState.Fuso > 0 ? GlobalState.Fuso.ToString() : "22";
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e) {
            if (FormatHelper.ValidateReal(txtLineWidth.Text, 0) <= 0) {
                MessageHelper.Alert("Valor inválido para espessura!");
                return;
            }

            if (!int.TryParse(txtFuso.Text.Trim(), out int fuso) || fuso < 1 || fuso > 60) {
                MessageHelper.Alert("Fuso UTM inválido! Deve ser entre 1 e 60.");
                return;
            }

            GlobalState.KmlLineWidth = txtLineWidth.Text;
            // The zone is kept in GlobalState like the line width, so the next export offers it.
            GlobalState.Fuso = fuso;
            Fuso = fuso;
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
