/*
 * Wraps an array of bones as one row of an export profile list. It holds an include flag and an
 * expanded state, both of which raise change notifications for bindings. It also builds a display
 * name indented by hierarchy depth. The first bone of the array supplies both the name and the
 * depth, so the array must hold at least one bone before either name property is read.
 */
using evveTix.CharacterAnimation;
using System.ComponentModel;
namespace evveTix.Biomech.Editor
{
    public sealed class BonesExportProfileItem : INotifyPropertyChanged
    {
        Bone3D[] _bones;

        bool _includeInExport;

        bool _isExpanded;

        bool _isHand;

        public BonesExportProfileItem(Bone3D[] bones, bool includeFlag, bool isHandFlag)
        {
            Bones = bones;

            IncludeInExport = includeFlag;

            IsHand = isHandFlag;

            IsExpanded = false;
        }

        public Bone3D[] Bones
        {
            get { return _bones; }
            // Neither this setter nor the IsHand setter raises PropertyChanged, so a binding won't
            // see later changes to these values.
            set { _bones = value; }
        }

        public string BoneName
        {
            // Null when no array is set, otherwise the first bone's name.
            get { return _bones != null ? Bones[0].Name : null; }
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

        public string NameWithLeadingSpaces
        { 
            get
            {
                // Indentation based on bone hierarchy depth
                int indentationDepth = Bones[0].Name == BiomechEditor.LEyeBoneName ||
                                       Bones[0].Name == BiomechEditor.REyeBoneName ? 6 : Bones[0].GetAncestorCount();
                
                // The two eye bones are pinned at six spaces, and every other bone gets one space
                // per ancestor; a bone named Wrist with three ancestors yields three spaces then
                // Wrist.
                string inserted = string.Empty;
                
                for (int i = 0; i < indentationDepth; i++)

                    inserted += " ";
                
                return inserted + Bones[0].Name;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsHand
        {
            get { return _isHand; }
            set { _isHand = value; }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            var propChanged = PropertyChanged;
            if (propChanged != null)
            {
                propChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion // INotifyPropertyChanged
    }
}
