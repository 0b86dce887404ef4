#if Animation

using System.ComponentModel;

using cytaRia;


namespace evveTix.CharacterAnimation
{
    public class MotionTransferProfileItem : INotifyPropertyChanged
    {
        private readonly string sourceBone;
        private readonly string symmetricSourceBone;
        private string targetBone;

        public MotionTransferProfileItem(string sourceBone, string symmetricSourceBone)
        {
            this.sourceBone = sourceBone;
            this.symmetricSourceBone = symmetricSourceBone;
        }

        public string SourceBone { get { return sourceBone; } }

        public string SymmetricSourceBone { get { return symmetricSourceBone; } }

        public string TargetBone
        {
            get
            {
                return targetBone;
            }
            set
            {
                if (value != targetBone)
                {
                    targetBone = value;
                    this.RaiseEvent(PropertyChanged, "TargetBone");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

#endif
