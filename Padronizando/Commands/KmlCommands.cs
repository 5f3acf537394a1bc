/*
 * Exports the selected drawing geometry to a KML file of styled placemarks. ExportarKML runs the
 * licence and state checks, reads the zone (fuso) from a dialog, and asks for a selection of
 * supported curves and then a target path. Each entity is turned into a list of Point3d. Closed
 * shapes go through BuildPolygonPlacemark and open ones through BuildLineStringPlacemark. Both
 * builders convert every point with CoordinateConverter.UtmToGeo, and WriteKmlFile wraps the
 * collected placemark strings in one Document element. The line width comes from GlobalState and
 * the colour from the entity's layer.
 */
using System.Globalization;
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
/// Export KML commands.
/// </summary>
public class KmlCommands
{
    [CommandMethod("PADRONIZANDO", "EXPORTARKML", CommandFlags.Modal)]
    public void ExportarKML()
    {
        LicenseGuard.EnsureLicensed();
        GlobalState.EnsureInitialized("EXPORTAR KML");
        MessageHelper.Prompt("EXPORTAR KML");

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var ed = doc.Editor;

        using var undo = new UndoScope("ExportarKML");
        using var scope = new SystemVarScope(
            "CMDECHO", 0);

        // Dialog
        var dlg = new KmlExportDialog();
        // ShowModalWindow returns a nullable bool, so a cancelled or closed dialog (false or null)
        // ends the command before any selection is made.
        if (Application.ShowModalWindow(dlg) != true) return;

        var lineWidth = GlobalState.KmlLineWidth;
        var fuso = dlg.Fuso;

        // Selection
        ed.WriteMessage("\nSelecione os objetos para exportar (polilinhas, linhas, arcos, splines, círculos, elipses): ");
        // DXF group code 0 filters by entity type, and the comma list accepts any of the names.
        // LWPOLYLINE arrives as the Polyline class tested below, so old-style 2D/3D polylines
        // cannot be picked.
        var filter = new SelectionFilter(new[]
        {
            new TypedValue(0, "LWPOLYLINE,LINE,CIRCLE,ELLIPSE,ARC,SPLINE")
        });
        var sel = ed.GetSelection(new PromptSelectionOptions(), filter);

        // An empty selection is rejected here, so the transaction and the output file are never
        // created without at least one entity.
        if (sel.Status != PromptStatus.OK || sel.Value.Count == 0)
        {
            MessageHelper.Alert("Nenhum objeto válido selecionado");
            return;
        }

        // Save dialog
        var dialogSalvar = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Arquivo KML|*.kml",
            DefaultExt = ".kml",
            Title = "Salvar arquivo KML"
        };

        // The path is asked for only after the selection; cancelling here drops the selection and
        // writes nothing.
        if (dialogSalvar.ShowDialog() != true)
        {
            MessageHelper.Alert("Operação cancelada pelo usuário");
            return;
        }

        // The transaction is only used to read entities. If WriteKmlFile throws, the using
        // declaration disposes it without reaching Commit.
        using var tr = db.TransactionManager.StartTransaction();
        var placemarks = new List<string>();

        foreach (SelectedObject selObj in sel.Value)
        {
            var ent = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as Entity;
            if (ent == null) continue;

            var layerName = ent.Layer;
            // Only the layer's colour index is read. The entity's own colour property is never
            // consulted, so every object on a layer exports with the same KML colour.
            var colorIndex = LayerHelper.GetLayerColorIndex(tr, db, layerName);
            var kmlColor = LayerHelper.AciToKmlColor(colorIndex);

            // Handle different entity types
            if (ent is Polyline pl)
            {
                var coords = GeometryHelper.GetPolylineCoords3dTessellated(pl, 16);
                // The Closed flag decides between a polygon and a line. The polygon builder
                // appends the closing coordinate itself.
                if (pl.Closed)
                {
                    var name = $"Polígono - {layerName}";
                    placemarks.Add(BuildPolygonPlacemark(name, coords, kmlColor, lineWidth, fuso));
                }
                else
                {
                    var name = $"Polilinha - {layerName}";
                    placemarks.Add(BuildLineStringPlacemark(name, coords, kmlColor, lineWidth, fuso));
                }
            }
            else if (ent is Line line)
            {
                var coords = new List<Point3d> { line.StartPoint, line.EndPoint };
                var name = $"Linha - {layerName}";
                placemarks.Add(BuildLineStringPlacemark(name, coords, kmlColor, lineWidth, fuso));
            }
            else if (ent is Circle circle)
            {
                // 36 points gives 10° spacing. The first point is repeated so the list ends where
                // it started before being handed to the polygon builder.
                var coords = GeometryHelper.PolarPoints(circle.Center, 36, circle.Radius);
                coords.Add(coords[0]); // close the circle
                var name = $"Círculo - {layerName}";
                placemarks.Add(BuildPolygonPlacemark(name, coords, kmlColor, lineWidth, fuso));
            }
            else if (ent is Ellipse ellipse && ellipse.Closed)
            {
                // Only an ellipse with Closed set reaches this branch. Any other Ellipse falls
                // through to the elliptical-arc branch below, which is why the closed test must
                // come first.
                var coords = GenerateEllipsePoints(ellipse, 36);
                var name = $"Elipse - {layerName}";
                placemarks.Add(BuildPolygonPlacemark(name, coords, kmlColor, lineWidth, fuso));
            }
            else if (ent is Ellipse ellipticalArc)
            {
                // A partial elliptical arc runs from its start to its end parameter as an open line.
                var coords = GeometryHelper.TessellateCurveByParam(ellipticalArc, 36);
                var name = $"Arco de elipse - {layerName}";
                placemarks.Add(BuildLineStringPlacemark(name, coords, kmlColor, lineWidth, fuso));
            }
            else if (ent is Arc arc)
            {
                var coords = GeometryHelper.TessellateCurveByParam(arc, 32);
                var name = $"Arco - {layerName}";
                placemarks.Add(BuildLineStringPlacemark(name, coords, kmlColor, lineWidth, fuso));
            }
            else if (ent is Spline spline)
            {
                var coords = GeometryHelper.TessellateCurveByParam(spline, 64);
                bool isClosed = false;
                // If reading Closed throws, the spline is exported as an open LineString.
                try { isClosed = spline.Closed; } catch { }

                if (isClosed)
                {
                    var name = $"Spline (fechada) - {layerName}";
                    placemarks.Add(BuildPolygonPlacemark(name, coords, kmlColor, lineWidth, fuso));
                }
                else
                {
                    var name = $"Spline - {layerName}";
                    placemarks.Add(BuildLineStringPlacemark(name, coords, kmlColor, lineWidth, fuso));
                }
            }
        }

        // Generate KML
        WriteKmlFile(dialogSalvar.FileName, placemarks, lineWidth);
        tr.Commit();

        MessageHelper.Alert($"KML salvo com sucesso (Fuso={fuso})!\n{dialogSalvar.FileName}");
    }

    /// <summary>
    /// Builds a Placemark with an unfilled, outlined polygon. Each point is converted and written
    /// as "lon,lat,0.0" followed by a space. The first converted point is appended once more
    /// without a trailing space. An empty list leaves the coordinates element empty, because first
    /// stays null.
    /// </summary>
    private string BuildPolygonPlacemark(string name, List<Point3d> coords, string color, string lineWidth, int fuso)
    {
        var inv = CultureInfo.InvariantCulture;
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("    <Placemark>");
        sb.AppendLine($"      <name>{EscapeXml(name)}</name>");
        sb.AppendLine("      <Style>");
        sb.AppendLine("        <LineStyle>");
        sb.AppendLine($"          <color>{color}</color>");
        sb.AppendLine($"          <width>{lineWidth}</width>");
        sb.AppendLine("        </LineStyle>");
        sb.AppendLine("        <PolyStyle>");
        sb.AppendLine("          <fill>0</fill>");
        sb.AppendLine("          <outline>1</outline>");
        sb.AppendLine("        </PolyStyle>");
        sb.AppendLine("      </Style>");
        sb.AppendLine("      <Polygon>");
        sb.AppendLine("        <outerBoundaryIs>");
        sb.AppendLine("          <LinearRing>");

        var coordsSb = new System.Text.StringBuilder();
        CoordinateConverter.GeoCoord? first = null;

        foreach (var pt in coords)
        {
            // Y is passed before X, with the dialog's zone and south set to true. Z is discarded,
            // and every written altitude is 0.0. The invariant culture keeps a dot as the decimal
            // separator, as KML coordinates require.
            var geo = CoordinateConverter.UtmToGeo(pt.Y, pt.X, fuso, south: true);
            if (first == null) first = geo;
            coordsSb.Append(string.Format(inv, "{0},{1},0.0 ", geo.Longitude, geo.Latitude));
        }
        // Close polygon
        if (first != null)
        {
            coordsSb.Append(string.Format(inv, "{0},{1},0.0", first.Longitude, first.Latitude));
        }

        sb.AppendLine($"            <coordinates>{coordsSb}</coordinates>");
        sb.AppendLine("          </LinearRing>");
        sb.AppendLine("        </outerBoundaryIs>");
        sb.AppendLine("      </Polygon>");
        sb.AppendLine("    </Placemark>");

        return sb.ToString();
    }

    /// <summary>
    /// Same style block as the polygon builder, but without PolyStyle. The points are written as a
    /// LineString in their given order, with no closing point added.
    /// </summary>
    private string BuildLineStringPlacemark(string name, List<Point3d> coords, string color, string lineWidth, int fuso)
    {
        var inv = CultureInfo.InvariantCulture;
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("    <Placemark>");
        sb.AppendLine($"      <name>{EscapeXml(name)}</name>");
        sb.AppendLine("      <Style>");
        sb.AppendLine("        <LineStyle>");
        sb.AppendLine($"          <color>{color}</color>");
        sb.AppendLine($"          <width>{lineWidth}</width>");
        sb.AppendLine("        </LineStyle>");
        sb.AppendLine("      </Style>");
        sb.AppendLine("      <LineString>");

        var coordsSb = new System.Text.StringBuilder();
        foreach (var pt in coords)
        {
            var geo = CoordinateConverter.UtmToGeo(pt.Y, pt.X, fuso, south: true);
            coordsSb.Append(string.Format(inv, "{0},{1},0.0 ", geo.Longitude, geo.Latitude));
        }

        // TrimEnd removes the space left after the last coordinate.
        sb.AppendLine($"        <coordinates>{coordsSb.ToString().TrimEnd()}</coordinates>");
        sb.AppendLine("      </LineString>");
        sb.AppendLine("    </Placemark>");

        return sb.ToString();
    }

    /// <summary>
    /// Writes the fixed KML header and Document metadata, then each placemark string exactly as
    /// built, then the closing tags.
    /// </summary>
    private void WriteKmlFile(string filePath, List<string> placemarks, string lineWidth)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        sb.AppendLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
        sb.AppendLine("  <Document>");
        sb.AppendLine("    <name>Exportação Padronizando</name>");
        sb.AppendLine("    <description>Geometrias exportadas do AutoCAD via Padronizando</description>");

        foreach (var pm in placemarks)
        {
            sb.Append(pm);
        }

        sb.AppendLine("  </Document>");
        sb.AppendLine("</kml>");

        // WriteAllText replaces any existing file at the chosen path.
        File.WriteAllText(filePath, sb.ToString(), System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Samples numPoints angles starting at 0 in steps of 2π/numPoints. For 36 that is 0°, 10°, …
    /// 350°. The first point is then repeated, giving numPoints + 1 points.
    /// </summary>
    private List<Point3d> GenerateEllipsePoints(Ellipse ellipse, int numPoints)
    {
        var points = new List<Point3d>();
        double angleStep = 2.0 * Math.PI / numPoints;

        double angle = 0.0;
        for (int i = 0; i < numPoints; i++)
        {
            try
            {
                double param = ellipse.GetParameterAtAngle(angle);
                var pt = ellipse.GetPointAtParameter(param);
                points.Add(pt);
            }
            catch
            {
                // If the angle cannot be mapped on the ellipse, a point at MajorRadius from the
                // centre along that angle is used instead, so the list keeps numPoints entries.
                var pt = GeometryHelper.Polar(ellipse.Center, angle, ellipse.MajorRadius);
                points.Add(pt);
            }
            angle += angleStep;
        }

        if (points.Count > 0)
            points.Add(points[0]); // close

        return points;
    }

    /// <summary>
    /// Ampersands are replaced first so that the entities inserted by the later replacements are
    /// not escaped a second time.
    /// </summary>
    private static string EscapeXml(string text)
    {
        return text.Replace("&", "&amp;")
                   .Replace("<", "&lt;")
                   .Replace(">", "&gt;")
                   .Replace("\"", "&quot;")
                   .Replace("'", "&apos;");
    }
}
