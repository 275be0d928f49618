// Stand-in for the CAD host's API (RhinoCommon): commands, plug-ins, file archives, views and
// dialogs. Views draw nothing, dialogs answer cancel, object picking returns nothing picked.
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Failure, UnknownCommand }
    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.PlugIns
{
    /// <summary>
    /// Only Success is declared here, whereas RhinoCommon also has error codes.
    /// </summary>
    public enum LoadReturnCode { Success }

    public abstract class PlugIn
    {
        private static readonly List<Commands.Command> _commands = new List<Commands.Command>();

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual bool ShouldCallWriteDocument(FileIO.FileWriteOptions options) => false;
        protected virtual void WriteDocument(RhinoDoc doc, FileIO.BinaryArchiveWriter archive, FileIO.FileWriteOptions options) { }
        protected virtual void ReadDocument(RhinoDoc doc, FileIO.BinaryArchiveReader archive, FileIO.FileReadOptions options) { }

        /// <summary>Calls OnLoad and registers every command class of the plug-in's assembly.</summary>
        internal LoadReturnCode Load()
        {
            string errorMessage = null;
            var code = OnLoad(ref errorMessage);
            if (code != LoadReturnCode.Success) return code;
            foreach (var type in GetType().Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Commands.Command).IsAssignableFrom(t)))
                _commands.Add((Commands.Command)Activator.CreateInstance(type));
            return code;
        }

        internal static Commands.Command FindCommand(string englishName) =>
            _commands.LastOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Rhino.Collections
{
    /// <summary>A named dictionary of values that a document archive keeps.</summary>
    public class ArchivableDictionary : Dictionary<string, object>
    {
        private readonly int _version;
        private readonly string _name;
        public ArchivableDictionary(int version, string name) { _version = version; _name = name; }
        public bool Set(string key, string value) { this[key] = value; return true; }

        internal ArchivableDictionary Clone()
        {
            var copy = new ArchivableDictionary(_version, _name);
            foreach (var pair in this) copy[pair.Key] = pair.Value;
            return copy;
        }
    }
}

namespace Rhino.FileIO
{
    /// <summary>Keeps what is written, in order, so that a reader made from it reads it back.</summary>
    public class BinaryArchiveWriter
    {
        internal List<object> Items { get; } = new List<object>();
        public void Write3dmChunkVersion(int major, int minor) => Items.Add((major, minor));
        public void WriteDictionary(Collections.ArchivableDictionary dictionary) => Items.Add(dictionary.Clone());
    }

    public class BinaryArchiveReader
    {
        private readonly Queue<object> _items;
        public BinaryArchiveReader(BinaryArchiveWriter written) { _items = new Queue<object>(written.Items); }

        public bool Read3dmChunkVersion(out int major, out int minor)
        {
            (major, minor) = (ValueTuple<int, int>)_items.Dequeue();
            return true;
        }
        public Collections.ArchivableDictionary ReadDictionary() => ((Collections.ArchivableDictionary)_items.Dequeue()).Clone();
    }

    public class FileWriteOptions
    {
        /// <summary>
        /// Both flags are always false here, so every write acts as a full save. In RhinoCommon
        /// they follow the host's save command.
        /// </summary>
        public bool WriteGeometryOnly { get; }
        public bool WriteSelectedObjectsOnly { get; }
    }

    public class FileReadOptions
    {
        /// <summary>
        /// Both flags are always false here, so every read acts as opening a file, never an import.
        /// </summary>
        public bool ImportMode { get; }
        public bool ImportReferenceMode { get; }
    }
}

namespace Rhino.Display
{
    public class ViewTable
    {
        public RhinoView ActiveView { get; set; } = new RhinoView();
        public void Redraw() { }
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
        public void Redraw() { }
    }

    public class RhinoViewport
    {
        /// <summary>
        /// No view moves here: the result only tells whether the box is valid. RhinoCommon zooms
        /// the viewport to the box.
        /// </summary>
        public bool ZoomBoundingBox(BoundingBox box) => box.IsValid;
    }
}

namespace Rhino.UI
{
    public static class Dialogs
    {
        /// <summary>No dialog can be shown here: it answers cancel and leaves the colour.</summary>
        public static bool ShowColorDialog(ref System.Drawing.Color color) => false;
    }
}

namespace Rhino.Input
{
    public enum GetResult { Cancel }
}

namespace Rhino.Input.Custom
{
    /// <summary>Object picking in the viewport; nothing can be picked here, so it answers cancel.</summary>
    public class GetObject
    {
        public void SetCommandPrompt(string prompt) { }
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }
        public GetResult Get() => GetResult.Cancel;
        public Commands.Result CommandResult() => Commands.Result.Cancel;
        public ObjRef Object(int index) => null;
    }
}
