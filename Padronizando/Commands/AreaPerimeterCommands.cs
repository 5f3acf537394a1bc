/*
 * Reports the area and perimeter of a picked LWPOLYLINE or CIRCLE as a two-line MText placed at a
 * user-picked point on layer TOP_AREA. The license check and first-run scale setup run before any
 * prompt. Everything happens inside an undo scope, with CMDECHO and ANGBASE held at 0 until the
 * scopes are disposed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Padronizando.Core;
using Padronizando.Helpers;
using Padronizando.License;
using System;

namespace Padronizando.Commands
{
    public class AreaPerimeterCommands
    {
        [CommandMethod("PADRONIZANDO", "AREAPER", CommandFlags.Modal)]
        public void AreaPer()
        {
            LicenseGuard.EnsureLicensed();
            // The scale and text-height dialogs appear only on the first command run in the
            // session, because FlagInit stays true afterwards.
            GlobalState.EnsureInitialized("INSERIR ÁREA / PERÍMETRO");
            MessageHelper.Prompt("INSERIR ÁREA E PERIMETRO");
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            using (new UndoScope("AreaPerimetro"))
            using (new SystemVarScope("CMDECHO", 0, "ANGBASE", 0.0))
            {
                var selected = SelectionHelper.PromptSelectEntity(
                    "\nSelecione um polígono: ", new[] { "LWPOLYLINE", "CIRCLE" });
                if (!selected.HasValue) return;

                double area = 0, perim = 0;

                // Calculate geometry first (before creating new entities)
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ent = tr.GetObject(selected.Value, OpenMode.ForRead) as Entity;
                    string layer = "TOP_AREA";
                    string textStyle = "Standard";
                    // The height comes from the shared HText string, with 2.0 passed as the
                    // fallback value.
                    double textHeight = FormatHelper.ToDouble(GlobalState.HText, 2.0);

                    // Any other entity type leaves area and perim at 0, and the text is still
                    // written.
                    if (ent is Polyline pline)
                    {
                        area = pline.Area;
                        perim = pline.Length;
                    }
                    else if (ent is Circle circle)
                    {
                        // The circle values come from the radius. For example, a radius of 5 gives
                        // an area of about 78.54 and a perimeter of about 31.42.
                        area = Math.PI * circle.Radius * circle.Radius;
                        perim = 2 * Math.PI * circle.Radius;
                    }

                    string areaStr = FormatHelper.Format2(area);
                    string perimStr = FormatHelper.Format2(perim);

                    var pt = SelectionHelper.PromptPoint("\nPonto de inserção dos textos: ");
                    // If the point prompt is cancelled, only reads have happened, so committing
                    // creates nothing.
                    if (!pt.HasValue) { tr.Commit(); return; }

                    // Create layer and texts
                    LayerHelper.CreateLayer(tr, db, layer, 1, "Continuous");
                    // The C# "\\P" becomes the MText paragraph code \P, which splits the area and
                    // perimeter onto two lines.
                    EntityHelper.CreateMtext(tr, db, pt.Value,
                        $"ÁREA: {areaStr}m²\\PPERÍMETRO: {perimStr}m",
                        textHeight, 0, layer, textStyle);

                    tr.Commit();
                }
            }
        }
    }
}
