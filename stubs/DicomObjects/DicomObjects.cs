// Stand-in for the DicomObjects toolkit, which loads codec plug-ins: only the types and members that MyHTJ2KCodec uses.
using System;
using System.Collections.Generic;
using System.IO;
using DicomObjects.Enums;
using DicomObjects.Events;
using DicomObjects.Internal;

namespace DicomObjects
{
    public class DicomAttribute
    {
        public object Value;
    }

    public class DicomDataSet
    {
        private readonly Dictionary<Keyword, DicomAttribute> attributes = new Dictionary<Keyword, DicomAttribute>();

        public DicomAttribute this[Keyword keyword]
        {
            get
            {
                if (!attributes.TryGetValue(keyword, out var attribute))
                    attributes[keyword] = attribute = new DicomAttribute();
                return attribute;
            }
        }
    }
}

namespace DicomObjects.Enums
{
    public enum Keyword { PhotometricInterpretation, Columns, Rows }
    public enum CodecOperation { Compression, Decompression }
    public enum RequestType { }
    public enum DecompressStatus { }
    public enum ProgressiveStatus { }
}

namespace DicomObjects.Events
{
    public class ModificationArguments { }
}

namespace DicomObjects.Internal
{
    public class PixelRequest { }
}

namespace DicomObjects.DicomCodecs
{
    public interface IExporter { }
    public interface IImporter { }

    public class CompressionArguments
    {
        public Array SourceArray;
        public DicomDataSet Image;
        public object Quality;
        public string PhotometricInterpretation;
        public int BitsAllocated;
        public bool isSigned;
        public int Planarconfig;
        public string OutputTransferSyntax;
        public Stream DestinationStream;
    }

    public class DecompressionArguments
    {
        public Stream SourceStream;
        public string PhotometricInterpretation;
        public int Planarconfig;
        public Array DestinationArray;
    }

    public interface ICompressor
    {
        int MaximumBits { get; }
        bool NeedsPlanarConfigTransform { get; }
        void Compress(CompressionArguments args);
        void PrepareFunction(ModificationArguments ModificationArguments);
        object LockObject();
        object Quality(string TransferSyntax, Dictionary<string, object> qmap, DicomDataSet dataset);
    }

    public interface IDecompressor
    {
        void Decompress(DecompressionArguments args);
        string DecompressedPhotometricInterpretation(DicomDataSet parent);
        bool NeedsPlanarConfigTransform { get; }
        object LockObject();
        PixelRequest BestRequest(float Zoom, RequestType Sync, DicomDataSet parent, int Frame);
        DecompressStatus DecompressState(PixelRequest Request);
        ProgressiveStatus DownloadStatus(PixelRequest Request);
        int CalculatedFrameCount();
    }

    public abstract class CodecFactory
    {
        public abstract bool CheckStart(Stream stream, string TransferSyntax);
        public abstract ICompressor Compressor(string TransferSyntax);
        public abstract IDecompressor Decompressor(string TransferSyntax, Stream Data, DicomDataSet DataSet, int Frame);
        public abstract IExporter Exporter(string Format);
        public abstract IImporter Importer(string Format);
        public abstract string[] SupportedTransferSyntaxes(CodecOperation Operation);
    }
}
