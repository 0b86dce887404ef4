using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using cytaRia;

/// <summary>
/// Defines the <see cref="PackedStringPair" />.
/// </summary>
[ByteCode(1)]
internal struct PackedStringPair
{
    /// <summary>
    /// Defines the first label.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string PrimaryLabel;

    /// <summary>
    /// Defines the second label.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string SecondaryLabel;

    /// <summary>
    /// Creates the list.
    /// </summary>
    /// <returns>The list of pairs.</returns>
    public static IReadOnlyList<PackedStringPair> CreateList() => new NativeItemList3();
}
