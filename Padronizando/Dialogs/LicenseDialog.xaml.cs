/*
 * Runs the license-check window. On construction it binds the window to its own properties, fills
 * default plan cards, reads the stored e-mail and verifies the license at once. Each verification
 * or transfer calls LicenseService. AplicarDadosPlugin then overwrites the plans, the support and
 * download links and the update banner from the result. HandleResult then sets
 * GlobalState.Licenca, the status text and colour, and whether the plan panel or the transfer
 * button is shown. Every link button goes through AbrirUrl, which tries the shell, then a command
 * prompt, then writes the address into the status line.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Padronizando.Core;
using Padronizando.License;

namespace Padronizando.Dialogs
{
    public partial class LicenseDialog : Window, INotifyPropertyChanged
    {
        private const string UrlSuporte = "https://support.example/go/pd-cad";
        /// <summary>
        /// Every plan card points here until the server supplies its own URL. AbrirUrl also falls
        /// back to it whenever it is given a blank URL.
        /// </summary>
        private const string UrlPlanosFallback = "https://vendor.example/planos";
        private const string UrlDownloadFallback = "https://vendor.example/download";

        private string _email;
        private string _dispositivo;
        private string _status;
        private Brush _statusColor;
        /// <summary>
        /// These two fields start at the constants and are replaced only by non-empty values from a
        /// result. They are not bound properties, so changing them raises no notification.
        /// </summary>
        private string _downloadUrl = UrlDownloadFallback;
        private string _suporteUrl = UrlSuporte;
        private string _headerTitulo;
        private string _updateMessage;
        private PlanoInfo _planoMensal;
        private PlanoInfo _planoTrimestral;
        private PlanoInfo _planoAnual;
        private PlanoInfo _planoCombo;
        /// <summary>
        /// The starting label matches the text HandleResult sets for the device_mismatch case.
        /// </summary>
        private string _transferButtonText = "Transferir licença para este computador";

        /// <summary>
        /// Every setter raises PropertyChanged on each assignment, even when the value is
        /// unchanged, so the bindings always refresh.
        /// </summary>
        public string HeaderTitulo { get => _headerTitulo; set { _headerTitulo = value; OnPropertyChanged(); } }
        public string UpdateMessage { get => _updateMessage; set { _updateMessage = value; OnPropertyChanged(); } }
        public PlanoInfo PlanoMensal { get => _planoMensal; set { _planoMensal = value; OnPropertyChanged(); } }
        public PlanoInfo PlanoTrimestral { get => _planoTrimestral; set { _planoTrimestral = value; OnPropertyChanged(); } }
        public PlanoInfo PlanoAnual { get => _planoAnual; set { _planoAnual = value; OnPropertyChanged(); } }
        public PlanoInfo PlanoCombo { get => _planoCombo; set { _planoCombo = value; OnPropertyChanged(); } }

        public string Email { get => _email; set { _email = value; OnPropertyChanged(); } }
        public string Dispositivo { get => _dispositivo; set { _dispositivo = value; OnPropertyChanged(); } }
        public string Status { get => _status; set { _status = value; OnPropertyChanged(); } }
        public Brush StatusColor { get => _statusColor; set { _statusColor = value; OnPropertyChanged(); } }
        public string TransferButtonText { get => _transferButtonText; set { _transferButtonText = value; OnPropertyChanged(); } }

        public LicenseDialog()
        {
            InitializeComponent();
            // Points the XAML bindings at this instance's properties.
            DataContext = this;

            // The same version literal is compared and shown in AplicarDadosPlugin, so both places
            // must change together.
            HeaderTitulo = "PADRONIZANDO v1.6.17";

            // Inicializa planos com valores padrão (sobrescritos se o servidor responder)
            DefinirPlanosPadrao();

            // A missing registry value gives an empty e-mail, which VerifyLicense treats as a
            // first run and answers by showing the plans.
            Email = RegistryConfig.Read("EMAIL") ?? "";
            Dispositivo = DeviceInfo.GetDeviceName();
            // The check is synchronous, so the constructor does not return until LicenseService
            // answers.
            VerifyLicense();
        }

        private void DefinirPlanosPadrao()
        {
            PlanoMensal = new PlanoInfo { Nome = "Mensal", Preco = "R$ 47,00", Periodo = "/mês", Url = UrlPlanosFallback };
            PlanoTrimestral = new PlanoInfo { Nome = "Trimestral", Preco = "R$ 127,00", Periodo = "R$ 42,33/mês", Url = UrlPlanosFallback };
            PlanoAnual = new PlanoInfo { Nome = "Anual", Preco = "R$ 297,00", Periodo = "R$ 24,75/mês", Url = UrlPlanosFallback, Destaque = true };
            PlanoCombo = new PlanoInfo
            {
                Nome = "Combo Topografando",
                Preco = "R$ 747,00",
                Periodo = "por ano · R$ 62,25/mês",
                Descricao = "Meu Geo + Precificando + Padronizando",
                Url = UrlPlanosFallback
            };
            // The combo button is made visible because a default combo plan has just been created.
            btnPlanoCombo.Visibility = Visibility.Visible;
        }

        private void BtnRegistrar_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only e-mail is neither stored nor checked.
            if (string.IsNullOrWhiteSpace(Email))
            {
                Status = "O campo e-mail é obrigatório!";
                StatusColor = Brushes.Red;
                return;
            }
            // Only the trimmed text is stored; the Email property keeps what was typed, and
            // VerifyLicense trims it again.
            RegistryConfig.Write("EMAIL", Email.Trim());
            VerifyLicense();
        }

        private void VerifyLicense()
        {
            Status = "Verificando licença...";
            StatusColor = Brushes.Gray;
            // Collapses both areas first, so that HandleResult or the blank-e-mail branch decides
            // visibility afresh.
            HidePlanos();
            HideTransferir();

            // The service is called even with a blank e-mail, so prices, links and the update
            // notice are refreshed before the blank case returns.
            var result = LicenseService.VerifyLicense(Email?.Trim() ?? "", null);
            AplicarDadosPlugin(result);

            // This path skips HandleResult, so GlobalState.Licenca keeps whatever value it had.
            if (string.IsNullOrWhiteSpace(Email))
            {
                Status = "Insira o e-mail do seu cadastro no Padronizando (o mesmo da compra, se já for cliente).";
                StatusColor = Brushes.Gray;
                ShowPlanos();
                return;
            }

            HandleResult(result);
        }

        private void HandleResult(LicenseResult result)
        {
            // Licenca is set to 1 or 0 only in this method. In both branches a server message,
            // when present, replaces the default text.
            if (result.IsLicensed)
            {
                GlobalState.Licenca = 1;
                Status = result.Message ?? "Licença ativa! Você já pode usar o Padronizando.";
                StatusColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2E7D32"));
                HidePlanos();
                HideTransferir();
                return;
            }

            GlobalState.Licenca = 0;
            Status = result.Message ?? "Licença não encontrada ou expirada.";
            StatusColor = Brushes.Red;

            // A null ErrorCode becomes "", which falls to the default branch and shows the plans.
            switch (result.ErrorCode ?? "")
            {
                // Both device codes show the same transfer button, with different labels, and a
                // click sends the same TransferLicense request in either case.
                case "device_mismatch":
                    TransferButtonText = "Transferir licença para este computador";
                    ShowTransferir();
                    HidePlanos();
                    break;

                case "device_in_use_other_account":
                    TransferButtonText = "Liberar e usar neste computador";
                    ShowTransferir();
                    HidePlanos();
                    break;

                case "no_subscription":
                case "user_not_found":
                    ShowPlanos();
                    HideTransferir();
                    break;

                // An outdated version hides both areas, which leaves the update banner set by
                // AplicarDadosPlugin as the only prompt.
                case "version_outdated":
                    HidePlanos();
                    HideTransferir();
                    break;

                default:
                    ShowPlanos();
                    HideTransferir();
                    break;
            }
        }

        private void BtnTransferir_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                Status = "O campo e-mail é obrigatório!";
                StatusColor = Brushes.Red;
                return;
            }

            Status = "Transferindo licença...";
            StatusColor = Brushes.Gray;
            // HandleResult shows the button again only if the transfer result carries one of the
            // two device error codes.
            HideTransferir();

            var result = LicenseService.TransferLicense(Email.Trim());
            AplicarDadosPlugin(result);
            HandleResult(result);
        }

        private void AplicarDadosPlugin(LicenseResult result)
        {
            // A null result leaves the plans, links and banner as they were.
            if (result == null) return;

            if (result.Planos != null && result.Planos.Count > 0)
            {
                // The first plan whose name contains "combo" in any case becomes the combo. The
                // other non-null plans fill the three slots in server order. For example, [Mensal,
                // Combo X, Anual] gives Mensal and Anual in the first two slots, and PlanoAnual
                // keeps its previous value. Plans beyond the third are ignored.
                var combo = result.Planos.Find(p => p != null && p.Nome != null
                    && p.Nome.IndexOf("combo", StringComparison.OrdinalIgnoreCase) >= 0);
                var comuns = result.Planos.FindAll(p => p != null && p != combo);

                if (comuns.Count > 0) PlanoMensal = comuns[0];
                if (comuns.Count > 1) PlanoTrimestral = comuns[1];
                if (comuns.Count > 2) PlanoAnual = comuns[2];
                if (combo != null) PlanoCombo = combo;

                // PlanoCombo is filled in the constructor and only ever replaced by a non-null
                // combo, so this leaves the button visible.
                btnPlanoCombo.Visibility = (combo != null || PlanoCombo != null)
                    ? Visibility.Visible : Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(result.SuporteUrl)) _suporteUrl = result.SuporteUrl;
            if (!string.IsNullOrEmpty(result.DownloadUrl)) _downloadUrl = result.DownloadUrl;

            // When VersionCheck reports the running version as older than LatestVersion, the
            // banner is shown. Otherwise it is collapsed, so a later result hides a banner shown
            // earlier.
            if (VersionCheck.IsOutdated("1.6.17", result.LatestVersion))
            {
                UpdateMessage = "Nova versão v" + result.LatestVersion + " disponível! Você está na v1.6.17.";
                borderAtualizacao.Visibility = Visibility.Visible;
            }
            else
            {
                borderAtualizacao.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowPlanos()
        {
            // The border and the inner panel are always toggled together.
            borderPlanos.Visibility = Visibility.Visible;
            panelPlanos.Visibility = Visibility.Visible;
        }

        private void HidePlanos()
        {
            borderPlanos.Visibility = Visibility.Collapsed;
            panelPlanos.Visibility = Visibility.Collapsed;
        }

        private void ShowTransferir()
        {
            btnTransferir.Visibility = Visibility.Visible;
        }

        private void HideTransferir()
        {
            btnTransferir.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A null plan opens the fallback plans page.
        /// </summary>
        private void BtnPlanoMensal_Click(object sender, RoutedEventArgs e)
            => AbrirUrl(PlanoMensal?.Url ?? UrlPlanosFallback);
        private void BtnPlanoTrimestral_Click(object sender, RoutedEventArgs e)
            => AbrirUrl(PlanoTrimestral?.Url ?? UrlPlanosFallback);
        private void BtnPlanoAnual_Click(object sender, RoutedEventArgs e)
            => AbrirUrl(PlanoAnual?.Url ?? UrlPlanosFallback);
        private void BtnPlanoCombo_Click(object sender, RoutedEventArgs e)
            => AbrirUrl(PlanoCombo?.Url ?? UrlPlanosFallback);
        private void BtnSuporte_Click(object sender, RoutedEventArgs e) => AbrirUrl(_suporteUrl);
        private void BtnAtualizar_Click(object sender, RoutedEventArgs e) => AbrirUrl(_downloadUrl);

        private void AbrirUrl(string url)
        {
            // A blank URL is replaced by the plans page, even for the support and download
            // buttons.
            if (string.IsNullOrWhiteSpace(url)) url = UrlPlanosFallback;
            try
            {
                // UseShellExecute makes the shell open the address with its default handler
                // instead of running it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch
            {
                try
                {
                    // The second attempt accepts only absolute http or https addresses. Anything
                    // else throws into the inner catch, and AbsoluteUri passes the parsed form,
                    // quoted, to start.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                        || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                        throw new ArgumentException("URL inválida");
                    Process.Start("cmd", "/c start \"\" \"" + uri.AbsoluteUri + "\"");
                }
                catch
                {
                    // As a last resort the address is shown in the status line so the user can
                    // open it by hand.
                    Status = "Acesse: " + url;
                    StatusColor = Brushes.Blue;
                }
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog. The caller
            // reads true as OK.
            DialogResult = true;
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
