/*
 * Builds a map legend from layer samples. INSERIRLEGENDA takes a polyline boundary, gathers the
 * layers of entities crossing it, and keeps those named in PADRONIZANDO xdata on model-space
 * objects. It then writes a "LEGENDA" title and queues AutoLISP that copies each layer's sample
 * objects into a column below the title. The queued strings run in order after the method returns,
 * and cpLg depends on ptLg, spLg and a270 from the first string. SETLAYDE writes a picked object's
 * layer name as PADRONIZANDO xdata on other entities, which is how objects become legend samples.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Helpers;
using Padronizando.License;

namespace Padronizando.Commands;

/// <summary>
/// Legend insertion commands.
/// </summary>
public class LegendCommands
{
    [CommandMethod("PADRONIZANDO", "INSERIRLEGENDA", CommandFlags.Modal)]
    public void InserirLegenda()
    {
        LicenseGuard.EnsureLicensed();
        GlobalState.EnsureInitialized("INSERIR LEGENDA");
        MessageHelper.Prompt("INSERIR LEGENDA");

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var ed = doc.Editor;

        using var undo = new UndoScope("InserirLegenda");
        using var scope = new SystemVarScope(
            "OSMODE", 0, "CMDECHO", 0, "ANGBASE", 0.0);

        // The title below uses 1.5 times this height, so a value of 2.0 gives a 3.0 title.
        var textHeight = FormatHelper.ToDouble(GlobalState.HText, 2.0);

        ObjectId? polyId = null;
        // The prompt repeats while the pick is not a polyline; a cancelled pick ends the command.
        while (polyId == null)
        {
            polyId = SelectionHelper.PromptSelectEntity(
                "\nSelecione o polígono que delimita a área: ", "LWPOLYLINE");
            // A null id with an OK status sends the loop back to the prompt; any other status,
            // such as a cancel, returns.
            if (polyId == null && SelectionHelper.LastEntityStatus != PromptStatus.OK) return;
        }

        // Get layers crossing the polygon
        List<string> allLayers;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var poly = tr.GetObject(polyId.Value, OpenMode.ForRead) as Polyline;
            // The read transaction is committed before the early return so it still ends cleanly.
            if (poly == null) { tr.Commit(); return; }

            var vertices = GeometryHelper.GetPolylineCoords3d(poly);
            var pointCollection = new Point3dCollection();
            foreach (var v in vertices) pointCollection.Add(v);

            // Only the polyline's vertices are used, so bulged segments are treated as straight
            // edges for the crossing test.
            var result = ed.SelectCrossingPolygon(pointCollection);
            // If nothing crosses the polygon, or the selection fails, the command stops here
            // without asking for an insertion point.
            if (result.Status != PromptStatus.OK)
            {
                tr.Commit();
                return;
            }

            // Get unique layers from selected objects
            allLayers = new List<string>();
            foreach (SelectedObject selObj in result.Value)
            {
                var ent = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as Entity;
                if (ent != null && !allLayers.Contains(ent.Layer))
                    allLayers.Add(ent.Layer);
            }
            tr.Commit();
        }

        // If no entities were found, the command returns silently before the point prompt.
        if (allLayers.Count == 0) return;

        // Get insertion point
        var insPt = SelectionHelper.PromptPoint("\nPonto de inserção da legenda: ");
        if (insPt == null) return;

        // Verify layers are in the palette
        var paletteLayers = new List<string>();
        using (var tr2 = db.TransactionManager.StartTransaction())
        {
            // The whole of model space is scanned, not just the polygon, so sample objects
            // anywhere in the drawing count as palette entries.
            var bt = tr2.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            foreach (var id in (BlockTableRecord)tr2.GetObject(
                bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
            {
                var e = tr2.GetObject(id, OpenMode.ForRead) as Entity;
                if (e == null) continue;

                var xd = e.GetXDataForApplication("PADRONIZANDO");
                if (xd == null) continue;

                var values = xd.AsArray();
                // The layer name is the second xdata value; the first entry holds the registered
                // application name.
                if (values.Length >= 2 && values[1].TypeCode == 1000)
                {
                    // Palette names are kept unique, so many sample objects on one layer add only
                    // one entry.
                    var name = values[1].Value?.ToString();
                    if (name != null && !paletteLayers.Contains(name))
                        paletteLayers.Add(name);
                }
            }
            tr2.Commit();
        }

        // Filter to only layers in palette
        var validLayers = allLayers.Where(l => paletteLayers.Contains(l)).ToList();
        // The filter keeps the crossing order of allLayers, and that order sets the order of the
        // legend rows.
        if (validLayers.Count == 0)
        {
            MessageHelper.Alert("Nenhum layer encontrado na paleta de layers.");
            return;
        }

        // Insert title
        var pt = insPt.Value;
        using (var tr3 = db.TransactionManager.StartTransaction())
        {
            // The title is created and committed first, so it exists before the queued LISP starts
            // placing rows under it.
            EntityHelper.CreateDtext(tr3, db, pt, "LEGENDA", 0, 0,
                textHeight * 1.5, 0, "TP_INFORMAÇÃO", "Romans");
            tr3.Commit();
        }

        // The text is moved straight down by 2.7 drawing units times the scale factor before the
        // first legend row.
        pt = GeometryHelper.Polar(pt, GeometryHelper.DegToRad(270),
            2.7 * GlobalState.FatorEscala);

        // Invariant formatting keeps a dot as the decimal separator, so the numbers parse as LISP
        // reals on comma locales.
        var ptStrX = FormatHelper.FormatInvariant(pt.X);
        var ptStrY = FormatHelper.FormatInvariant(pt.Y);
        // Rows are 5.62 units apart times the scale factor. cpLg takes every entity with
        // PADRONIZANDO xdata and keeps those whose first string equals the layer name and whose
        // last value equals the entity's own handle. It joins their bounding boxes and copies them
        // from the upper-left corner of the joined box to ptLg, then moves ptLg down by spLg. For
        // example, with scale 1 and ptLg at (100,50), the first row lands at (100,50) and the next
        // at (100,44.38).
        var spaceStr = FormatHelper.FormatInvariant(5.62 * GlobalState.FatorEscala);

        // Insert legends via AutoLISP
        doc.SendStringToExecute(
            $"(progn (setq osm_lg (getvar \"OSMODE\")) (setvar \"OSMODE\" 0) " +
            $"(setq ptLg (list {ptStrX} {ptStrY} 0.0)) " +
            $"(setq spLg {spaceStr}) " +
            "(setq a270 (angtof \"270\")) (princ)) ",
            true, false, false);

        // Define copy function
        doc.SendStringToExecute(
            "(defun cpLg (n / x i obj prop eH eL mn mx j v a b bp) " +
            "(setq x (ssget \"A\" (list (list -3 (list \"PADRONIZANDO\"))))) " +
            "(if x (progn (setq i 0) " +
            "(while (setq obj (ssname x i)) " +
            "(setq prop (entget obj (list \"PADRONIZANDO\"))) " +
            "(setq eH (cdr (last (cadr (assoc -3 prop))))) " +
            "(setq eL (cdr (cadadr (assoc -3 prop)))) " +
            "(if (and (= (cdr (assoc 5 prop)) eH)" +
            "         (= n eL))" +
            "(setq i (1+ i))" +
            "(ssdel obj x))) " +
            "(if (and x (> (sslength x) 0))" +
            "(progn " +
            "(setq mn nil mx nil j 0) " +
            "(while (setq obj (ssname x j)) " +
            "(setq v (vlax-ename->vla-object obj)) " +
            "(vla-GetBoundingBox v 'a 'b) " +
            "(setq a (vlax-safearray->list a) " +
            "b (vlax-safearray->list b)) " +
            "(if (not mn)" +
            "(setq mn (list (car a)(cadr a) 0) " +
            "mx (list (car b)(cadr b) 0))" +
            "(progn " +
            "(if (< (car a)(car mn))" +
            "(setq mn (list (car a)(cadr mn) 0))) " +
            "(if (< (cadr a)(cadr mn))" +
            "(setq mn (list (car mn)(cadr a) 0))) " +
            "(if (> (car b)(car mx))" +
            "(setq mx (list (car b)(cadr mx) 0))) " +
            "(if (> (cadr b)(cadr mx))" +
            "(setq mx (list (car mx)(cadr b) 0)))" +
            ")) " +
            "(setq j (1+ j)))" +
            "(setq bp (list (car mn)(cadr mx) 0)) " +
            "(vl-cmdf \"_.copy\" x \"\" bp ptLg) " +
            "(setq ptLg (polar ptLg a270 spLg))" +
            " ))))) ",
            true, false, false);

        // Call for each layer
        foreach (var layerName in validLayers)
        {
            // Names are escaped so quotes or backslashes in a layer name do not break the LISP
            // string.
            doc.SendStringToExecute($"(cpLg \"{EscapeLispString(layerName)}\") ", true, false, false);
        }

        // OSMODE is restored from the value saved in the first queued string, after all copies
        // have run.
        doc.SendStringToExecute("(setvar \"OSMODE\" osm_lg) ", true, false, false);
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes are
    /// not doubled again; a"b becomes a\"b.
    /// </summary>
    private static string EscapeLispString(string text)
    {
        return text.Replace("\\", "\\\\")
                   .Replace("\"", "\\\"")
                   .Replace("\r", "\\r")
                   .Replace("\n", "\\n");
    }

    [CommandMethod("PADRONIZANDO", "SETLAYDE", CommandFlags.Modal)]
    public void SetLayDE()
    {
        LicenseGuard.EnsureLicensed();
        MessageHelper.Prompt("SETAR LAYER COMO DADO EXTENDIDO");

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;

        // This pick has no type filter, so any entity can supply the layer name.
        var objId = SelectionHelper.PromptSelectEntity("\nSelecione um objeto para obter o layer: ");
        if (objId == null) return;

        string layerName;
        // An open-close transaction is used only to read the layer. The early return inside it
        // disposes it without a commit, and nothing has been changed at that point.
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // A non-entity pick ends the command without applying anything.
            var ent = tr.GetObject(objId.Value, OpenMode.ForRead) as Entity;
            if (ent == null) return;
            layerName = ent.Layer;
        }

        var sel = SelectionHelper.PromptSelectObjects(
            "\nSelecione os objetos para aplicar o layer como dado estendido: ");
        if (sel == null || sel.Count == 0) return;

        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (SelectedObject selObj in sel)
            {
                // Entities are opened for write because the xdata is changed in place. Objects
                // that are not entities are skipped.
                var ent = tr.GetObject(selObj.ObjectId, OpenMode.ForWrite) as Entity;
                if (ent == null) continue;
                // Every selected entity gets the picked object's layer name as PADRONIZANDO xdata.
                ExtendedDataHelper.SetExtendedData(tr, db, ent, "PADRONIZANDO", layerName);
            }
            // Without this commit the xdata written to the selected entities would be discarded
            // when the transaction is disposed.
            tr.Commit();
        }
    }
}
