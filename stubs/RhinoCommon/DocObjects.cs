// Stand-in for the CAD host's API (RhinoCommon): layers, objects, their attributes and user strings.
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

namespace Rhino.DocObjects
{
    /// <summary>
    /// The values here are 0, 1 and 2, whereas RhinoCommon's flag values give Point 1 and Surface 8
    /// and list many more kinds.
    /// </summary>
    public enum ObjectType { None, Point, Surface }

    /// <summary>Key-value strings attached to a layer or to an object's attributes.</summary>
    public abstract class UserStringHolder
    {
        private readonly NameValueCollection _userStrings = new NameValueCollection();

        public bool SetUserString(string key, string value)
        {
            if (value == null) _userStrings.Remove(key);
            else _userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => _userStrings[key];
        public NameValueCollection GetUserStrings() => new NameValueCollection(_userStrings);
        public void DeleteAllUserStrings() => _userStrings.Clear();
    }

    public class Layer : UserStringHolder
    {
        internal RhinoDoc Document { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
        public int Index { get; internal set; } = -1;
        public Guid ParentLayerId { get; set; }
        public bool IsDeleted { get; internal set; }
        public bool IsVisible { get; set; } = true;
        public Color Color { get; set; } = Color.Black;

        public void ClearId() => Id = Guid.Empty;

        /// <summary>Direct children of this layer in the document; null when it has none.</summary>
        public Layer[] GetChildren()
        {
            if (Document == null || Id == Guid.Empty) return null;
            var children = Document.Layers.Where(l => !l.IsDeleted && l.ParentLayerId == Id).ToArray();
            return children.Length == 0 ? null : children;
        }
    }

    public class ObjectAttributes : UserStringHolder
    {
        public int LayerIndex { get; set; }
    }

    public class RhinoObject
    {
        internal RhinoDoc Document { get; set; }
        public Guid Id { get; internal set; }
        public ObjectAttributes Attributes { get; set; } = new ObjectAttributes();
        public GeometryBase Geometry { get; internal set; }
        public bool IsDeleted { get; internal set; }
        internal bool IsSelected { get; set; }

        /// <summary>
        /// This only reports whether the object is in a document and not deleted. Edits to
        /// Attributes already hold here, since the object keeps that very instance. In RhinoCommon
        /// they reach the document only through this call.
        /// </summary>
        public bool CommitChanges() => Document != null && !IsDeleted;
        /// <summary>
        /// The body is empty here, whereas RhinoCommon highlights the object in the viewports.
        /// </summary>
        public void Highlight(bool enable) { }
    }

    public class ObjRef
    {
        private readonly RhinoDoc _doc;
        private readonly RhinoObject _object;

        public ObjRef(RhinoObject rhinoObject) { _object = rhinoObject; _doc = rhinoObject?.Document; ObjectId = rhinoObject?.Id ?? Guid.Empty; }
        public ObjRef(RhinoDoc doc, Guid objectId) { _doc = doc; ObjectId = objectId; }

        public Guid ObjectId { get; }
        public RhinoObject Object() => _object ?? _doc?.Objects.FindId(ObjectId);
        public Surface Surface() => Object()?.Geometry as Surface;
    }

    public class ObjectEnumeratorSettings { }

    public class RhinoObjectEventArgs : EventArgs
    {
        public RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }
        public RhinoObject TheObject { get; }
    }

    public class RhinoObjectSelectionEventArgs : EventArgs { }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc _doc;
        private readonly List<Layer> _layers = new List<Layer>();
        internal LayerTable(RhinoDoc doc) { _doc = doc; }

        public Layer this[int index] => _layers[index];
        /// <summary>
        /// A document here starts with no layer, so the index stays -1 until the first Add. A Rhino
        /// document always has a current layer.
        /// </summary>
        public int CurrentLayerIndex { get; private set; } = -1;
        public Layer CurrentLayer => CurrentLayerIndex >= 0 ? _layers[CurrentLayerIndex] : null;

        /// <summary>Adds the layer and returns its index; -1 when a sibling already has its name.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name)) return -1;
            if (_layers.Any(l => !l.IsDeleted && l.Name == layer.Name && l.ParentLayerId == layer.ParentLayerId)) return -1;
            if (layer.Id == Guid.Empty || FindId(layer.Id) != null) layer.Id = Guid.NewGuid();
            layer.Document = _doc;
            layer.Index = _layers.Count;
            _layers.Add(layer);
            if (CurrentLayerIndex < 0) CurrentLayerIndex = layer.Index;
            return layer.Index;
        }

        public Layer FindId(Guid id) => _layers.FirstOrDefault(l => !l.IsDeleted && id != Guid.Empty && l.Id == id);

        public bool SetCurrentLayerIndex(int index, bool quiet)
        {
            if (index < 0 || index >= _layers.Count || _layers[index].IsDeleted) return false;
            CurrentLayerIndex = index;
            return true;
        }

        /// <summary>A layer that holds objects or is current is not deleted.</summary>
        public bool Delete(Layer layer, bool quiet)
        {
            if (layer == null || layer.IsDeleted || layer.Index == CurrentLayerIndex) return false;
            if (_doc.Objects.FindByLayer(layer).Length > 0) return false;
            layer.IsDeleted = true;
            return true;
        }

        public IEnumerator<Layer> GetEnumerator() => _layers.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { _doc = doc; }

        /// <summary>Adds an object on the current layer, or on the attributes' layer, and raises the add event.</summary>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes = null)
        {
            var obj = new RhinoObject { Document = _doc, Id = Guid.NewGuid(), Geometry = geometry ?? new Rhino.Geometry.Point(), Attributes = attributes ?? new ObjectAttributes { LayerIndex = _doc.Layers.CurrentLayerIndex } };
            _objects.Add(obj);
            _doc.OnAdd(obj);
            return obj.Id;
        }

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            if (obj.IsSelected) Select(objectId, false);
            obj.IsDeleted = true;
            _doc.OnDelete(obj);
            return true;
        }

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => !o.IsDeleted && o.Id == id);
        public RhinoObject Find(Guid id) => FindId(id);

        public RhinoObject[] FindByLayer(Layer layer) =>
            layer == null ? [] : _objects.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.Index).ToArray();

        /// <summary>
        /// The settings are ignored here, so every object that is not deleted comes back.
        /// RhinoCommon filters by them.
        /// </summary>
        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
            _objects.Where(o => !o.IsDeleted).ToList();

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => !o.IsDeleted && o.IsSelected).ToList();

        /// <summary>Selects or deselects an object and raises the selection event, as a pick does.</summary>
        public bool Select(Guid objectId, bool select)
        {
            var obj = FindId(objectId);
            if (obj == null || obj.IsSelected == select) return false;
            obj.IsSelected = select;
            _doc.OnSelect(select);
            return true;
        }

        public bool Select(ObjRef objref) => Select(objref.ObjectId, true);

        public int Select(IEnumerable<ObjRef> objRefs) => objRefs.Count(Select);

        public int UnselectAll()
        {
            var selected = _objects.Where(o => o.IsSelected).ToList();
            foreach (var obj in selected) obj.IsSelected = false;
            _doc.OnDeselectAll();
            return selected.Count;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.Where(o => !o.IsDeleted).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
