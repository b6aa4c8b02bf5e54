// Stand-in of the host's Autodesk.AutoCAD.ApplicationServices API: only what the plug-in uses, plus
// the members marked "host side", with which a program that plays the host opens drawings and
// raises the host's events.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The host application: its drawings, system variables and events.</summary>
    public static class Application
    {
        private static readonly Dictionary<string, object> Variables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "VIEWSIZE", 100.0 } };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static event EventHandler Idle;

        /// <summary>Never raised here: nothing changes a system variable.</summary>
        public static event EventHandler<SystemVariableChangedEventArgs> SystemVariableChanged { add { } remove { } }

        public static object GetSystemVariable(string name)
        {
            if (name == null || !Variables.TryGetValue(name, out object value))
            {
                throw new ArgumentException("No system variable named '" + name + "'.");
            }
            return value;
        }

        /// <summary>Host side: the host has nothing to do.</summary>
        public static void RaiseIdle()
        {
            Idle?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>The same host application as Core.Application.</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
    }

    public sealed class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        public event EventHandler<DocumentCollectionEventArgs> DocumentToBeDestroyed;

        /// <summary>Host side: opens the drawing as the active document.</summary>
        public Document Open(Database db)
        {
            MdiActiveDocument = new Document(db);
            return MdiActiveDocument;
        }

        /// <summary>Host side: closes the document.</summary>
        public void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            if (MdiActiveDocument == doc)
            {
                MdiActiveDocument = null;
            }
        }
    }

    public sealed class Document
    {
        private readonly Queue<string> _sent = new Queue<string>();

        internal Document(Database db)
        {
            Database = db;
            Editor = new Editor(db);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public event EventHandler<CommandEventArgs> CommandWillStart;

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Queues the string to run as if typed once the current command returns.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            _sent.Enqueue(command);
        }

        /// <summary>Host side: the next string sent to execute, or null.</summary>
        public string TakeSentString() => _sent.Count > 0 ? _sent.Dequeue() : null;

        /// <summary>Host side: a command is about to start.</summary>
        public void RaiseCommandWillStart(string globalCommandName)
        {
            CommandWillStart?.Invoke(this, new CommandEventArgs(globalCommandName));
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public sealed class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public sealed class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public sealed class SystemVariableChangedEventArgs : EventArgs
    {
        public string Name { get; }
    }
}
