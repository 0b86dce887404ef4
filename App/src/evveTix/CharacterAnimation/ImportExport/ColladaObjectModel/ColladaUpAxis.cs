/*
 * Which coordinate axis points up in a COLLADA document: X, Y or Z.
 */
namespace evveTix.CharacterAnimation.ImportExport.ColladaObjectModel;

internal enum ColladaUpAxis
{
    X_UP = 0,
    Y_UP = 1,
    Z_UP = 2,
}
