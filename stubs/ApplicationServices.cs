// Stand-in for the CAD host's Autodesk.AutoCAD.ApplicationServices API: only the members this
// project calls. Written for this repository from its callers; it is not the host's library.
using System;
using System.Collections.Generic;
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        /// <summary>System variables with the host's usual starting values.</summary>
        static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["CMDECHO"] = (short)1,
            ["ANGBASE"] = 0.0,
            ["OSMODE"] = (short)4133,
            ["INSUNITS"] = (short)4,
            ["TILEMODE"] = (short)1,
            ["PRODUCT"] = "AutoCAD",
            ["ACADVER"] = "25.0s",
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Late-bound, as the host's COM preferences object.</summary>
        public static object Preferences { get; } = new AcadPreferences();

        /// <summary>Late-bound, as the host's COM application object.</summary>
        public static object AcadApplication { get; } = new AcadApplicationObject();

        public static object GetSystemVariable(string name) =>
            SystemVariables.TryGetValue(name, out var value) ? value : throw new ArgumentException("eInvalidInput", name);

        public static void SetSystemVariable(string name, object value)
        {
            GetSystemVariable(name);
            SystemVariables[name] = value;
        }

        /// <summary>Shows the WPF window; Mono has no WPF, so under Mono this fails.</summary>
        public static bool? ShowModalWindow(Window formToShow) => formToShow.ShowDialog();

        /// <summary>The stand-in has no alert box: the text goes to the command line.</summary>
        public static void ShowAlertDialog(string message) => Console.Write("\n[ALERT] " + message);
    }

    public class AcadApplicationObject
    {
        public string Version => "25.0s";
        /// <summary>Loaded menu groups; none at start.</summary>
        public List<AcadMenuGroup> MenuGroups { get; } = new List<AcadMenuGroup>();
    }

    public class AcadMenuGroup
    {
        public string Name { get; set; }
        public string MenuFileName { get; set; }
    }

    public class AcadPreferences
    {
        public AcadPreferencesFiles Files { get; } = new AcadPreferencesFiles();
    }

    public class AcadPreferencesFiles
    {
        public string SupportPath { get; set; } = "";
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
        public event EventHandler<DocumentCollectionEventArgs> DocumentBecameCurrent;

        internal void RaiseDocumentBecameCurrent(Document document) =>
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(document));
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }

        /// <summary>The stand-in has no LISP or command processor: it prints the string as sent.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            Console.Write("\n" + command);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static bool? ShowModalWindow(System.Windows.Window formToShow) =>
            ApplicationServices.Application.ShowModalWindow(formToShow);
    }
}
