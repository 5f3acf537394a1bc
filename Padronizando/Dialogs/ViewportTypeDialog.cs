/*
 * Asks which viewport shape to use and returns a code from 1 to 3 in SelectedType. The caller
 * should read it only after ShowDialog returns true.
 */
using System.Windows;

namespace Padronizando.Dialogs
{
    public partial class ViewportTypeDialog : Window
    {
        public int SelectedType { get; private set; } // 1=Rect, 2=Poligono, 3=Objeto

        public ViewportTypeDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // If no radio button is checked, the result falls back to 1, the same as the
            // rectangular choice.
            if (rbRetangular.IsChecked == true) SelectedType = 1;
            else if (rbPoligono.IsChecked == true) SelectedType = 2;
            else if (rbObjeto.IsChecked == true) SelectedType = 3;
            else SelectedType = 1;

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
