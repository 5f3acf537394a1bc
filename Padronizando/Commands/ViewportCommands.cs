/*
 * Provides two paper-space viewport commands that do their drawing by queuing AutoCAD command
 * strings or AutoLISP. INSERIRVIEWS asks for a viewport type in a dialog, switches to paper space
 * and makes TP_VIEWPORT the current layer. It then starts MVIEW, MVIEW with the _P option, or a
 * path that turns a picked polyline, circle or ellipse into a viewport. RECVIEW draws a closed
 * polyline matching a chosen viewport's outline and moves it into model space through that
 * viewport. For the object path, the entity is passed from .NET to LISP as handle text, which
 * handent turns back into an entity.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Dialogs;
using Padronizando.Helpers;
using Padronizando.License;

namespace Padronizando.Commands;

/// <summary>
/// Comandos de viewports
/// </summary>
public class ViewportCommands
{
    /// <summary>
    /// INSERIRVIEWS - Insere viewport (até 3 opções)
    /// </summary>
    [CommandMethod("PADRONIZANDO", "INSERIRVIEWS", CommandFlags.Modal)]
    public void InserirViews()
    {
        LicenseGuard.EnsureLicensed();
        GlobalState.EnsureInitialized("INSERIR VIEWPORT");
        MessageHelper.Prompt("INSERIR VIEWPORT");

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;

        // Both scopes are disposed when this method returns, and the strings queued below with
        // SendStringToExecute run only after that.
        using var undoScope = new UndoScope("InserirViews");
        using var sysVars = new SystemVarScope("CMDECHO", 0);

        // Show radio button dialog
        var dialog = new ViewportTypeDialog();
        // Cancelling here leaves TILEMODE and the layers untouched.
        if (Application.ShowModalWindow(dialog) != true)
            return;

        var viewportType = dialog.SelectedType;

        // Switch to Paper Space
        Application.SetSystemVariable("TILEMODE", 0);

        // Create TP_VIEWPORT layer (color 7 = white)
        using (var tr = db.TransactionManager.StartTransaction())
        {
            LayerHelper.CreateLayer(tr, db, "TP_VIEWPORT", 7, "Continuous");
            LayerHelper.SetCurrentLayer(db, "TP_VIEWPORT");
            tr.Commit();
        }

        // A type other than 1, 2 or 3 queues nothing, so only the switch to paper space and the
        // current-layer change take effect.
        switch (viewportType)
        {
            // The trailing space in each queued string acts as Enter, so MVIEW starts and then
            // waits for the user's input.
            case 1:
                // Single viewport
                doc.SendStringToExecute("_mview ", true, false, false);
                break;

            case 2:
                // Existing viewports
                doc.SendStringToExecute("_mview _P ", true, false, false);
                break;

            case 3:
                // From existing object
                CreateViewportFromObject(doc, db);
                break;
        }
    }

    /// <summary>
    /// RECVIEW - Replica viewport no Model Space
    /// </summary>
    [CommandMethod("PADRONIZANDO", "RECVIEW", CommandFlags.Modal)]
    public void RecView()
    {
        // This command has no GlobalState initialization, undo scope or system-variable scope; the
        // LISP saves and restores CMDECHO itself.
        LicenseGuard.EnsureLicensed();
        MessageHelper.Prompt("REPLICAR A VIEWPORT NO MODEL SPACE");

        var doc = Application.DocumentManager.MdiActiveDocument;

        // The first loop repeats until the user selects at least one viewport; only the first
        // entity of the set is used. With several viewports that one is made active, so CHSPACE
        // moves the outline through it; CMDECHO is put back at the end.
        var cmd = "(progn (setq cmde_pad (getvar \"CMDECHO\")) (setvar \"CMDECHO\" 0) (setvar \"TILEMODE\" 0) " +
        "(vl-cmdf \"_.PSPACE\") " +
        "(setq sel_pad nil) " +
        "(while (not sel_pad) " +
        "  (setq sel_pad (ssget '((0 . \"VIEWPORT\"))))) " +
        "(setq view_pad (ssname sel_pad 0)) " +
        "(setq pView_pad (entget view_pad)) " +
        "(setq pc_pad (cdr (assoc 10 pView_pad))) " +
        "(setq lx_pad (cdr (assoc 40 pView_pad))) " +
        "(setq ly_pad (cdr (assoc 41 pView_pad))) " +
        "(setq p1_pad (polar pc_pad pi (/ lx_pad 2.0))) " +
        "(setq p1_pad (polar p1_pad (* pi 1.5) (/ ly_pad 2.0))) " +
        "(setq p2_pad (polar p1_pad 0 lx_pad)) " +
        "(setq p3_pad (polar p2_pad (/ pi 2) ly_pad)) " +
        "(setq p4_pad (polar p3_pad pi lx_pad)) " +
        "(setq lay_pad (cdr (assoc 8 pView_pad))) " +
        "(vl-cmdf \"_.pline\" p1_pad p2_pad p3_pad p4_pad \"_c\") " +
        "(vl-cmdf \"_.change\" (entlast) \"\" \"_P\" \"_LA\" lay_pad \"\") " +
        "(setq sView_pad (ssget \"_W\" (getvar \"EXTMAX\") (getvar \"EXTMIN\") '((0 . \"VIEWPORT\")))) " +
        "(if (> (sslength sView_pad) 1) " +
        "  (progn (vl-cmdf \"_.MSPACE\") (setvar \"CVPORT\" (cdr (assoc 69 pView_pad))) (vl-cmdf \"_.PSPACE\") " +
        "    (vl-cmdf \"_.chspace\" (entlast) \"\" \"\")) " +
        "  (vl-cmdf \"_.chspace\" (entlast) \"\")) " +
        "(vl-cmdf \"_.PSPACE\") " +
        "(setvar \"CMDECHO\" cmde_pad) " +
        "(princ)) ";

        // The outline is rebuilt from DXF 10 (centre), 40 (width) and 41 (height). A viewport
        // centred at (100,50) that is 40 by 20 gives corners (80,40), (120,40), (120,60) and
        // (80,60). The polyline is moved to the viewport's own layer (DXF 8) before CHSPACE.
        doc.SendStringToExecute(cmd, true, false, false);
    }

    /// <summary>
    /// Cria viewport a partir de um objeto existente
    /// </summary>
    private void CreateViewportFromObject(Document doc, Database db)
    {
        var objectId = SelectionHelper.PromptSelectEntity(
            "\nSelecione um objeto para criar a ViewPort: ",
            "LWPOLYLINE",
            "CIRCLE",
            "ELLIPSE");

        // A null result means no object was selected, so nothing is queued.
        if (objectId == null)
            return;

        var handle = GetEntityHandle(db, objectId.Value);

        // For a lightweight polyline, the whole group 70 flag value is replaced by 1, which closes
        // it. The entity is then reread, moved to TP_VIEWPORT and passed to MVIEW's O option.
        // Circles and ellipses skip the closing step.
        var cmd = string.Format(
            "(progn (setq e_pad (handent \"{0}\")) " +
            "(setq prop_pad (entget e_pad)) " +
            "(setq tp_pad (cdr (assoc 0 prop_pad))) " +
            "(if (= tp_pad \"LWPOLYLINE\") " +
            "  (progn " +
            "    (setq prop_pad (subst (cons 70 1) (assoc 70 prop_pad) prop_pad)) " +
            "    (entmod prop_pad))) " +
            "(setq prop_pad (entget e_pad)) " +
            "(setq prop_pad (subst (cons 8 \"TP_VIEWPORT\") (assoc 8 prop_pad) prop_pad)) " +
            "(entmod prop_pad) " +
            "(vl-cmdf \"_mview\" \"O\" e_pad) " +
            "(princ)) ", handle);

        doc.SendStringToExecute(cmd, true, false, false);
    }

    /// <summary>
    /// Obtém o handle de uma entidade
    /// </summary>
    private string GetEntityHandle(Database db, ObjectId objectId)
    {
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Handle.ToString gives the hexadecimal text that handent expects; an object that is
            // not an Entity yields an empty string.
            var entity = tr.GetObject(objectId, OpenMode.ForRead) as Entity;
            var handle = entity?.Handle.ToString() ?? "";
            tr.Commit();
            return handle;
        }
    }
}
