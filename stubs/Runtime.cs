// Stand-in for the CAD host's Autodesk.AutoCAD.Runtime API: only the members this project calls.
// Written for this repository from its callers; it is not the host's library.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Created and initialised by the host when it loads the plug-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum CommandFlags { Modal = 0 }

    /// <summary>Marks a method the host runs when its global name is typed.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    public class RXClass
    {
        internal RXClass(string dxfName) { DxfName = dxfName; }
        public string DxfName { get; }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByAci = 195 }

    public class Color
    {
        public short ColorIndex { get; private set; }
        public static Color FromColorIndex(ColorMethod method, short colorIndex) => new Color { ColorIndex = colorIndex };
    }
}
