/*
 * Collects a set of output flags, a vertex prefix, a starting number and a label mode, and exposes
 * them as read-only properties after OK. Only the area name is written back to GlobalState; the
 * caller reads everything else from the dialog instance.
 */
using System.Windows;
using Padronizando.Core;
using Padronizando.Helpers;

namespace Padronizando.Dialogs
{
    public partial class TableOptionsDialog : Window
    {
        public string NomeArea { get; set; }
        public bool DoVertices { get; private set; }
        public bool DoTabela { get; private set; }
        public bool DoConfrontantes { get; private set; }
        public bool DoMemorial { get; private set; }
        public bool DoExportWord { get; private set; }
        public bool DoCartas { get; private set; }

        public string Prefixo { get; private set; }
        public int NumInicial { get; private set; }
        public int VertLabelMode { get; private set; }

        public TableOptionsDialog()
        {
            InitializeComponent();
            DataContext = this;
            NomeArea = GlobalState.NomeArea ?? "";
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The area name is saved whatever options are checked.
            GlobalState.NomeArea = txtNomeArea.Text;
            DoVertices = chkVertices.IsChecked == true;
            DoTabela = chkTabela.IsChecked == true;
            DoConfrontantes = chkConfrontantes.IsChecked == true;
            DoMemorial = chkMemorial.IsChecked == true;
            DoExportWord = chkExportWord.IsChecked == true;
            DoCartas = chkCartas.IsChecked == true;

            Prefixo = txtPrefixo.Text ?? "V";
            // Text that is not an integer gives 1. Zero and negative numbers are accepted
            // unchanged.
            NumInicial = int.TryParse(txtNumInicial.Text, out int ni) ? ni : 1;

            // Mode 1 is azimuth and 2 is both. Any other state, including no selection, gives 0.
            if (rbAzimute.IsChecked == true) VertLabelMode = 1;
            else if (rbAmbos.IsChecked == true) VertLabelMode = 2;
            else VertLabelMode = 0;

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// After Cancel the properties keep their defaults: false, 0 and null.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
