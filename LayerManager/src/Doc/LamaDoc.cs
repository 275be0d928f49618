/*
 * Keeps one shared document object that holds the active LamaData and its settings, and raises
 * events around starting, stopping, updating and changing the active data. Start marks the
 * document as running and then calls Init. Init loads data through LamaMainParser when the
 * settings point to an existing, valid lama file, and can then write its layers. The
 * ActiveLamaData setter acts only while running, so Start must set IsRunning before Init, and Stop
 * must clear the data before it resets the flag.
 */
using LayerManager.Data;
using LayerManager.Helpers;
using LayerManager.Parser;
using Rhino;

namespace LayerManager.Doc {
    public class LamaDoc {
        /// <summary>
        /// Replaced whole through Settings; the ActiveLamaData setter copies model and project ids
        /// into whichever object is held here at the time.
        /// </summary>
        private LamaDocSettings _lmDocSettings = new LamaDocSettings();
        private LamaData _activeLamaData;
        private static LamaDoc _instance = new LamaDoc();

        public LamaData ActiveLamaData {
            get => _activeLamaData;
            internal set {
                // Assignments made while stopped are dropped, and no change event fires.
                if (!IsRunning) return;
                // Assigning null keeps the last model and project ids in the settings.
                if (value != null) {
                    _lmDocSettings.ActiveModelId = value.ModelId;
                    _lmDocSettings.ActiveProjectId = value.ProjectId;
                }
                _activeLamaData = value;
                NotifyLamaDataChanged();
            }
        }

        internal LamaDocSettings Settings {
            get => _lmDocSettings;
            set => _lmDocSettings = value;
        }
        internal bool IsRunning { get; set; }

        #region Constructor

        public LamaDoc() {
        }

        #endregion

        #region Delegates
        internal delegate void OnChangedActiveLamaData();
        /// <summary>
        /// Each event starts with an empty handler, so raising one that has no subscribers does
        /// nothing.
        /// </summary>
        internal event OnChangedActiveLamaData OnChangedActiveLamaDataEvent = delegate { };

        internal delegate void OnUpdate();
        internal event OnUpdate OnUpdateEvent = delegate { };

        internal delegate void OnStart();
        internal event OnStart OnStartEvent = delegate { };

        internal delegate void OnStarted();
        internal event OnStarted OnStartedEvent = delegate { };

        internal delegate void OnStop();
        internal event OnStop OnStopEvent = delegate { };

        internal delegate void OnStopped();
        internal event OnStopped OnStoppedEvent = delegate { };
        #endregion

        internal void Start() {
            NotifyStart();
            // Set before Init, which returns at once while not running.
            IsRunning = true;
            Init();
            RhinoApp.WriteLine("Lama has been started.");
            NotifyStarted();
        }
        internal void Stop() {
            NotifyStop();
            // Must come before IsRunning is cleared, or the setter would ignore the null.
            LamaDoc.Instance.ActiveLamaData = null;
            IsRunning = false;
            RhinoApp.WriteLine("Lama has been stopped.");
            NotifyStopped();
        }

        /// <summary>
        /// Get an instance of the LamaDoc.
        /// </summary>
        public static LamaDoc Instance {
            get => _instance;
            internal set => _instance = value;
        }

        /// <summary>
        /// Reimports the selected Rhino Objects in the active document and notifies listeners.
        /// </summary>
        public void Update() {
            // Listeners are notified even when there is no active data to reread.
            this.ActiveLamaData?.ReadSelectedRhinoObjects();
            NotifyUpdate();
        }

        /// <summary>
        /// Initializes this document.
        /// </summary>
        public void Init() {
            Init(true);
        }
        public void Init(bool writeLayers) {
            // Returns without change when stopped. When the settings path is missing or is not a
            // valid lama file, the current ActiveLamaData is also left as it was.
            if (!IsRunning) return;

            // if file exists and is valid, get LamaData from xml
            if (MiscHelpers.FilePathExists(Settings.LamaFilePath) && MiscHelpers.IsValidLamaFilePath(Settings.LamaFilePath, MiscHelpers.LamaFileExtension.lama)) {
                var parser = new LamaMainParser();
                this.ActiveLamaData = parser.ReadLamaData();
                // If the parser yields null, the setter stores null and the conditional call skips
                // writing layers.
                if (writeLayers)
                    ActiveLamaData?.WriteLayers(true);
            }
        }

        private void NotifyLamaDataChanged() {
            OnChangedActiveLamaDataEvent?.Invoke();
        }
        private void NotifyUpdate() {
            OnUpdateEvent?.Invoke();
        }
        private void NotifyStart() {
            OnStartEvent?.Invoke();
        }
        private void NotifyStarted() {
            OnStartedEvent?.Invoke();
        }
        private void NotifyStop() {
            OnStopEvent?.Invoke();
        }
        private void NotifyStopped() {
            OnStoppedEvent?.Invoke();
        }
    }
}
