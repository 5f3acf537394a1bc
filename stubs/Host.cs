// Stand-in for the CAD host program: it does the host's part in loading a plug-in and running its
// commands, and no more. Written for this repository; it is not the host.
//
//   mono AcadStandIn.exe <plug-in.dll>     then one command name a line on standard input
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

internal static class Host
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: AcadStandIn.exe <plug-in.dll>");
            return 1;
        }

        Type[] types;
        try { types = Assembly.LoadFrom(args[0]).GetTypes(); }
        // Types that cannot load here (the WPF windows, under Mono) are left out.
        catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }

        var document = new Document(new Database());
        Application.DocumentManager.MdiActiveDocument = document;

        var applications = types
            .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (IExtensionApplication)Activator.CreateInstance(t))
            .ToList();
        applications.ForEach(a => a.Initialize());
        Application.DocumentManager.RaiseDocumentBecameCurrent(document);

        var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var method in types.SelectMany(t => t.GetMethods()))
        {
            var attribute = method.GetCustomAttribute<CommandMethodAttribute>();
            if (attribute != null) commands[attribute.GlobalName] = method;
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var name = line.Trim();
            if (name.Length == 0) continue;
            document.Editor.WriteMessage("\nCommand: " + name);
            if (!commands.TryGetValue(name, out var command))
            {
                document.Editor.WriteMessage($"\nUnknown command \"{name}\".");
                continue;
            }
            try
            {
                command.Invoke(command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType), null);
            }
            catch (System.Exception ex)
            {
                document.Editor.WriteMessage("\n" + ((ex as TargetInvocationException)?.InnerException ?? ex).Message);
            }
        }

        applications.ForEach(a => a.Terminate());
        Console.WriteLine();
        return 0;
    }
}
