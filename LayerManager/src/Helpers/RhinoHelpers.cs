/*
 * Extension and static helpers over the active Rhino document: listing and filtering objects,
 * finding, creating and deleting layers, and reading and writing user strings on objects and
 * layers. Layers are matched by a Lama id kept in their own user string "Id", not by Rhino's layer
 * id. Creating a layer adds it and then looks it up again by that id. Object user strings are
 * keyed by a column id or by "Element". List values are parsed with ToList and written back with
 * ConcatToString. The Default and Multiple layers have fixed ids and are created under the layer
 * whose Lama id is LamaData.Id.
 */
using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Helpers {
    public static class RhinoHelpers {
        /// <summary>
        /// Returns all Rhino ObjRefs of the active document.
        /// </summary>
        internal static ObjRef[] GetObjRefs() {
            // Each object is wrapped in an ObjRef so the ObjRef-based filters below can take the
            // result.
            return Rhino.RhinoDoc.ActiveDoc.Objects.Cast<RhinoObject>()
                .Select(i => new ObjRef(i)).ToArray();
        }

        /// <summary>
        /// Returns all Rhino objects of the active document.
        /// </summary>
        internal static List<RhinoObject> GetRhinoObjects() {
            return Rhino.RhinoDoc.ActiveDoc.Objects.GetObjectList(
                new ObjectEnumeratorSettings()).ToList();
        }

        /// <summary>
        /// Returns all selected Rhino ObjRefs.
        /// </summary>
        internal static ObjRef[] GetSelectedObjRefs() {
            // The two false arguments leave lights and grips out of the selection.
            return Rhino.RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false)
                .Select(i => new ObjRef(i)).ToArray();
        }

        /// <summary>
        /// Returns all selected Rhino objects.
        /// </summary>
        internal static List<RhinoObject> GetSelectedRhinoObjects() {
            return Rhino.RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false).ToList();
        }

        /// <summary>
        /// Returs Rhino Object by Guid ID. Returns null if not found.
        /// </summary>
        internal static RhinoObject FindObjectByID(Guid objectID) {
            return Rhino.RhinoDoc.ActiveDoc.Objects.FindId(objectID);
        }

        internal static void SetLayer(this RhinoObject rhObj, Layer layer) {
            // Only the layer index changes; CommitChanges applies the edited attributes to the
            // object in the document.
            rhObj.Attributes.LayerIndex = layer.Index;
            rhObj.CommitChanges();
        }

        /// <summary>
        /// Find a Layer by a key-value pair in its UserStrings.
        /// </summary>
        internal static Layer FindLayerByLamaId(Guid layerGuid) {
            // An empty id returns null at once, so no layer can be found by an empty id, including
            // a layer whose id was reset by ClearLamaId.
            if (layerGuid.ToString() == Guid.Empty.ToString()) return null;

            // Ids are compared in string form and deleted layers are skipped. If several layers
            // carry the same Lama id, the first one in the table wins.
            return Rhino.RhinoDoc.ActiveDoc.Layers
                .Where(l => !l.IsDeleted && l.GetLamaId().ToString() == layerGuid.ToString())
                .FirstOrDefault();
        }

        /// <summary>
        /// The Rhino layer id is set to the same Guid as the Lama id. The layer is looked up again
        /// after Add, so the caller gets the layer as stored in the table, or null if none matches.
        /// </summary>
        private static Layer CreateLayer(Guid layerGuid, string layerName) {
            var layer = new Layer();
            layer.Name = layerName;
            layer.Id = layerGuid;
            layer.SetLamaId(layerGuid);
            Rhino.RhinoDoc.ActiveDoc.Layers.Add(layer);

            return FindLayerByLamaId(layerGuid);
        }

        private static Layer CreateLayer(Guid layerGuid, string layerName, Guid parentLayerID) {
            // The parent is found by its Lama id. If it is missing, nothing is created and null is
            // returned; otherwise the child is linked through the parent's Rhino id.
            var parentLayer = FindLayerByLamaId(parentLayerID);
            if (parentLayer == null) return null;

            var layer = new Layer();
            layer.ParentLayerId = parentLayer.Id;
            layer.Name = layerName;
            layer.Id = layerGuid;
            layer.SetLamaId(layerGuid);
            Rhino.RhinoDoc.ActiveDoc.Layers.Add(layer);

            return FindLayerByLamaId(layerGuid);
        }

        internal static void DeleteLamaLayer(Guid layerGuid) {
            var layer = FindLayerByLamaId(layerGuid);
            // An unknown id does nothing.
            if (layer == null) return;
            DeleteLamaLayer(layer);
        }

        internal static void DeleteLamaLayer(Layer layer) {
            if (layer == null) return;

            var rhObjs = Rhino.RhinoDoc.ActiveDoc.Objects.FindByLayer(layer);

            // Objects are moved to the Default layer first because a layer that still holds
            // objects cannot be deleted. It is looked up while the ids are still set, so that
            // deleting the Lama layer or the Default layer itself still finds it.
            if (rhObjs != null && rhObjs.Length > 0) {
                var defaultLayer = FindOrCreateDefaultLayer();
                foreach (var rhObj in rhObjs)
                    rhObj.SetLayer(defaultLayer);
            }

            // Once the Lama id is reset, FindLayerByLamaId no longer matches this layer.
            layer.ClearId();
            layer.ClearLamaId();

            // The true argument asks Rhino to delete quietly, without warning messages.
            Rhino.RhinoDoc.ActiveDoc.Layers.Delete(layer, true);
        }

        /// <summary>
        /// Find a layer by Lama Id. Can return null if not found.
        /// </summary>
        internal static Layer FindOrCreateLayer(Guid layerGuid, string layerName) => FindLayerByLamaId(layerGuid) ?? CreateLayer(layerGuid, layerName);

        /// <summary>
        /// Find a layer by Lama Id. Can return null if not found.
        /// </summary>
        internal static Layer FindOrCreateLayer(Guid layerGuid, string layerName, Guid parentLayerID) => FindLayerByLamaId(layerGuid) ?? CreateLayer(layerGuid, layerName, parentLayerID);

        /// <summary>
        /// Both layers hang under the layer whose Lama id is LamaData.Id. If that layer is absent
        /// and the fixed id is not found, the result is null.
        /// </summary>
        internal static Layer FindOrCreateDefaultLayer() => FindOrCreateLayer(Guid.Parse("b7385332-e466-4f17-83e4-2114f409dc33"), "Default", LamaData.Id);
        internal static Layer FindOrCreateMultipleLayer() => FindOrCreateLayer(Guid.Parse("a6686568-ce3c-4e88-85c6-917f20c19153"), "Multiple", LamaData.Id);

        /// <summary>
        /// These literals must match the ids in the two finders above, or the checks stop
        /// recognising the layers they create.
        /// </summary>
        internal static bool IsDefaultLayer(this Layer layer) => layer.GetLamaId().ToString() == "b7385332-e466-4f17-83e4-2114f409dc33";
        internal static bool IsMultipleLayer(this Layer layer) => layer.GetLamaId().ToString() == "a6686568-ce3c-4e88-85c6-917f20c19153";
        internal static bool IsLamaLayer(this Layer layer) => layer.GetLamaId().ToString() == LamaData.Id.ToString();

        /// <summary>
        /// Depth-first flattening of the whole subtree. Direct children come first, then each
        /// child's descendants are appended. For example, if A has B and C and B has D, the result
        /// is [B, C, D]. Returns null rather than an empty list when there are no children.
        /// </summary>
        internal static List<Layer> GetAllChildren(this Layer parentLayer) {
            if (parentLayer == null) return null;

            var childLayers = parentLayer.GetChildren();
            if (childLayers == null || childLayers.Length == 0) return null;

            var layers = childLayers.ToList();
            foreach (var chLayer in childLayers) {
                var allChildren = GetAllChildren(chLayer);
                if (allChildren == null) continue;
                layers.AddRange(allChildren);
            }

            return layers;
        }

        /// <summary>
        /// Only the objects move; oldLayer itself stays in the table. An empty oldLayer is a no-op.
        /// </summary>
        internal static void ChangeLayerTo(this Layer oldLayer, Layer newLayer) {
            var rhObjs = Rhino.RhinoDoc.ActiveDoc.Objects.FindByLayer(oldLayer);

            if (rhObjs == null || rhObjs.Length == 0) return;

            foreach (var rhObj in rhObjs) {
                rhObj.SetLayer(newLayer);
            }
        }

        internal static void SetUserString(this RhinoObject rhobj, LamaColumn col, object value) {
            // The key is the leaf column's own id or the class column's referenced table id; any
            // other column type writes nothing.
            switch (col) {
                case LeafColumn lCol: SetUserString(rhobj, lCol.Id.ToString(), value); break;
                case ClassColumn cCol: SetUserString(rhobj, cCol.TableId.ToString(), value); break;
            }
        }

        private static void SetUserString(this RhinoObject rhobj, string attributeName, object value) {
            // A null value leaves any existing string untouched instead of clearing it.
            if (value != null) {
                rhobj.Attributes.SetUserString(attributeName, DataHelpers.ConvertToString(value));
            }
        }

        /// <summary>
        /// A null table writes Guid.Empty, which GetElementId reads back as Guid.Empty, so
        /// GetElementName then returns null.
        /// </summary>
        internal static void SetElementId(this RhinoObject rhobj, RhinoTable rhTable) => rhobj.SetUserString("Element", rhTable?.Id ?? Guid.Empty);
        internal static void SetElementId(this RhinoObject rhobj, Guid elementTableId) => rhobj.SetUserString("Element", elementTableId);

        internal static Guid GetElementId(this RhinoObject rhobj) {
            var attr = rhobj.TryGetUserString("Element");
            // A missing or blank entry reads as Guid.Empty, meaning the object has no element.
            if (string.IsNullOrWhiteSpace(attr))
                return Guid.Empty;
            return (Guid)DataHelpers.ConvertTo(attr, typeof(Guid));
        }

        internal static string GetElementName(this RhinoObject rhobj, LamaTableList lmTables) {
            var elementId = rhobj.GetElementId();
            if (elementId == Guid.Empty)
                return null;

            // Returns null when no tables are given or no table has this id.
            return lmTables?.GetTable(elementId)?.Name;
        }

        internal static string GetElementName(this RhinoObject rhobj) {
            if (LamaDoc.Instance.ActiveLamaData == null) return null;
            return rhobj.GetElementName(LamaDoc.Instance.ActiveLamaData.LamaTables);
        }

        /// <summary>
        /// Removes every user string on the object, including the column values, not only
        /// "Element".
        /// </summary>
        internal static void RemoveElement(this RhinoObject rhobj) => rhobj.Attributes.DeleteAllUserStrings();

        internal static void RemoveUserStringValue(this RhinoObject rhobj, string key, object value) {
            var values = rhobj.TryGetUserStringList<string>(key);
            if (values == null) return;

            // Walks backward so RemoveAt does not shift entries that are still to be checked. For
            // example, [a, b, a] with value a becomes [b]. Every matching entry is removed, not
            // just the first.
            for (int i = values.Count - 1; i >= 0; i--) {
                if (values[i].ToString() == value.ToString())
                    values.RemoveAt(i);
            }
            rhobj.SetUserString(key, values?.ConcatToString() ?? "");
        }

        internal static void SetLamaId(this Layer layer, Guid lamaId) => layer.SetUserString("Id", lamaId.ToString());
        internal static void ClearLamaId(this Layer layer) => layer.SetUserString("Id", Guid.Empty.ToString());

        internal static Guid GetLamaId(this Layer layer) {
            var attr = layer.TryGetUserString("Id");
            return string.IsNullOrWhiteSpace(attr) ? Guid.Empty : (Guid)DataHelpers.ConvertTo(attr, typeof(Guid));
        }

        /// <summary>
        /// Find UserString in RhinoObject by LamaColumn and return value. Can return null if not found.
        /// </summary>
        internal static string TryGetUserString(this RhinoObject rhobj, LamaColumn col) {
            // Uses the same key choice as SetUserString: a leaf column's id or a class column's
            // table id. Keys must match exactly; an unknown column type or a missing key gives
            // null.
            var userStrings = rhobj.Attributes.GetUserStrings();
            string id = string.Empty;
            if (col is LeafColumn lCol) id = lCol.Id.ToString();
            if (col is ClassColumn cCol) id = cCol.TableId.ToString();
            if (string.IsNullOrWhiteSpace(id)) return null;
            foreach (string key in userStrings.Keys)
                if (key == id)
                    return userStrings[key];
            return null;
        }

        /// <summary>
        /// Find UserString in RhinoObject by attribute name and return value. Can return null if not found.
        /// </summary>
        private static string TryGetUserString(this RhinoObject rhobj, string attributeName) {
            var userStrings = rhobj.Attributes.GetUserStrings();
            foreach (string key in userStrings.Keys)
                if (key == attributeName)
                    return userStrings[key];
            return null;
        }

        /// <summary>
        /// Find UserString in Layer for Lama. Can return null if not found.
        /// </summary>
        internal static string TryGetUserString(this Layer layer, string attributeName) {
            var userStrings = layer.GetUserStrings();
            foreach (string key in userStrings.Keys)
                if (key == attributeName)
                    return userStrings[key];
            return null;
        }

        internal static T TryGetUserString<T>(this RhinoObject rhobj, string attributeName) {
            string attr = rhobj.TryGetUserString(attributeName);
            // A missing key passes null to DataHelpers.ConvertTo, so the result for absent keys
            // depends on that converter.
            return (T)DataHelpers.ConvertTo(attr, typeof(T));
        }
        internal static T TryGetUserString<T>(this Layer layer, string attributeName) {
            string attr = layer.TryGetUserString(attributeName);
            return (T)DataHelpers.ConvertTo(attr, typeof(T));
        }


        internal static List<string> TryGetUserStringList(this RhinoObject rhobj, string attributeName) {
            return rhobj.TryGetUserStringList<string>(attributeName);
        }
        internal static List<string> TryGetUserStringList(this Layer layer, string attributeName) {
            return layer.TryGetUserStringList<string>(attributeName);
        }
        internal static List<T> TryGetUserStringList<T>(this RhinoObject rhobj, string attributeName) {
            string value = rhobj.TryGetUserString(attributeName);
            // Blank or missing values give null rather than an empty list, so callers must check
            // for null.
            if (string.IsNullOrWhiteSpace(value)) return null;
            return value.ToList<T>();
        }
        internal static List<T> TryGetUserStringList<T>(this Layer layer, string attributeName) {
            string value = layer.TryGetUserString(attributeName);
            if (string.IsNullOrWhiteSpace(value)) return null;
            return value.ToList<T>();
        }

        /// <summary>
        /// Filter ObjRefs by Key-Value pair of UserStrings.
        /// </summary>
        internal static List<ObjRef> FilterObjectsByUserString(ObjRef[] objRefs, string key, string value) {
            if (objRefs == null) return null;

            var objRefsFiltered = new List<ObjRef>();

            foreach (var objRef in objRefs) {
                // Objects without the key are skipped. An object is added once for each entry in
                // its list that equals value.
                var values = objRef.Object().TryGetUserStringList<string>(key);
                if (values == null || values.Count < 1) continue;

                foreach (var id in values)
                    if (value == id) objRefsFiltered.Add(objRef);
            }

            return objRefsFiltered;
        }

        /// <summary>
        /// Filter ObjRefs by element Guid defined in the UserStrings.
        /// </summary>
        internal static List<ObjRef> FilterObjectsByElement(this ObjRef[] objRefs, Guid elementId) {
            if (objRefs == null) return null;

            var objRefsFiltered = new List<ObjRef>();
            foreach (var objRef in objRefs) {
                // Objects without an element read as Guid.Empty, so passing Guid.Empty selects the
                // objects that have no element.
                var objectElementId = objRef.Object().GetElementId();
                if (objectElementId == elementId)
                    objRefsFiltered.Add(objRef);
            }
            return objRefsFiltered;
        }
    }
}
