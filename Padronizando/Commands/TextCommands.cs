using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Dialogs;
using Padronizando.Helpers;
using Padronizando.License;

namespace Padronizando.Commands;

/// <summary>
/// Comando para inserir texto
/// </summary>
public class TextCommands
{
    /// <summary>
    /// INSERIRTEXTO - Insere texto com altura e rotacao definidas
    /// </summary>
    [CommandMethod("PADRONIZANDO", "INSERIRTEXTO", CommandFlags.Modal)]
    public void InserirTexto()
    {
        // Runs before any prompt, so an unlicensed or uninitialised session stops before layers or
        // system variables are touched.
        LicenseGuard.EnsureLicensed();
        GlobalState.EnsureInitialized("INSERIR TEXTO");
        MessageHelper.Prompt("INSERIR TEXTO");

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;

        using var undoScope = new UndoScope("InserirTexto");
        using var sysVars = new SystemVarScope(
            "CMDECHO", 0,
            "ANGBASE", 0.0);

        var textHeight = FormatHelper.ToDouble(GlobalState.HText, 2);

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Layer creation is committed before the queued DTEXT runs, so the text lands on
            // TP_TEXTO.
            LayerHelper.CreateLayer(tr, db, "TP_TEXTO", 1, "Continuous");
            LayerHelper.SetCurrentLayer(db, "TP_TEXTO");
            tr.Commit();
        }

        // Formatted invariantly because a comma decimal separator would split the number into two
        // Lisp tokens.
        var heightStr = FormatHelper.FormatInvariant(textHeight);

        // Estilo de texto com fonte TT: usar DTEXT padrão do AutoCAD
        // Depois do ponto: ângulo e texto no prompt nativo
        var cmd = "(progn " +
        "(setq vars_pad (mapcar 'getvar '(\"CMDECHO\" \"ANGBASE\"))) " +
        "(mapcar 'setvar '(\"CMDECHO\" \"ANGBASE\") '(0 0.0)) " +
        "(if (tblobjname \"STYLE\" \"Swis721LtBt\") " +
        "  (setvar \"TEXTSTYLE\" \"Swis721LtBt\")) " +
        "(setq ptIns_pad (getPoint \"\\nPonto de inserção: \")) " +
        "(setq ang_pad (getAngle \"\\nAngulo de rotação: \" ptIns_pad)) " +
        "(if (not ang_pad) (setq ang_pad 0)) " +
        "(prompt \"\\nTexto: \") " +
        $"(vl-cmdf \"_.DTEXT\" ptIns_pad {heightStr} (/ (* ang_pad 180) pi)) " +
        "(mapcar 'setvar '(\"CMDECHO\" \"ANGBASE\") vars_pad) " +
        "(princ)) ";

        // DTEXT is queued and only runs after this method returns, when the scopes above have
        // already been restored, so the LISP sets CMDECHO and ANGBASE again for the point, the
        // angle and the DTEXT arguments, and puts them back while DTEXT waits for the text.
        doc.SendStringToExecute(cmd, true, false, false);
    }
}
