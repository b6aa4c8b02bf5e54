// Stand-in of the host's Autodesk.AutoCAD.Runtime API: only what the plug-in uses.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a public method as the command of the given name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>The plug-in's entry: Initialize after loading, Terminate on shutdown.</summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
