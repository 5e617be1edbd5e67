/*
 * Decodes one compressed frame with the native OpenJPHWrapper library. The whole source stream is
 * buffered into a byte array and passed in with the photometric interpretation and planar
 * configuration. The decoded bytes that come back are copied into the caller's destination array.
 * Each call creates its own native handle and destroys it in a finally block. The output
 * photometric interpretation is read unchanged from the dataset, and the request, status and
 * frame-count members throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DicomObjects;
using DicomObjects.Internal;
using DicomObjects.Enums;
using DicomObjects.DicomCodecs;

namespace MyHTJ2KCodec
{
    internal class MyHTJ2KDecoder : IDecompressor
    {
        /// <summary>
        /// Create returns the native handle that Decompress and Destroy take, and each call to the
        /// Decompress method pairs one Create with one Destroy.
        /// </summary>
        [DllImport("OpenJPHWrapper.dll", EntryPoint = "Create")]
        public static extern IntPtr Create();

        [DllImport("OpenJPHWrapper.dll", EntryPoint = "Decompress")]
        public static extern IntPtr Decompress(IntPtr wrapper, byte[] compressedData, IntPtr dataSize, string photometricInterpretation, IntPtr planarConfig, out IntPtr decompressedSize);

        [DllImport("OpenJPHWrapper.dll", EntryPoint = "Destroy")]
        public static extern void Destroy(IntPtr wrapper);

        public void Decompress(DecompressionArguments args)
        {
            byte[] inputData;
            // The native call needs one contiguous array plus its length, so the stream is read to
            // its end into memory first; a 1 MB frame is held whole before decoding starts.
            using (MemoryStream ms = new MemoryStream())
            {
                args.SourceStream.CopyTo(ms);
                inputData = ms.ToArray();
            }
            IntPtr dataSize = new IntPtr(inputData.Length);
            IntPtr planarConfig = new IntPtr(args.Planarconfig);
            IntPtr decompressedSizePtr;

            IntPtr wrapper = Create();
            try
            {
                IntPtr resultPtr = Decompress(wrapper, inputData, dataSize, args.PhotometricInterpretation, planarConfig, out decompressedSizePtr);
                // A zero pointer is the only failure signal checked, and the size out value is
                // ignored in that case.
                if (resultPtr == IntPtr.Zero)
                {
                    throw new Exception("Decompression failed: returned NULL pointer");
                }

                // The native size is narrowed to int. The bytes are copied from native memory into
                // a managed array, then from offset 0 into DestinationArray, which must hold at
                // least decompressedSize bytes or BlockCopy throws.
                int decompressedSize = decompressedSizePtr.ToInt32();
                byte[] decompressedData = new byte[decompressedSize];
                Marshal.Copy(resultPtr, decompressedData, 0, decompressedSize);
                Buffer.BlockCopy(decompressedData, 0, args.DestinationArray, 0, decompressedSize);
            }
            finally
            {
                // Runs on every path, including after the exception above, and only after the copy
                // has finished.
                Destroy(wrapper);
            }
        }

        public string DecompressedPhotometricInterpretation(DicomDataSet parent)
        {
            return parent[Keyword.PhotometricInterpretation].Value.ToString(); //(0028,0004)
        }

        /// <summary>
        /// Reported as false; the planar configuration is instead passed straight to the native
        /// decoder in Decompress.
        /// </summary>
        public bool NeedsPlanarConfigTransform { get { return false; } }

        /// <summary>
        /// Returns the instance itself, so any locking done through it applies per decoder object.
        /// </summary>
        public object LockObject()
        {
            return this;
        }
        
        public PixelRequest BestRequest(float Zoom, RequestType Sync, DicomDataSet parent, int Frame)
        {
            throw new NotSupportedException();
        }

        public DecompressStatus DecompressState(PixelRequest Request)
        {
            throw new NotSupportedException();
        }

        public ProgressiveStatus DownloadStatus(PixelRequest Request)
        {
            throw new NotSupportedException();
        }

        public int CalculatedFrameCount()
        {
            throw new NotSupportedException();
        }
    }
}
