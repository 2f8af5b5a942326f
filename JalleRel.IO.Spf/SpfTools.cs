using System;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace JalleRel.IO.Spf
{
    /// <summary>
    /// Helper class for memory transmission
    /// </summary>
    public static class SpfTools
    {
        /// <summary>
        /// Converts a byte array to an object
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="data">Byte array</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Data mismatch = ResultFormatDataMismatch error code</exception>
        public static T ConvertByteArrayToStruct<T>(byte[] data)
        {
            // Size is the marshalled size, not the managed size, so it must match the bytes sent
            // by the controller exactly.
            int length = Marshal.SizeOf(typeof(T));
            if (length != data.Length)
            {
                throw new SpfDllException(SpfResultCode.FormatDataMismatch, "data format mismatch");
            }

            // Pinning stops the GC from moving the array while PtrToStructure reads from its
            // address.
            GCHandle pinnedStruct = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr pStruct = pinnedStruct.AddrOfPinnedObject();
            object structure = Marshal.PtrToStructure(pStruct, typeof(T));
            pinnedStruct.Free();

            return (T)structure;
        }

        /// <summary>
        /// Converts a struct to a byte array
        /// </summary>
        /// <param name="data">Struct</param>
        /// <returns>Byte array</returns>
        public static byte[] ConvertStructToByteArray(object data)
        {
            // Byte arrays pass through without copying. The caller's array reaches the wire as is.
            if (data is byte[])
            {
                return (byte[])data;
            }
            int iLength = Marshal.SizeOf(data.GetType());
            byte[] byteArray = new byte[iLength];
            GCHandle pinnedStruct = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            IntPtr pStruct = pinnedStruct.AddrOfPinnedObject();
            // fDeleteOld is true and is applied to a freshly zeroed buffer.
            Marshal.StructureToPtr(data, pStruct, true);
            pinnedStruct.Free();

            return byteArray;
        }
    }
}
