using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Padronizando.Helpers;

/// <summary>
/// Prompts on the active drawing; each returns null when the user cancels.
/// </summary>
public static class SelectionHelper
{
    private static Editor Ed => Application.DocumentManager.MdiActiveDocument.Editor;

    /// <summary>The status of the last PromptSelectEntity: OK also when the pick was of another type.</summary>
    public static PromptStatus LastEntityStatus { get; private set; }

    /// <summary>
    /// The picked entity, or null when its DXF name is not among those given; with no names, any
    /// entity is taken.
    /// </summary>
    public static ObjectId? PromptSelectEntity(string message, params string[] dxfNames)
    {
        var result = Ed.GetEntity(new PromptEntityOptions(message));
        LastEntityStatus = result.Status;
        if (result.Status != PromptStatus.OK) return null;
        if (dxfNames.Length > 0 && !dxfNames.Contains(result.ObjectId.ObjectClass.DxfName, StringComparer.OrdinalIgnoreCase))
            return null;
        return result.ObjectId;
    }

    public static Point3d? PromptPoint(string message)
    {
        var result = Ed.GetPoint(new PromptPointOptions(message));
        return result.Status == PromptStatus.OK ? result.Value : (Point3d?)null;
    }

    public static SelectionSet PromptSelectObjects(string message)
    {
        var result = Ed.GetSelection(new PromptSelectionOptions { MessageForAdding = message });
        return result.Status == PromptStatus.OK ? result.Value : null;
    }
}
