/*
 * Holds LamaData for the UI along with a dropdown BindingList built from its tables. Setting
 * LmData raises OnChangeLamaDataEvent but leaves the bindings alone, while Update sets the data
 * and rebuilds the bindings without raising the event.
 */
using LayerManager.Data;

namespace LayerManagerUI.ModelViews
{
    public class LamaDataModelView
    {
        // Constructor
        public LamaDataModelView() { }

        // 1. LmData
        private LamaData _lmData;
        public LamaData LmData
        {
            get { return _lmData; }
            set { _lmData = value; NotifyLamaDataChanged(); }
        }

        internal BindingList DropDownBindingList = new BindingList();

        // 2. LmData Method
        public void Update(LamaData lmData)
        {
            _lmData = lmData;
            UpdateDropDownBindings();
        }

        public void UpdateDropDownBindings()
        {
            // Missing data or tables empty the bindings instead of syncing them.
            if (_lmData == null || _lmData.LamaTables == null)
            {
                DropDownBindingList.Clear();
            }
            else
                DropDownBindingList.UpdateBindings(_lmData.LamaTables);
        }


        // 3. Event
        public event OnChangeLamaData OnChangeLamaDataEvent;
        public delegate void OnChangeLamaData();

        // 3.1 Method
        private void NotifyLamaDataChanged()
        {
            OnChangeLamaDataEvent?.Invoke();
        }
    }
}
