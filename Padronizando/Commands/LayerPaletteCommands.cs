/*
 * Holds three commands that handle the layer palette and the layer-name list. InserirPaletaLayers
 * locates paletaLayers.dwg in the support path and builds an AutoLISP string. That string inserts
 * the file at a user-picked point and scale, explodes it, and rewrites the PADRONIZANDO xdata on
 * every entity created after the insert. ReadLayers reloads GlobalState's layer list. GravaLayers
 * writes the distinct layer names of the selected entities to layers.txt in the support folder,
 * then reloads that list.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Helpers;
using Padronizando.License;

namespace Padronizando.Commands;

/// <summary>
/// Layer palette commands.
/// </summary>
public class LayerPaletteCommands
{
    [CommandMethod("PADRONIZANDO", "INSERIRPALETALAYERS", CommandFlags.Modal)]
    public void InserirPaletaLayers()
    {
        LicenseGuard.EnsureLicensed();
        GlobalState.EnsureInitialized("INSERIR PALETA DE LAYERS");
        MessageHelper.Prompt("INSERIR PALETA DE LAYERS");

        var doc = Application.DocumentManager.MdiActiveDocument;

        using var undo = new UndoScope("InserirPaletaLayers");
        using var scope = new SystemVarScope(
            "CMDECHO", 0, "INSUNITS", 6, "OSMODE", 0, "ANGBASE", 0.0);

        var paletteFile = SupportPath.GetFile("paletaLayers.dwg");
        if (paletteFile == null)
        {
            MessageHelper.Alert("Arquivo paletaLayers.dwg não encontrado!");
            return;
        }

        // Backslashes are the escape character inside AutoLISP strings, so the path uses forward
        // slashes before it is embedded.
        var filePath = paletteFile.Replace("\\", "/");
        // The scale factor is formatted with FormatHelper.FormatInvariant before it goes into the
        // LISP text as the insert scale.
        var fator = FormatHelper.FormatInvariant(GlobalState.FatorEscala);

        // Use vlisp to insert with XData preservation
        var cmd = $"(progn " +
            "(setq vars_pal (mapcar 'getvar '(\"CMDECHO\" \"INSUNITS\" \"OSMODE\" \"ANGBASE\"))) " +
            "(mapcar 'setvar '(\"CMDECHO\" \"INSUNITS\" \"OSMODE\" \"ANGBASE\") '(0 6 0 0.0)) " +
            "(vl-cmdf \"_.UNDO\" \"_BEGIN\") " +
            "(setq eLast_pal (entlast)) " +
            $"(vl-cmdf \"_.-insert\" \"{filePath}\" pause {fator} \"\" \"\") " +
            "(vl-cmdf \"_.explode\" (entlast)) " +
            "(if (not (tblsearch \"APPID\" \"PADRONIZANDO\"))" +
            "   (regapp \"PADRONIZANDO\")) " +
            "(if (not eLast_pal) (setq eLast_pal (entnext))) " +
            "(while (and eLast_pal (setq eLast_pal (entnext eLast_pal))) " +
            "  (setq prop_pal (entget eLast_pal (list \"PADRONIZANDO\"))) " +
            "  (setq xd_pal (assoc -3 prop_pal)) " +
            "  (if xd_pal (progn " +
            "    (setq layNm_pal (cdr (cadadr xd_pal))) " +
            "    (setq hnd_pal (cdr (assoc 5 prop_pal))) " +
            "    (setq newXd_pal (list -3 (list \"PADRONIZANDO\" " +
            "      (cons 1000 layNm_pal) (cons 1000 hnd_pal)))) " +
            "    (setq dxf_pal (subst newXd_pal (assoc -3 prop_pal) prop_pal)) " +
            "    (entmod dxf_pal) " +
            "  )))" +
            " (vl-cmdf \"_.UNDO\" \"_END\") (mapcar 'setvar '(\"CMDECHO\" \"INSUNITS\" \"OSMODE\" \"ANGBASE\") vars_pal)" +
            " (princ)) ";

        // The LISP runs after this method returns, when the undo and system-variable scopes above
        // have already ended, so it sets the same variables and undo group again around the insert
        // and puts the user's values back at its end.
        doc.SendStringToExecute(cmd, true, false, false);
    }

    [CommandMethod("PADRONIZANDO", "READLAYERS", CommandFlags.Modal)]
    public void ReadLayers()
    {
        GlobalState.LoadLayers();
        // Prints the count GlobalState holds after reloading.
        MessageHelper.PrintMessage($"Layers carregados: {GlobalState.Layers.Count}");
    }

    [CommandMethod("PADRONIZANDO", "GRAVALAYERS", CommandFlags.Modal)]
    public void GravaLayers()
    {
        LicenseGuard.EnsureLicensed();
        MessageHelper.Prompt("GRAVAR LAYER NO ARQUIVO DE NOME DOS LAYERS");

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;

        var sel = SelectionHelper.PromptSelectObjects("\nSelecione os objetos para gravar os layers: ");
        if (sel == null || sel.Count == 0) return;

        var layerNames = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (SelectedObject selObj in sel)
            {
                var ent = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as Entity;
                // List.Contains keeps only the first occurrence of each layer name, compared
                // case-sensitively, in selection order.
                if (ent != null && !layerNames.Contains(ent.Layer))
                    layerNames.Add(ent.Layer);
            }
            // The transaction only read entities. Committing it ends the read before the file work
            // begins.
            tr.Commit();
        }

        var supportFolder = SupportPath.GetSupportFolder();
        // If the support folder is not found, the names already collected are discarded and
        // nothing is written.
        if (supportFolder == null)
        {
            MessageHelper.Alert("Caminho do Support não encontrado!");
            return;
        }

        var filePath = Path.Combine(supportFolder, "layers.txt");
        // WriteAllLines replaces any existing layers.txt with one layer name per line.
        File.WriteAllLines(filePath, layerNames);

        // Reloading right after the write makes GlobalState.Layers reflect the file that was just
        // written.
        GlobalState.LoadLayers();

        MessageHelper.Alert($"Layers gravados em:\n{filePath}");
    }
}
