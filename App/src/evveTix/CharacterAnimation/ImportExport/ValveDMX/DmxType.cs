/*
 * Attribute type codes for DMX elements: 0 is unknown, 1 through 14 are single values from element
 * to matrix, and 15 through 28 are the array forms of those types in the same order. Each array
 * code therefore equals its single-value code plus 14.
 */
namespace evveTix.CharacterAnimation.ImportExport.ValveDMX;

public enum DmxType
{
    AT_UNKNOWN = 0,
    AT_ELEMENT = 1,
    AT_INT = 2,
    AT_FLOAT = 3,
    AT_BOOL = 4,
    AT_STRING = 5,
    AT_BINARY = 6,
    AT_TIME = 7,
    AT_COLOR = 8,
    AT_VECTOR2 = 9,
    AT_VECTOR3 = 10,
    AT_VECTOR4 = 11,
    AT_QANGLE = 12,
    AT_QUATERNION = 13,
    AT_VMATRIX = 14,
    AT_ELEMENT_ARRAY = 15,
    AT_INT_ARRAY = 16,
    AT_FLOAT_ARRAY = 17,
    AT_BOOL_ARRAY = 18,
    AT_STRING_ARRAY = 19,
    AT_BINARY_ARRAY = 20,
    AT_TIME_ARRAY = 21,
    AT_COLOR_ARRAY = 22,
    AT_VECTOR2_ARRAY = 23,
    AT_VECTOR3_ARRAY = 24,
    AT_VECTOR4_ARRAY = 25,
    AT_QANGLE_ARRAY = 26,
    AT_QUATERNION_ARRAY = 27,
    AT_VMATRIX_ARRAY = 28,
}
