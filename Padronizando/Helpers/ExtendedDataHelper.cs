using Autodesk.AutoCAD.DatabaseServices;

namespace Padronizando.Helpers;

/// <summary>
/// Extended data (xdata) of one registered application on an entity.
/// </summary>
public static class ExtendedDataHelper
{
    /// <summary>
    /// Registers the application when needed and gives the entity [1001 appName][1000 value]; the
    /// palette's LISP and INSERIRLEGENDA read the value as the first 1000 entry.
    /// </summary>
    public static void SetExtendedData(Transaction tr, Database db, Entity entity, string appName, string value)
    {
        var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
        if (!apps.Has(appName))
        {
            var app = new RegAppTableRecord { Name = appName };
            apps.UpgradeOpen();
            apps.Add(app);
            tr.AddNewlyCreatedDBObject(app, true);
        }
        entity.XData = new ResultBuffer(new TypedValue(1001, appName), new TypedValue(1000, value));
    }
}
