using System.Xml.Serialization;
using zalleLixMath;

namespace evveTix.MotionCapture.NewProjectWizard {
}
