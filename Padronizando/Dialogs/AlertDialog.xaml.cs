/*
 * Shows a message with a subtitle that defaults to "Aviso" and returns a true dialog result when
 * OK is clicked.
 */
using System.Windows;

namespace Padronizando.Dialogs {
    public partial class AlertDialog : Window {
        public AlertDialog(string message, string subtitle = "Aviso") {
            InitializeComponent();
            txtMessage.Text = message;
            txtSubtitle.Text = subtitle;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }
    }
}
