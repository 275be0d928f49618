/*
 * Contract for tables tied to Rhino document objects: remove an object's row, write the objects,
 * and list them.
 */
using Rhino;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;

namespace LayerManager.Data {
    public interface IRhinoTable {
        void RemoveRow(Rhino.DocObjects.RhinoObject rhObj);

        void WriteRhinoObjects();
        List<Rhino.DocObjects.RhinoObject> GetRhinoObjects();
    }
}
