using System;
using System.IO;
using DicomObjects;
using DicomObjects.Enums;
using DicomObjects.DicomCodecs;

namespace MyHTJ2KCodec
{
    /// <summary>
    /// CodecFactory for HTJ2K encoding and decoding
    /// </summary>
    public class MyHTJ2KCodecFactory : CodecFactory
    {
        /// <summary>
        /// Check if the start of the stream represents the specific codec
        /// </summary>
        /// <param name="stream">Stream to be checked</param>
        /// <param name="TransferSyntax">String containing the Transfer Syntax Uid</param>
        /// <returns>Returns true if start of stream is correct codec</returns>
        public override bool CheckStart(Stream stream, string TransferSyntax)
        {
            // Accepts any stream without reading from it, so the stream position is left unchanged
            // and selection rests on the transfer syntax alone.
            return true;
        }

        /// <summary>
        /// Get an instance of the Compressor for the specific codec
        /// </summary>
        /// <param name="TransferSyntax">String containing the Transfer Syntax Uid</param>
        /// <returns>Returns a Compressor object</returns>
        public override ICompressor Compressor(string TransferSyntax)
        {
            // A fresh encoder per call, whatever the syntax; the target syntax reaches the native
            // call later through OutputTransferSyntax.
            return new MyHTJ2KEncoder();
        }

        /// <summary>
        /// Get an instance of the Decompressor for the specific codec
        /// </summary>
        /// <param name="TransferSyntax">String containing the Transfer Syntax Uid</param>
        /// <param name="Data">Stream to be decoded</param>
        /// <param name="DataSet">Dataset containing details about the image</param>
        /// <param name="Frame">Frame number to decode (if the image has multiple frames)</param>
        /// <returns>Returns a Decompressor object</returns>
        public override IDecompressor Decompressor(string TransferSyntax, Stream Data, DicomDataSet DataSet, int Frame)
        {
            // A fresh decoder per call; Data, DataSet and Frame are not used here, because the
            // decoder gets its input from DecompressionArguments.
            return new MyHTJ2KDecoder();
        }

        /// <summary>
        /// Get an instance of the Exporter for the specific codec (only used by some codecs)
        /// </summary>
        /// <param name="Format">Exporter Format</param>
        /// <returns>Returns an Exporter object</returns>
        public override IExporter Exporter(string Format)
        {
            // This codec has no export path, so callers get NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get an instance of the Importer for the specific codec (only used by some codecs)
        /// </summary>
        /// <param name="Format">Importer Format</param>
        /// <returns>Returns an Importer object</returns>
        public override IImporter Importer(string Format)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Get the transfer syntaxes supported by this codec
        /// </summary>
        /// <param name="Operation">Operation - Compression or Decompression</param>
        /// <returns>Return list of supported transfer syntaxes</returns>

        public override string[] SupportedTransferSyntaxes(CodecOperation Operation) 
        { 
             // The same three UIDs are returned for compression and decompression; Operation is
             // ignored.
             return new string[] { "1.2.840.10008.1.2.4.201", "1.2.840.10008.1.2.4.202", "1.2.840.10008.1.2.4.203" };
        }
    }
}
