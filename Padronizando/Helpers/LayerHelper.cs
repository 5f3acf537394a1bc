using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Padronizando.Helpers;

/// <summary>
/// Layers of the drawing, and their colours as KML writes them.
/// </summary>
public static class LayerHelper
{
    /// <summary>Adds the layer when the drawing lacks it; an existing layer is left as it is.</summary>
    public static void CreateLayer(Transaction tr, Database db, string name, short aciColor, string linetype)
    {
        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (layers.Has(name)) return;

        var linetypes = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
        var layer = new LayerTableRecord
        {
            Name = name,
            Color = Color.FromColorIndex(ColorMethod.ByAci, aciColor),
            LinetypeObjectId = linetypes[linetype]
        };
        layers.UpgradeOpen();
        layers.Add(layer);
        tr.AddNewlyCreatedDBObject(layer, true);
    }

    public static void SetCurrentLayer(Database db, string name)
    {
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            db.Clayer = layers[name];
            tr.Commit();
        }
    }

    public static short GetLayerColorIndex(Transaction tr, Database db, string name)
    {
        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        return ((LayerTableRecord)tr.GetObject(layers[name], OpenMode.ForRead)).Color.ColorIndex;
    }

    /// <summary>RGB of the ACI colours 1 to 9.</summary>
    private static readonly int[,] FirstColors =
    {
        { 255, 0, 0 }, { 255, 255, 0 }, { 0, 255, 0 }, { 0, 255, 255 }, { 0, 0, 255 },
        { 255, 0, 255 }, { 255, 255, 255 }, { 128, 128, 128 }, { 192, 192, 192 }
    };

    /// <summary>Brightness of the five shades of each hue in 10–249.</summary>
    private static readonly int[] ShadeValues = { 255, 165, 127, 76, 38 };

    /// <summary>
    /// The KML colour (aabbggrr, opaque) of an ACI colour. 1–9 are fixed; 10–249 are 24 hues 15°
    /// apart, each in five shades, the even index fully saturated and the odd one half; 250–255 are
    /// greys from 51 to 255.
    /// </summary>
    public static string AciToKmlColor(int aci)
    {
        int r, g, b;
        if (aci < 10)
        {
            r = FirstColors[aci - 1, 0];
            g = FirstColors[aci - 1, 1];
            b = FirstColors[aci - 1, 2];
        }
        else if (aci >= 250)
        {
            r = g = b = 51 + (aci - 250) * 204 / 5;
        }
        else
        {
            double hue = (aci / 10 - 1) * 15.0;
            double value = ShadeValues[aci % 10 / 2];
            double saturation = aci % 2 == 0 ? 1.0 : 0.5;
            // HSV to RGB: each channel drops from the value as the hue leaves it.
            int Channel(int n)
            {
                double k = (n + hue / 60) % 6;
                return (int)(value - value * saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1)));
            }
            r = Channel(5);
            g = Channel(3);
            b = Channel(1);
        }
        return $"ff{b:x2}{g:x2}{r:x2}";
    }
}
