/*
 * Viewport and selection helpers that all act on RhinoDoc.ActiveDoc. The ZoomToObject overloads
 * union the geometry bounding boxes of their objects, grow the box by half its size on every side
 * and fit the active viewport to it. The HighlightObject and SelectObjRefs overloads first clear
 * every existing highlight or selection so only the given objects end up marked, then redraw.
 * CheckIfObjRefsArePlanar sorts references by whether their surface is planar.
 */
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;

namespace LayerManagerUI.Helpers
{
    internal class RhinoHelpers
    {
        /// <summary>
        /// Returns Failure as soon as one id is not found, before any zooming.
        /// </summary>
        public static Result ZoomToObject(List<Guid> idList)
        {
            // Starting from Unset lets the first Union take the first object's box as it is.
            Rhino.Geometry.BoundingBox bBox = Rhino.Geometry.BoundingBox.Unset;

            foreach (Guid id in idList)
            {
                var rhObj = RhinoDoc.ActiveDoc.Objects.Find(id);
                if (rhObj == null)
                    return Result.Failure;
                // True asks for an accurate box rather than a quick estimate.
                var geoBBox = rhObj.Geometry.GetBoundingBox(true);
                bBox.Union(geoBBox);
            }

            // Half of each extent; inflating by it on both sides doubles the box, so 10 by 4 by 0
            // grows to 20 by 8 by 0 with the objects in its middle half.
            var offsetX = (bBox.Max.X - bBox.Min.X) * 0.5;
            var offsetY = (bBox.Max.Y - bBox.Min.Y) * 0.5;
            var offsetZ = (bBox.Max.Z - bBox.Min.Z) * 0.5;

            bBox.Inflate(offsetX, offsetY, offsetZ);


            // Without an active view nothing is zoomed and Failure is returned.
            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            if (view == null)
                return Result.Failure;



            view.ActiveViewport.ZoomBoundingBox(bBox);
            view.Redraw();
            return Result.Success;
        }

        public static Result ZoomToObject(ObjRef[] objRefs)
        {
            // A null or empty array returns Failure before any box is built.
            if (objRefs == null || objRefs.Length == 0)
                return Result.Failure;
            
            var bBox = BoundingBox.Unset;

            foreach (var objRef in objRefs)
            {
                var geoBBox = objRef.Object().Geometry.GetBoundingBox(true);
                bBox.Union(geoBBox);
            }

            var offsetX = (bBox.Max.X - bBox.Min.X) * 0.5;
            var offsetY = (bBox.Max.Y - bBox.Min.Y) * 0.5;
            var offsetZ = (bBox.Max.Z - bBox.Min.Z) * 0.5;

            bBox.Inflate(offsetX, offsetY, offsetZ);

            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            if (view == null)
                return Result.Failure;

            view.ActiveViewport.ZoomBoundingBox(bBox);
            view.Redraw();
            return Result.Success;
        }

        /// <summary>
        /// Single-object form with the same half-size margin; rhObj must not be null.
        /// </summary>
        public static Result ZoomToObject(RhinoObject rhObj)
        {
            Rhino.Geometry.BoundingBox bBox = Rhino.Geometry.BoundingBox.Unset;
            var geoBBox = rhObj.Geometry.GetBoundingBox(true);
            bBox.Union(geoBBox);

            var offsetX = (bBox.Max.X - bBox.Min.X) * 0.5;
            var offsetY = (bBox.Max.Y - bBox.Min.Y) * 0.5;
            var offsetZ = (bBox.Max.Z - bBox.Min.Z) * 0.5;

            bBox.Inflate(offsetX, offsetY, offsetZ);


            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            if (view == null)
                return Result.Failure;



            view.ActiveViewport.ZoomBoundingBox(bBox);
            view.Redraw();
            return Result.Success;
        }

        /// <summary>
        /// Clears the highlight on every document object first, so after the call only rhObj is
        /// highlighted; then all views are redrawn.
        /// </summary>
        public static void HighlightObject(RhinoObject rhObj)
        {
            foreach (var item in RhinoDoc.ActiveDoc.Objects)
                item.Highlight(false);

            rhObj.Highlight(true);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        public static void HighlightObject(ObjRef objRef)
        {
            var activeDoc = RhinoDoc.ActiveDoc;

            // 1. Remove previous highlights
            foreach (var item in activeDoc.Objects)
                item.Highlight(false);

            // 2. Apply highlight
            var rhObj = activeDoc.Objects.FindId(objRef.ObjectId);
            // An id that no longer resolves leaves nothing highlighted, but the earlier clearing
            // and the redraw still happen.
            if (rhObj != null)
                rhObj.Highlight(true);

            activeDoc.Views.Redraw();
            
        }

        public static void HighlightObject(ObjRef[] objRefs)
        {
            var activeDoc = RhinoDoc.ActiveDoc;

            // 1. Remove previous highlights
            foreach (var item in activeDoc.Objects)
                item.Highlight(false);

            // 2. Apply highlight
            foreach (var objRef in objRefs)
            {
                var rhObj = activeDoc.Objects.FindId(objRef.ObjectId);
                if (rhObj != null)
                    rhObj.Highlight(true);
            }

            activeDoc.Views.Redraw();
        }

        /// <summary>
        /// Deselects everything currently selected, leaving lights and grips out of the lookup,
        /// then selects objRef, so the selection is replaced rather than extended.
        /// </summary>
        public static void SelectObjRefs(ObjRef objRef)
        {
            var activeDoc = RhinoDoc.ActiveDoc;

            foreach (var item in activeDoc.Objects.GetSelectedObjects(false, false))
                activeDoc.Objects.Select(item.Id, false);

            activeDoc.Objects.Select(objRef);
            activeDoc.Views.Redraw();
        }

        public static void SelectObjRefs(List<ObjRef> objRefs)
        {
            var activeDoc = RhinoDoc.ActiveDoc;

            foreach (var item in activeDoc.Objects.GetSelectedObjects(false, false))
                activeDoc.Objects.Select(item.Id, false);

            foreach (var objRef in objRefs)
            {
                activeDoc.Objects.Select(objRef);
            }

            activeDoc.Views.Redraw();
        }

        /// <summary>
        /// Appends each reference whose single surface is planar to objRefsPlanar without clearing
        /// it first, and returns true only if every reference qualified. An empty list returns true
        /// and adds nothing.
        /// </summary>
        public static bool CheckIfObjRefsArePlanar(List<ObjRef> objRefs, ref List<ObjRef> objRefsPlanar)
        {
            var containsOnlyPlanar = true;

            // A ref with no single surface counts as not planar.
            foreach (var objRef in objRefs)
                if (objRef.Surface()?.IsPlanar() == true)
                    objRefsPlanar.Add(objRef);
                else
                    containsOnlyPlanar = false;

            return containsOnlyPlanar;
        }
    }
}
