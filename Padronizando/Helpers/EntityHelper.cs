using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Padronizando.Helpers;

/// <summary>
/// Texts added to model space, on a layer made when missing, in the given text style when the
/// drawing has it and in the current one otherwise.
/// </summary>
public static class EntityHelper
{
    public static void CreateMtext(Transaction tr, Database db, Point3d point, string text,
        double height, double rotation, string layer, string style)
    {
        var mtext = new MText
        {
            Location = point,
            Contents = text,
            TextHeight = height,
            Rotation = rotation,
            TextStyleId = TextStyle(tr, db, style)
        };
        AppendToModelSpace(tr, db, mtext, layer);
    }

    public static void CreateDtext(Transaction tr, Database db, Point3d point, string text,
        int horizontalMode, int verticalMode, double height, double rotation, string layer, string style)
    {
        var dtext = new DBText
        {
            Position = point,
            TextString = text,
            Height = height,
            Rotation = rotation,
            HorizontalMode = (TextHorizontalMode)horizontalMode,
            VerticalMode = (TextVerticalMode)verticalMode,
            TextStyleId = TextStyle(tr, db, style)
        };
        // Any justification other than left on the baseline is placed by its alignment point.
        if (horizontalMode != 0 || verticalMode != 0) dtext.AlignmentPoint = point;
        AppendToModelSpace(tr, db, dtext, layer);
    }

    private static ObjectId TextStyle(Transaction tr, Database db, string style)
    {
        var styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
        return styles.Has(style) ? styles[style] : db.Textstyle;
    }

    private static void AppendToModelSpace(Transaction tr, Database db, Entity entity, string layer)
    {
        LayerHelper.CreateLayer(tr, db, layer, 7, "Continuous");
        entity.Layer = layer;
        var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        var modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
        modelSpace.AppendEntity(entity);
        tr.AddNewlyCreatedDBObject(entity, true);
    }
}
