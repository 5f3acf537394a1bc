using Autodesk.AutoCAD.ApplicationServices;

namespace Padronizando.Helpers;

/// <summary>
/// Sets each system variable, given as name, value, name, value, …, and puts every one back to its
/// former value on Dispose.
/// </summary>
public sealed class SystemVarScope : IDisposable
{
    private readonly List<KeyValuePair<string, object>> _saved = new List<KeyValuePair<string, object>>();

    public SystemVarScope(params object[] namesAndValues)
    {
        for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
        {
            var name = (string)namesAndValues[i];
            _saved.Add(new KeyValuePair<string, object>(name, Application.GetSystemVariable(name)));
            Application.SetSystemVariable(name, namesAndValues[i + 1]);
        }
    }

    public void Dispose()
    {
        // Restored in reverse order, so a variable given twice ends at its first former value.
        for (int i = _saved.Count - 1; i >= 0; i--)
            Application.SetSystemVariable(_saved[i].Key, _saved[i].Value);
    }
}
