/*
 * A Command receiving a single Quaternion per HandleQuaternion call.
 */
using zalleLixMath;

internal interface IQuaternionHandler : Command
{
    void HandleQuaternion(Quaternion drawRootHead);
}
