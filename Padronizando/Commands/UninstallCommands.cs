using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Dialogs;
using Padronizando.Helpers;

namespace Padronizando.Commands;

/// <summary>
/// Comando de remoção
/// </summary>
public class UninstallCommands
{
    /// <summary>
    /// REMOVEPADRONIZANDO - Remove o plugin do AutoCAD
    /// </summary>
    [CommandMethod("PADRONIZANDO", "REMOVEPADRONIZANDO", CommandFlags.Modal)]
    public void RemovePadronizando()
    {
        MessageHelper.Prompt("REMOVER O PADRONIZANDO");

        var dialog = new UninstallDialog();
        if (Application.ShowModalWindow(dialog) != true)
            return;

        var doc = Application.DocumentManager.MdiActiveDocument;

        // Unload ribbon/menu PADRONIZANDO
        try
        {
            // The menu unload is queued, so it runs only after this command has finished, later
            // than the support path and registry cleanup below.
            doc.SendStringToExecute(
                "(if (menugroup \"PADRONIZANDO\")" +
                "(command \"_.cuiunload\" \"PADRONIZANDO\"))" +
                "(princ)\n", true, false, false);
        }
        catch
        {
            // Silently ignore if ribbon was never loaded
        }

        // Remove from SupportPath
        RemoveFromSupportPath();

        // Clean up STARTUP
        RemoveFromStartup();

        // Delete all registry keys
        RegistryConfig.DeleteAll();

        // Tentar iniciar desinstalador Inno Setup
        if (LaunchInnoUninstaller())
        {
            MessageHelper.Alert(
                "O desinstalador foi iniciado.\n" +
                "Feche o AutoCAD para concluir a remoção.");
        }
        else
        {
            // Fallback: instruir o usuário a desinstalar via Painel de Controle
            MessageHelper.Alert(
                "PADRONIZANDO removido do AutoCAD.\n\n" +
                "Para remover completamente, desinstale pelo\n" +
                "Painel de Controle > Programas e Recursos > Padronizando.");
        }
    }

    /// <summary>
    /// Returns false instead of throwing on any failure, so the caller can fall back to the Control
    /// Panel message.
    /// </summary>
    private bool LaunchInnoUninstaller()
    {
        try
        {
            // Caminho do desinstalador: pasta acima do assembly/unins000.exe
            var assemblyDir = Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(assemblyDir))
                return false;

            // The uninstaller is looked for one folder above the assembly folder; a drive root has
            // no parent, which ends the search with false.
            var rootDir = Directory.GetParent(assemblyDir)?.FullName;
            if (string.IsNullOrEmpty(rootDir))
                return false;

            var uninstallerPath = Path.Combine(rootDir, "unins000.exe");

            if (!File.Exists(uninstallerPath))
                return false;

            // Shell execution lets Windows handle any elevation prompt the uninstaller asks for.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = uninstallerPath,
                UseShellExecute = true
            });
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void RemoveFromSupportPath()
    {
        try
        {
            var ourPath = GlobalState.PathPadrao;
            if (string.IsNullOrEmpty(ourPath))
                return;

            // Trailing separators are trimmed so the entry matches however it was written in the
            // support path.
            ourPath = ourPath.TrimEnd('\\', '/');

            // Preferences is a COM object, so it is reached through dynamic late binding.
            dynamic prefs = Application.Preferences;
            dynamic files = prefs.Files;
            string current = files.SupportPath;

            // Remove our path from the list: whole entries only, each compared without its trailing
            // separators
            current = string.Join(";", current.Split(';').Where(entry => entry.TrimEnd('\\', '/') != ourPath));
            current = current.Replace(";;", ";");
            current = current.Trim(';');

            files.SupportPath = current;
        }
        catch
        {
            // Silently ignore path cleanup errors
        }
    }

    private void RemoveFromStartup()
    {
        try
        {
            dynamic acad = Application.AcadApplication;
            string version = acad.Version;

            // Build registry path
            string year = "";
            // Only digits and dots are kept, so a version such as "25.0s (...)" gives the key
            // "R25.0".
            foreach (char c in version)
            {
                if (char.IsDigit(c) || c == '.')
                    year += c;
            }

            string regPath = @"Software\Autodesk\AutoCAD\R" + year;

            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath);
            if (key == null) return;

            // CurVer names the current profile; its Applications key holds the demand-load entry
            // that loads the plug-in at start-up.
            string? curVer = key.GetValue("CurVer")?.ToString();
            if (string.IsNullOrEmpty(curVer))
                return;

            using var apps = key.OpenSubKey(curVer + @"\Applications", true);
            apps?.DeleteSubKeyTree("PADRONIZANDO", false);
        }
        catch
        {
            // Silently ignore if registry cleanup fails
        }
    }
}
