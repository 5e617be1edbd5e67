/*
 * Compresses raw pixel data with the native OpenJPHWrapper library and writes the result to the
 * destination stream. The source array, whatever its element type, is copied into a byte array.
 * That array is sent to the native side with image size, bit depth, signedness, planar
 * configuration, output transfer syntax and a quality value. Each Compress call creates and
 * destroys its own native handle. Quality picks a value keyed by transfer syntax from the caller's
 * map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DicomObjects;
using DicomObjects.Events;
using DicomObjects.Enums;
using DicomObjects.DicomCodecs;

namespace MyHTJ2KCodec
{
    /// <summary>
    /// Encoder function for HTJ2K compression
    /// </summary>
    public class MyHTJ2KEncoder : ICompressor
    {
        [DllImport("OpenJPHWrapper.dll", EntryPoint = "Create")]
        public static extern IntPtr Create();

        [DllImport("OpenJPHWrapper.dll", EntryPoint = "Compress")]
        public static extern IntPtr Compress(IntPtr wrapper, byte[] inputData, IntPtr dataSize, string photometricInterpretation, IntPtr width, IntPtr height, IntPtr bitDepth, IntPtr isSigned, IntPtr planarConfig, string transferSyntax, IntPtr quality, out IntPtr compressedSize);

        [DllImport("OpenJPHWrapper.dll", EntryPoint = "Destroy")]
        public static extern void Destroy(IntPtr wrapper);

        /// <summary>
        /// Advertises 32 bits, matching the widest element types that Compress measures: int and
        /// uint, at 4 bytes each.
        /// </summary>
        int ICompressor.MaximumBits { get { return 32; } } //HTJ2K supports up to 32-bit images

        bool ICompressor.NeedsPlanarConfigTransform { get { return false; } }

        public void Compress(CompressionArguments args)
        {
            int dataSize = 0;

            // The byte length is element count times element size. For example, a 512×512 ushort
            // frame has 262144 elements, giving 524288 bytes. Any other array type leaves dataSize
            // at 0.
            if (args.SourceArray is byte[] byteArray)
            {
                dataSize = byteArray.Length;
            }
            else if (args.SourceArray is ushort[] ushortArray)
            {
                dataSize = ushortArray.Length * 2;
            }
            else if (args.SourceArray is int[] intArray)
            {
                dataSize = intArray.Length * 4;
            }
            else if (args.SourceArray is uint[] uintArray)
            {
                dataSize = uintArray.Length * 4;
            }

             
            // Gives the native call one byte buffer whatever the source type; BlockCopy copies the
            // raw bytes in the platform's byte order.
            byte[] inputData = new byte[dataSize];
            Buffer.BlockCopy(args.SourceArray, 0, inputData, 0, dataSize);

            // Columns and Rows are read from the image dataset and converted through Int16, so
            // each value must fit in a short.
            IntPtr width = new IntPtr(Convert.ToInt16(args.Image[Keyword.Columns].Value)); //(0028,0011)
            IntPtr height = new IntPtr(Convert.ToInt16(args.Image[Keyword.Rows].Value)); // (0028,0010)
            int q;
            // With no quality setting, 10 is used; otherwise the value is converted to a short, so
            // a quality of "20" becomes 20.
            if (args.Quality==null)
                q = 10;
            else    
                q = Convert.ToInt16(args.Quality);
            IntPtr quality = new IntPtr(q);
            IntPtr compressedSizePtr;

            IntPtr wrapper = Create();
            try
            {
                // isSigned becomes 1 or 0 for the native side, and the output transfer syntax UID
                // tells the native code which of the supported syntaxes to produce.
                IntPtr resultPtr = Compress(wrapper, inputData, dataSize, args.PhotometricInterpretation, width, height, args.BitsAllocated, args.isSigned ? 1 : 0, args.Planarconfig, args.OutputTransferSyntax, quality, out compressedSizePtr);

                // The size reported by the native call decides how many bytes are copied out of
                // resultPtr and written to DestinationStream. Both steps finish before Destroy
                // runs.
                int compressedSize = compressedSizePtr.ToInt32();
                byte[] compressedData = new byte[compressedSize];
                Marshal.Copy(resultPtr, compressedData, 0, compressedSize);

                args.DestinationStream.Write(compressedData, 0, compressedSize);
            }
            finally
            {
                // Runs even if copying or writing throws, so the handle from Create is always
                // released.
                Destroy(wrapper);
            }
        }

        /// <summary>
        /// Empty; no change is made to the data before compression.
        /// </summary>
        public void PrepareFunction(ModificationArguments ModificationArguments)
        {
        }

        /// <summary>
        /// Returns the instance itself, so any locking through it is per encoder object.
        /// </summary>
        public object LockObject()
        {
            return this;
        }

        /// <summary>
        /// Returns qmap's entry for this transfer syntax, or null when the map is null or lacks the
        /// key. The dataset argument is not used.
        /// </summary>
        public object Quality(string TransferSyntax, Dictionary<string, object> qmap, DicomDataSet dataset)
        {
            if (qmap != null && qmap.TryGetValue(TransferSyntax, out var value))
                return value;
            return null;
        }
    }
}
