using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace Padronizando.Helpers;

/// <summary>
/// Makes a command's changes one undo step, from creation to Dispose. The name only tells the
/// reader which command the step belongs to.
/// </summary>
public sealed class UndoScope : IDisposable
{
    private readonly Editor _editor;

    public UndoScope(string name)
    {
        _editor = Application.DocumentManager.MdiActiveDocument.Editor;
        _editor.Command("_.UNDO", "_BEGIN");
    }

    public void Dispose()
    {
        _editor.Command("_.UNDO", "_END");
    }
}
