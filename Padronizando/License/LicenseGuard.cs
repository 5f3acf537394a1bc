using Autodesk.AutoCAD.ApplicationServices;
using Padronizando.Core;
using Padronizando.Dialogs;

namespace Padronizando.License;

/// <summary>
/// The licence check at the start of every licensed command.
/// </summary>
public static class LicenseGuard
{
    /// <summary>
    /// Opens the licence dialog when the session is not licensed, and throws when it still is not
    /// once the dialog closes, so that the command stops before it touches the drawing.
    /// </summary>
    public static void EnsureLicensed()
    {
        if (GlobalState.Licenca == 1) return;

        Application.ShowModalWindow(new LicenseDialog());

        if (GlobalState.Licenca != 1)
            throw new InvalidOperationException("PADRONIZANDO: licença não ativa. Comando cancelado.");
    }
}
