/*
 * Holds six per-body-region integer settings, each starting at 2, plus a flag that is fixed when
 * the object is built. Every setter raises PropertyChanged with the property's name, so anything
 * bound to the object sees each change. Clone builds an independent copy with the same flag and
 * values, but with no event subscribers.
 */
namespace evveTix.MotionCapture
{
    #region Using Directives
    using System.ComponentModel;
    using cytaRia;
    #endregion

    public class JitterRemovalOptions : INotifyPropertyChanged
    {
        int torso;
        int leftArm;
        int rightArm;
        int leftLeg;
        int rightLeg;
        int head;
        private readonly bool applyToDnnPose;

        /// <summary>
        /// Values are assigned through the properties, so events are raised here too, but no
        /// handler can be attached before the constructor returns.
        /// </summary>
        public JitterRemovalOptions(bool applyToDnnPose = false)
        {
            Torso = 2;
            LeftArm = 2;
            RightArm = 2;
            LeftLeg = 2;
            RightLeg = 2;
            Head = 2;
            this.applyToDnnPose = applyToDnnPose;
        }

        public int Torso
        {
            get { return torso; }
            // There is no range or equality check: negative values are accepted, and assigning the
            // current value still raises the event.
            set { torso = value; NotifyPropertyChanged("Torso"); }
        }

        public int LeftArm
        {
            get { return leftArm; }
            set { leftArm = value; NotifyPropertyChanged("LeftArm"); }
        }

        public int RightArm
        {
            get { return rightArm; }
            set { rightArm = value; NotifyPropertyChanged("RightArm"); }
        }

        public int LeftLeg
        {
            get { return leftLeg; }
            set { leftLeg = value; NotifyPropertyChanged("LeftLeg"); }
        }

        public int RightLeg
        {
            get { return rightLeg; }
            set { rightLeg = value; NotifyPropertyChanged("RightLeg"); }
        }

        public int Head
        {
            get { return head; }
            set { head = value; NotifyPropertyChanged("Head"); }
        }

        /// <summary>
        /// Read-only and only set by the constructor, which is why Clone passes it as a constructor
        /// argument instead of copying it afterwards.
        /// </summary>
        public bool UseDnnPose => applyToDnnPose;

        public JitterRemovalOptions Clone()
        {
            JitterRemovalOptions clone = new JitterRemovalOptions(UseDnnPose);

            // The copy goes through the clone's setters, so the clone raises its own events, which
            // nobody is listening to yet.
            clone.Torso = torso;
            clone.LeftArm = leftArm;
            clone.RightArm = rightArm;
            clone.LeftLeg = leftLeg;
            clone.RightLeg = rightLeg;
            clone.Head = head;

            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            // The property name passed in must match the property's real name for bindings to
            // update.
            DelegateHelper.RaiseEvent(this, PropertyChanged, propName);
        }
    }
}
