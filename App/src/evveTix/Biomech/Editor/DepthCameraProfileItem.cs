/*
 * Holds the depth camera's include-in-export flag as a bindable row and announces each set through
 * PropertyChanged; the constructor sets it through the property, but no handler can be attached at
 * that point.
 */
using System.ComponentModel;

namespace evveTix.Biomech.Editor
{
    public sealed class DepthCameraProfileItem : INotifyPropertyChanged
    {
        bool _includeInExport;

        public DepthCameraProfileItem(bool includeFlag)
        {
            IncludeInExport = includeFlag;
        }
        
        public bool IncludeInExport
        {
            get { return _includeInExport; }
            set
            {
                _includeInExport = value;
                NotifyPropertyChanged("IncludeInExport");
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propName)
        {
            var propChanged = PropertyChanged;
            if (propChanged != null)
            {
                propChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion // INotifyPropertyChanged
    }
}
