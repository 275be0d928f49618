using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using LayerManager.Parser;
using LayerManagerUI.Views;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.PlugIns;
using RhinoWindows.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace LayerManagerUI
{
    public class LayerManagerUIPlugin : PlugIn
    {
        private const int MAJOR = 1;
        private const int MINOR = 0;


        public LayerManagerUIPlugin()
        {
            Instance = this;
        }

        public static LayerManagerUIPlugin Instance { get; private set; }

        private LamaDockBar _lamaPanel;

        private bool _onLoad = true;

        ///<summary>
        ///Called when the plug-in is being loaded.
        ///You must override this method to add your own plug-in loading logic.
        ///When overriding, your method should return one of the following values.</summary>
        ///<param name="errorMessage">If return value is LoadReturnCode.ErrorShowDialog or LoadReturnCode.ErrorSilent,
        ///set errorMessage to a description of the error. The message will be displayed to
        ///the user if return code is LoadReturnCode.ErrorShowDialog.</param>
        ///<returns>
        ///LoadReturnCode.ErrorShowDialog =  Do not load the plug-in. Rhino.exe will display a dialog box showing your error string.
        ///LoadReturnCode.ErrorSilent = Do not load the plug-in. Rhino.exe will not report an error.
        ///LoadReturnCode.SuccessDoNotLoad = Plug-in successfully processed this function and does not want to be loaded.
        ///LoadReturnCode.Success = Plug-in is loading and should stay in memory.
        ///</returns>

        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            CreateLamaPanel();
            RhinoDoc.BeginSaveDocument += RhinoDoc_BeginSaveDocument;
            RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
            RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
            RhinoDoc.UndeleteRhinoObject += RhinoDoc_UnDeleteRhinoObject;
            LamaDoc.Instance.OnStartedEvent += LamaPanel_Start;
            LamaDoc.Instance.OnStopEvent += LamaPanel_Stop;
            LamaDoc.Instance.OnStoppedEvent += LamaPanel_Stopped;
            _lamaPanel.Hidden += LamaPanel_Hidden;
            _lamaPanel.Shown += LamaPanel_Shown;
            return LoadReturnCode.Success;
        }

        private void LamaPanel_Start()
        {
            // Cleared here so later Shown events no longer start the document by themselves.
            _onLoad = false;
            ShowLamaPanel();
            Helpers.LamaHelpers.ShowLamaSpecs();
            LamaDoc.Instance.Update();
        }

        private void LamaPanel_Shown(object sender, EventArgs e)
        {
            // The first showing of the panel starts the Lama document; after that, a panel shown
            // while nothing is running is hidden again.
            if (_onLoad) LamaDoc.Instance.Start();
            else
            {
                if (!LamaDoc.Instance.IsRunning) HideLamaPanel();
            }
        }

        private void LamaPanel_Stop()
        {
            // Cleared so a panel shown again after a stop is hidden instead of restarting.
            _onLoad = false;
            // The save prompt is shown only when data is loaded and the settings point to a valid
            // Lama file path.
            if (LamaDoc.Instance.ActiveLamaData != null &&
                LayerManager.Helpers.MiscHelpers.IsValidLamaFilePath(LamaDoc.Instance.Settings.LamaFilePath,
                    default(LayerManager.Helpers.MiscHelpers.LamaFileExtension)))
            {
                var result = MessageBox.Show("Save changes in Lama?", "Save Lama", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    var parser = new LamaMainParser();
                    parser.WriteLamaData(LamaDoc.Instance.ActiveLamaData);
                }
            }
        }

        private void LamaPanel_Stopped()
        {
            // The Stopped event hides the panel; Hidden then finds the document no longer running,
            // so Stop is not called twice.
            HideLamaPanel();
        }

        private void LamaPanel_Hidden(object sender, EventArgs e)
        {
            // Hiding the panel stops a running document, which raises the Stop event and the save
            // prompt.
            if (LamaDoc.Instance.IsRunning) LamaDoc.Instance.Stop();
        }


        private void RhinoDoc_BeginSaveDocument(object sender, DocumentSaveEventArgs e)
        {
            // Every drawing save also writes the loaded Lama data, with no prompt.
            if (LamaDoc.Instance.ActiveLamaData != null)
            {
                var parser = new LamaMainParser();
                if (parser.WriteLamaData(LamaDoc.Instance.ActiveLamaData))
                    RhinoApp.WriteLine("Lama successfully saved as " + LamaDoc.Instance.Settings.LamaFilePath);
                else RhinoApp.WriteLine("Lama could not be saved as " + LamaDoc.Instance.Settings.LamaFilePath);
            }
        }

        private void RhinoDoc_AddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (LamaDoc.Instance.ActiveLamaData == null || LamaDoc.Instance.ActiveLamaData.LamaTables == null ||
                LamaDoc.Instance.ActiveLamaData.LamaTables.Count == 0)
                return;
            var lamaTables = LamaDoc.Instance.ActiveLamaData.LamaTables;
            var rhinoObj = e.TheObject;
            if (rhinoObj == null) return;
            // New objects are tagged with the table of the current layer, not with the table of
            // the layer the object sits on.
            var activeLayer = RhinoDoc.ActiveDoc.Layers.CurrentLayer;
            var activeLayerId = RhinoHelpers.GetLamaId(activeLayer);
            // An empty Lama id means the current layer is not linked to a table, so the new object
            // is left untagged.
            if (activeLayerId.ToString() == Guid.Empty.ToString()) return;
            //find Lama Table
            var lamaTable = lamaTables.GetTable(activeLayerId);
            if (lamaTable != null)
            {
                //write lama id to Rhino object if Lama Table is a Rhino Table
                if (lamaTable is RhinoTable rhinoTable)
                    RhinoHelpers.SetElementId(rhinoObj, rhinoTable);
            }
        }

        private void RhinoDoc_DeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (LamaDoc.Instance.ActiveLamaData == null) return;
            var objToDelete = e.TheObject;
            if (objToDelete == null) return;
            //wait until the object is routinely removed form the ActiveDoc 
            //before removing the id from the Lama value from the dictionary
            RemoveRelationValueAfterDelay(10, objToDelete);
        }

        private void RhinoDoc_UnDeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
        }

        /// <summary>
        /// Deferred so the deletion can settle first; async void means exceptions here are not
        /// observed by the caller, and the objects are captured before the delay.
        /// </summary>
        private async void RemoveRelationValueAfterDelay(int milliSeconds, RhinoObject objToDelete)
        {
            var objId = objToDelete.Id;
            await Task.Delay(TimeSpan.FromMilliseconds(milliSeconds));
            //exit the method if the rhino object is undeleted
            if (RhinoDoc.ActiveDoc.Objects.FindId(objId) != null) return;
            // Read from the captured object, since it can no longer be looked up in the document
            // by id.
            var elementId = RhinoHelpers.GetElementId(objToDelete);
            if (elementId == Guid.Empty) return;
            LamaDoc.Instance.ActiveLamaData.LamaTables.RemoveRelationValue(elementId, objId);
        }
        
        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            // Settings are written only for full saves; geometry-only and selected-only exports
            // skip the chunk.
            return !options.WriteGeometryOnly && !options.WriteSelectedObjectsOnly;
        }

        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            // The version written here must match the check in ReadDocument, or the settings are
            // skipped on open.
            archive.Write3dmChunkVersion(MAJOR, MINOR);
            LamaDoc.Instance.Settings.WriteDocument(archive);
        }

        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            var major = 0;
            var minor = 0;
            archive.Read3dmChunkVersion(out major, out minor);
            // Only chunks whose major and minor match exactly are read; any other version leaves
            // the settings unchanged.
            if (MAJOR == major && MINOR == minor)
            {
                //if file import do not initialise and set LamaDocSettings
                if (options.ImportMode || options.ImportReferenceMode) return;
                LamaDoc.Instance.Settings.ReadDocument(archive);
                //if the lama panel has been opened before opening the document
                //then open and update the newly set Lama document
                if (LamaDoc.Instance.IsRunning)
                {
                    LamaDoc.Instance.Init();
                    Helpers.LamaHelpers.ShowLamaSpecs();
                    LamaDoc.Instance.Update();
                }
            }
        }

        internal void CreateLamaPanel()
        {
            var dockBarOptions = new DockBarCreateOptions
            {
                DockLocation = DockBarDockLocation.Right,
                Visible = false,
                DockStyle = DockBarDockStyle.Any,
                FloatPoint = new System.Drawing.Point(100, 100)
            };
            _lamaPanel = new LamaDockBar();
            _lamaPanel.Create(dockBarOptions);
        }

        private void ShowLamaPanel()
        {
            DockBar.Show(LamaDockBar.BarId, false);
        }

        private void HideLamaPanel()
        {
            DockBar.Hide(LamaDockBar.BarId, false);
        }
    }

    internal class LamaDockBar : DockBar
    {
        /// <summary>
        /// Fixed id so Rhino can find the same dock bar in every session and through the static
        /// Show and Hide calls.
        /// </summary>
        private static readonly Guid _lamaBarId = new Guid("a52bb1b5-fa61-4f23-b13e-dfe1c821958b");

        public static Guid BarId
        {
            get { return _lamaBarId; }
        }

        public LamaDockBar()
            : base(LayerManagerUIPlugin.Instance, BarId, "WPF")
        {
            Text = "Lama";
            SetContentControl(new WpfHost(new LamaPanel(), null));
        }
    }
}
