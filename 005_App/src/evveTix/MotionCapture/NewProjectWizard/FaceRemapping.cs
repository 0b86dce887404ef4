using System.Xml.Serialization;
using iPiMath;

namespace evveTix.MotionCapture.NewProjectWizard {
}
