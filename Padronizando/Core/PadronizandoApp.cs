using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Helpers;
using System;
using System.IO;
using System.Reflection;

namespace Padronizando.Core
{
    /// <summary>
    /// Top-level logic: path discovery, license check, layer loading and
    /// deferred loading of the menu (padronizando.cuix).
    /// </summary>
    public class PadronizandoApp : IExtensionApplication
    {
        public const string Version = "1.6.17";

        public static string DisplayTitle => $"PADRONIZANDO v{Version}";

        public void Initialize()
        {
            try
            {
                DetectPaths();

                // Check for existing license
                string regLicense = RegistryConfig.Read("MENU");
                // Only the exact string "1" grants the license; a missing value leaves Licenca at
                // its default of 0.
                if (regLicense == "1")
                    GlobalState.Licenca = 1;

                // Read the layer library from Support/layers.txt (replacing, not
                // appending to, the list).
                GlobalState.LoadLayers();

                // Must run before the event hook below, since the handler reads _cuixPath and
                // records SEM-CUIX when it is empty.
                PrepareCuixPath();

                // Menu-independent load stamp — written before the menu attempt.
                GravarCarimboDeCarga();

                // This message prints even if the menu later fails to load, because loading
                // happens afterwards in the event handler.
                MessageHelper.PrintMessage($"PADRONIZANDO V{Version} (.NET) carregado com sucesso!");

                // The .cuix is loaded lazily, on the first document that
                // actually becomes active, never synchronously here at startup.
                Application.DocumentManager.DocumentBecameCurrent += OnDocumentBecameCurrent;
            }
            catch (System.Exception ex)
            {
                MessageHelper.PrintMessage($"PADRONIZANDO V{Version}: Erro na inicialização - {ex.Message}");
            }
        }

        /// <summary>
        /// Diagnostic: records this load attempt to the registry
        /// (HKCU\EldaNor\Padronizando\LASTLOAD). Never throws.
        /// </summary>
        static void GravarCarimboDeCarga()
        {
            try
            {
                string product = "?";
                string acadver = "?";
                // Each system variable is read in its own try, so one failing read still leaves
                // "?" for it while the other is kept.
                try { product = Convert.ToString(Application.GetSystemVariable("PRODUCT")); } catch { }
                try { acadver = Convert.ToString(Application.GetSystemVariable("ACADVER")); } catch { }
                RegistryConfig.Write("LASTLOAD",
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | v{Version} | {product} | ACADVER {acadver}");
                // Records which assembly actually executed this Initialize().
                RegistryConfig.Write("LASTLOADDLL",
                    Assembly.GetExecutingAssembly().Location ?? "?");
            }
            catch { }
        }

        /// <summary>
        /// Records what happened when the menu load first happens for the
        /// current document.
        /// </summary>
        static void GravarEstadoDoMenu(string estado)
        {
            // Each call overwrites LASTMENU, so only the latest outcome is kept.
            try { RegistryConfig.Write("LASTMENU", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | {estado}"); }
            catch { }
        }

        /// <summary>
        /// Null when the .cuix is not next to the DLL; the handler then skips loading altogether.
        /// </summary>
        static string _cuixPath;
        static bool _menuLoadAttempted;

        /// <summary>
        /// Pure path computation only — no file I/O on the .cuix itself.
        /// </summary>
        void PrepareCuixPath()
        {
            try
            {
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(pluginDir)) return;
                string candidate = Path.Combine(pluginDir, "padronizando.cuix");
                // Only the DLL's own folder is checked, not the Support folder's parent used by
                // SupportPath.GetMenuPath.
                if (File.Exists(candidate)) _cuixPath = candidate;
            }
            catch { }
        }

        /// <summary>
        /// Defers the CUI load to the first document that actually becomes
        /// active, loading it through a LISP string sent to that document.
        /// </summary>
        static void OnDocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            // The flag and the unsubscribe together make sure the load runs at most once, even if
            // the event fires again before removal takes effect.
            if (_menuLoadAttempted) return;
            _menuLoadAttempted = true;
            Application.DocumentManager.DocumentBecameCurrent -= OnDocumentBecameCurrent;

            if (string.IsNullOrEmpty(_cuixPath))
            {
                GravarEstadoDoMenu("SEM-CUIX");
                return;
            }

            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                // The attempt flag is already set, so a null active document here means the menu
                // is never loaded this session.
                if (doc == null) return;

                // If this menu is already loaded, do nothing; if an older version
                // of it is present, unload it first, then load fresh.
                var state = MenuHelper.Inspect(_cuixPath);
                if (state == MenuGroupState.Ours)
                {
                    GravarEstadoDoMenu("OK-ja-carregado");
                    return;
                }
                else if (state == MenuGroupState.Stale)
                {
                    GravarEstadoDoMenu("SUBSTITUIDO (havia menu de versao anterior)");
                    MessageHelper.PrintMessage("PADRONIZANDO: menu de versao anterior detectado — substituindo.");
                    // The unload string is queued before the load string, so the document runs
                    // them in that order.
                    doc.SendStringToExecute(MenuHelper.BuildUnloadLisp(), true, false, false);
                }
                else
                {
                    // An indeterminate check still falls through to a load attempt.
                    GravarEstadoDoMenu(state == MenuGroupState.NotLoaded ? "OK-carregado-agora" : "INDETERMINADO (COM indisponivel)");
                }
                doc.SendStringToExecute(MenuHelper.BuildLoadLisp(_cuixPath), true, false, false);
            }
            catch { }
        }

        /// <summary>
        /// If the Support folder exists next to the DLL, use it.
        /// Otherwise fall back to the stored registry path.
        /// </summary>
        void DetectPaths()
        {
            try
            {
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(pluginDir))
                {
                    // Without a DLL folder, the stored path is used without checking that it
                    // exists.
                    GlobalState.PathPadrao = RegistryConfig.Read("PATH");
                    return;
                }

                string supportDir = Path.Combine(pluginDir, "Support");

                if (Directory.Exists(supportDir))
                {
                    // A Support folder next to the DLL always takes precedence over the stored
                    // path and overwrites it.
                    GlobalState.PathPadrao = supportDir;
                    // Persist for potential uninstaller
                    RegistryConfig.Write("PATH", supportDir);
                }
                else
                {
                    // Fallback to stored path
                    string stored = RegistryConfig.Read("PATH");
                    // If neither location exists, PathPadrao stays null and layer loading and
                    // Support lookups return nothing.
                    if (!string.IsNullOrEmpty(stored) && Directory.Exists(stored))
                        GlobalState.PathPadrao = stored;
                }
            }
            catch
            {
                GlobalState.PathPadrao = RegistryConfig.Read("PATH");
            }
        }

        public void Terminate()
        {
            // Belt-and-suspenders: normally already unhooked after first fire.
            try { Application.DocumentManager.DocumentBecameCurrent -= OnDocumentBecameCurrent; }
            catch { }
        }
    }
}
