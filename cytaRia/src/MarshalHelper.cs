namespace cytaRia {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helper class for converting between managed and unmanaged structures.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1404:CallGetLastErrorImmediatelyAfterPInvoke", Justification = "This class doesn't call any PInvokes.")]
    public static class MarshalHelper {
        /// <summary>
        /// Converts an structure to unmanaged memory.
        /// </summary>
        /// <typeparam name="T">Structure type.</typeparam>
        /// <param name="structure">Structure to be converted.</param>
        /// <returns>A pointer to the allocated memory to which the specified structure has been copied.</returns>
        public static IntPtr ToUnmanaged<T>(this T structure) where T : struct {
            // The caller owns the returned memory and must release it with DisposeUnmanaged using
            // the same type, or the memory leaks.
            var result = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));

            // The value false is passed because the new block contains no previous structure whose
            // contents would need freeing.
            Marshal.StructureToPtr(structure, result, false);

            return result;
        }

        /// <summary>
        /// Releases the resources of a structure previously converted with ToUnmanaged.
        /// </summary>
        /// <param name="structurePtr">Pointer to the structure in unmanaged memory to be destroyed.</param>
        /// <param name="t">Type of the unmanaged structure.</param>
        public static void DisposeUnmanaged(IntPtr structurePtr, Type t) {
            if (structurePtr == IntPtr.Zero)
                throw new ArgumentOutOfRangeException("ptr");

            if (t == null)
                throw new ArgumentNullException("t");

            // DestroyStructure frees memory the marshaller allocated for fields such as strings
            // before the block itself is freed; reversing the order would leak that memory.
            Marshal.DestroyStructure(structurePtr, t);
            Marshal.FreeHGlobal(structurePtr);
        }

        /// <summary>
        /// Converts a pointer to unmanaged memory to a managed structure.
        /// </summary>
        /// <typeparam name="T">Structure type.</typeparam>
        /// <param name="structurePtr">A pointer to an unmanaged block of memory.</param>
        /// <returns>An object that is a structure allocated in unmanaged memory.</returns>
        public static T FromUnmanaged<T>(IntPtr structurePtr) where T : struct {
            if (structurePtr == IntPtr.Zero)
                throw new ArgumentOutOfRangeException("ptr");

            return (T) Marshal.PtrToStructure(structurePtr, typeof(T));
        }
    }
}
