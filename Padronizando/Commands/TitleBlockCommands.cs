/*
 * Inserts a title block drawing chosen in a dialog, and a logo when one is found, by building one
 * AutoLISP expression and queuing it to run after the command returns. The chosen file name is
 * looked up on the support path and its separators are changed to forward slashes before it goes
 * into the LISP. The LISP then saves and sets system variables and makes TP_CARIMBO current. It
 * inserts and explodes the block at a point the user picks, opens attribute editing, and places
 * the logo relative to that point.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Dialogs;
using Padronizando.Helpers;
using Padronizando.License;

namespace Padronizando.Commands;

/// <summary>
/// Comandos de carimbo/legenda
/// </summary>
public class TitleBlockCommands
{
    /// <summary>
    /// INSERIRCARIMBO - Insere carimbo padronizado
    /// </summary>
    [CommandMethod("PADRONIZANDO", "INSERIRCARIMBO", CommandFlags.Modal)]
    public void InserirCarimbo()
    {
        LicenseGuard.EnsureLicensed();
        GlobalState.EnsureInitialized("INSERIR CARIMBO");
        MessageHelper.Prompt("INSERIR CARIMBO");

        var doc = Application.DocumentManager.MdiActiveDocument;

        var dialog = new TitleBlockDialog();
        // ShowModalWindow returns a nullable bool, so cancelling or closing the dialog ends the
        // command before anything is drawn.
        if (Application.ShowModalWindow(dialog) != true)
            return;

        var selectedFile = dialog.SelectedTitleBlock;

        // Obter o caminho completo do arquivo no SupportPath
        var titleBlockPath = SupportPath.GetFile(selectedFile);
        if (titleBlockPath == null)
        {
            MessageHelper.Alert("Arquivo " + selectedFile + " não encontrado!");
            return;
        }

        // Logo path
        var logoPath = SupportPath.GetFile("logo.dwg");

        // Forward slashes are used because a backslash inside an AutoLISP string begins an escape
        // sequence.
        var titleBlockNorm = titleBlockPath.Replace("\\", "/");
        var logoNorm = logoPath != null ? logoPath.Replace("\\", "/") : "";

        // Determinar posição da logo
        string xOffset, yOffset;
        // This is an exact, case-sensitive match, and any other name gets the smaller offsets. The
        // logo goes xOffset to the left of the insertion point and then yOffset up, so
        // carimboGrande.dwg inserted at (0,0) puts the logo at (-172.93, 86.95).
        if (selectedFile == "carimboGrande.dwg")
        {
            xOffset = "172.93";
            yOffset = "86.95";
        }
        else
        {
            xOffset = "172.74";
            yOffset = "31.3";
        }

        // Inserir carimbo e logo
        var cmd = "(progn " +
        "(setq vars_pad (mapcar 'getvar '(\"INSUNITS\" \"OSMODE\" \"ANGBASE\"))) " +
        "(setvar \"ATTREQ\" 0) " +
        "(setvar \"INSUNITS\" 6) " +
        "(setvar \"OSMODE\" 1) " +
        "(setvar \"ANGBASE\" 0.0) " +
        "(setvar \"CMDECHO\" 0) " +
        "(if (not (tblsearch \"LAYER\" \"TP_CARIMBO\")) " +
        "  (command \"_.layer\" \"_make\" \"TP_CARIMBO\" \"_color\" \"8\" \"TP_CARIMBO\" \"\")) " +
        "(setvar \"CLAYER\" \"TP_CARIMBO\") " +
        $"(vl-cmdf \"_.-insert\" \"{titleBlockNorm}\" pause \"\" \"\" \"\") " +
        "(setq ptIns_pad (getvar \"LASTPOINT\")) " +
        "(vl-cmdf \"_.explode\" (entlast)) " +
        "(vl-cmdf \"_eattedit\" (entlast)) ";

        // Without a logo file the logo step is left out of the LISP, and logoNorm stays unused.
        if (logoPath != null)
        {
            cmd += $"(setq ptLogo_pad (polar (polar ptIns_pad pi {xOffset}) (/ pi 2) {yOffset})) " +
            $"(vl-cmdf \"_.-insert\" \"{logoNorm}\" ptLogo_pad \"\" \"\" \"\") ";
        }

        // ATTREQ and CMDECHO are turned back on, and INSUNITS, OSMODE and ANGBASE put back, at the
        // end of the Lisp because this command uses no restoring scope.
        cmd += "(setvar \"ATTREQ\" 1) " +
               "(mapcar 'setvar '(\"INSUNITS\" \"OSMODE\" \"ANGBASE\") vars_pad) " +
               "(setvar \"CMDECHO\" 1) " +
               "(princ)) ";

        doc.SendStringToExecute(cmd, true, false, false);
    }
}
