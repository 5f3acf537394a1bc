using System.Windows;
using Padronizando.Core;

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
            // NomeArea is set after DataContext with no change notification, so the bound text box
            // only shows it if the binding reads it after the constructor finishes; a null shared
            // name becomes an empty string.
            NomeArea = GlobalState.NomeArea ?? "";
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The area name is written back to shared state only on OK; Cancel leaves
            // GlobalState.NomeArea unchanged.
            GlobalState.NomeArea = txtNomeArea.Text;
            DoVertices = chkVertices.IsChecked ?? false;
            DoTabela = chkTabela.IsChecked ?? false;
            DoConfrontantes = chkConfrontantes.IsChecked ?? false;
            DoMemorial = chkMemorial.IsChecked ?? false;
            DoExportWord = chkExportWord.IsChecked ?? false;
            DoCartas = chkCartas.IsChecked ?? false;
            Prefixo = txtPrefixo.Text ?? "V";
            // An empty or non-numeric start number falls back to 1; negative values parse and pass
            // through unchanged.
            NumInicial = int.TryParse(txtNumInicial.Text, out int n) ? n : 1;
            // 0 = distance, 1 = azimuth, 2 = both; with no radio button checked the mode is 0.
            VertLabelMode = rbAzimute.IsChecked == true ? 1
                          : rbAmbos.IsChecked == true    ? 2
                          : 0;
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
