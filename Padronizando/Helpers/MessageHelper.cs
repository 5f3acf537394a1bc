using Autodesk.AutoCAD.ApplicationServices;
using Padronizando.Core;

namespace Padronizando.Helpers;

/// <summary>
/// Mensagens na linha de comando e alertas do AutoCAD.
/// </summary>
public static class MessageHelper
{
    /// <summary>Writes a line on the active drawing's command line; nothing when no drawing is active.</summary>
    public static void PrintMessage(string msg)
    {
        Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\n{0}", msg);
    }

    /// <summary>Writes the command's title as the command starts.</summary>
    public static void Prompt(string title)
    {
        PrintMessage($"{PadronizandoApp.DisplayTitle} - {title}");
    }

    public static void Alert(string msg)
    {
        Application.ShowAlertDialog(msg);
    }
}
