// Stand-in for the CAD host's API (RhinoCommon): a plain in-memory document with a layer table and
// an object table, the document events the plug-in listens to, and the console as command line.
// Written from the plug-in's callers; the host program itself is not available here.
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void Write(string message) => Console.Write(message);

        /// <summary>Loads a plug-in as the host does: OnLoad, then its commands become available.</summary>
        public static PlugIns.LoadReturnCode LoadPlugIn(PlugIns.PlugIn plugIn) => plugIn.Load();

        /// <summary>Runs a command of a loaded plug-in by its English name, as if typed.</summary>
        public static Commands.Result RunScript(string commandName) =>
            PlugIns.PlugIn.FindCommand(commandName)?.Run(RhinoDoc.ActiveDoc, Commands.RunMode.Interactive) ?? Commands.Result.UnknownCommand;
    }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }

        public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

        public LayerTable Layers { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; } = new ViewTable();

        public RhinoDoc()
        {
            Layers = new LayerTable(this);
            Objects = new ObjectTable(this);
        }

        /// <summary>Makes a new empty document the active one, as opening a new drawing does.</summary>
        public static RhinoDoc Create() => ActiveDoc = new RhinoDoc();

        internal void OnAdd(RhinoObject obj) => AddRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
        internal void OnDelete(RhinoObject obj) => DeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
        internal void OnSelect(bool selected) => (selected ? SelectObjects : DeselectObjects)?.Invoke(this, new RhinoObjectSelectionEventArgs());
        internal void OnDeselectAll() => DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs());
    }

    public class DocumentSaveEventArgs : EventArgs { }

    public class RhinoDeselectAllObjectsEventArgs : EventArgs { }
}
