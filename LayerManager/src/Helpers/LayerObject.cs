using LayerManager.Doc;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;


namespace LayerManager.Helpers {
    /// <summary>
    /// As a struct it is copied on assignment; the copy still refers to the same RhinoObjectIds
    /// list.
    /// </summary>
    internal struct LayerObject {
        /// <summary>
        /// Lama id of the layer this object will be stored on.
        /// </summary>
        internal Guid LayerLamaId { get; set; }

        /// <summary>
        /// Id's of Rhino Objects to be sourced from.
        /// </summary>
        internal List<Guid> RhinoObjectIds { get; set; }

        /// <summary>
        /// Get a layer object with everything it contains.
        /// </summary>
        /// <param name="layer"></param>
        internal LayerObject(Layer layer) {
            this.RhinoObjectIds = new List<Guid>();
            this.LayerLamaId = layer.GetLamaId();
            // Takes a snapshot of the object ids at construction time so SetLayer can later move
            // the same objects back, even after they have been moved off the layer.
            this.GetRhinoObjectIds();
        }

        /// <summary>
        /// Get all object ids from a layer
        /// </summary>
        private void GetRhinoObjectIds() {
            var layer = RhinoHelpers.FindLayerByLamaId(this.LayerLamaId);
            if (layer == null) return;
            var rhObjs = Rhino.RhinoDoc.ActiveDoc.Objects.FindByLayer(layer);
            if (rhObjs == null || rhObjs.Length == 0) return;
            // The ids are stored rather than the objects, so objects deleted in the meantime are
            // skipped in SetLayer.
            this.RhinoObjectIds = rhObjs.Select(r => r.Id).ToList();
        }

        /// <summary>
        /// Set all objects on a layer
        /// </summary>
        internal void SetLayer() {
            var layer = RhinoHelpers.FindLayerByLamaId(this.LayerLamaId);
            if (layer == null) return;

            foreach (Guid rhObjectId in this.RhinoObjectIds) {
                var rhObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(rhObjectId);
                if (rhObj == null) continue;
                rhObj.SetLayer(layer);
            }
        }
    }
}
