/*
 * Round-trips synthetic pixels through the factory's compressor and decompressor, using memory
 * streams, and checks the results. Compress returns the codestream bytes, and Decompress decodes
 * them into a new typed array of the given length. Both helpers take a dataset built by Image. The
 * tests cover the quality lookup, an exact 16-bit grey round trip, and a planar RGB round trip
 * with RPCL progression that must come back interleaved. They also check that lossy output stays
 * close and shrinks at a larger quality, and that non-HTJ2K input fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DicomObjects;
using DicomObjects.DicomCodecs;
using DicomObjects.Enums;
using Xunit;

namespace MyHTJ2KCodec.Tests
{
    public class CodecTests
    {
        private const string Lossless = "1.2.840.10008.1.2.4.201", LosslessRpcl = "1.2.840.10008.1.2.4.202", Lossy = "1.2.840.10008.1.2.4.203";
        private readonly MyHTJ2KCodecFactory factory = new MyHTJ2KCodecFactory();

        /// <summary>
        /// The photometric interpretation is stored in the dataset, and Compress reads it back from
        /// there into its arguments.
        /// </summary>
        private static DicomDataSet Image(int columns, int rows, string photometricInterpretation)
        {
            var dataSet = new DicomDataSet();
            dataSet[Keyword.Columns].Value = columns;
            dataSet[Keyword.Rows].Value = rows;
            dataSet[Keyword.PhotometricInterpretation].Value = photometricInterpretation;
            return dataSet;
        }

        private byte[] Compress(string transferSyntax, Array pixels, DicomDataSet image, int bits, int planar = 0, object quality = null)
        {
            var destination = new MemoryStream();
            factory.Compressor(transferSyntax).Compress(new CompressionArguments
            {
                SourceArray = pixels, Image = image, Quality = quality, BitsAllocated = bits, Planarconfig = planar,
                PhotometricInterpretation = (string)image[Keyword.PhotometricInterpretation].Value,
                OutputTransferSyntax = transferSyntax, DestinationStream = destination
            });
            return destination.ToArray();
        }

        /// <summary>
        /// The arguments here carry no PhotometricInterpretation; only the image dataset passed to
        /// Decompressor holds it.
        /// </summary>
        private T[] Decompress<T>(string transferSyntax, byte[] codestream, DicomDataSet image, int length, int planar = 0)
        {
            var pixels = new T[length];
            var source = new MemoryStream(codestream);
            factory.Decompressor(transferSyntax, source, image, 0).Decompress(new DecompressionArguments
            {
                SourceStream = source, Planarconfig = planar, DestinationArray = pixels
            });
            return pixels;
        }

        [Fact]
        public void QualityIsTheHostsValueForTheTransferSyntax()
        {
            var compressor = factory.Compressor(Lossy);
            var map = new Dictionary<string, object> { [Lossy] = 50 };
            Assert.Equal(50, compressor.Quality(Lossy, map, new DicomDataSet()));
            // A transfer syntax with no entry in the map gives null, not a default value.
            Assert.Null(compressor.Quality(Lossless, map, new DicomDataSet()));
        }

        [Fact]
        public void LosslessGrey16BitRoundTripIsExact()
        {
            var image = Image(37, 29, "MONOCHROME2");
            // Multiplying by 1237 modulo 65536 spreads the samples over the whole 16-bit range;
            // for example, i=53 gives 65561 mod 65536 = 25.
            var pixels = Enumerable.Range(0, 37 * 29).Select(i => (ushort)(i * 1237 % 65536)).ToArray();
            var codestream = Compress(Lossless, pixels, image, 16);
            Assert.Equal(pixels, Decompress<ushort>(Lossless, codestream, image, pixels.Length));
        }

        [Fact]
        public void LosslessRpclPlanarRgbRoundTripIsExactAndSaysRpcl()
        {
            var image = Image(24, 16, "RGB");
            var pixels = Enumerable.Range(0, 24 * 16 * 3).Select(i => (byte)(i * 7 % 251)).ToArray();
            // With planar configuration 1, the input is three planes of 24*16 = 384 samples, one
            // per colour.
            var codestream = Compress(LosslessRpcl, pixels, image, 8, 1);
            // The decoder returns interleaved samples, so output index i takes plane i%3 at pixel
            // i/3; i=4 reads pixels[385], the green sample of the second pixel.
            var interleaved = Enumerable.Range(0, pixels.Length).Select(i => pixels[i % 3 * 384 + i / 3]);
            Assert.Equal(interleaved, Decompress<byte>(LosslessRpcl, codestream, image, pixels.Length));
            // Finds the first FF 52 pair, the COD marker. Offset 5 skips the two marker bytes, the
            // two-byte length and the Scod byte, landing on the progression-order byte.
            int cod = Enumerable.Range(0, codestream.Length - 1).First(i => codestream[i] == 0xFF && codestream[i + 1] == 0x52);
            Assert.Equal(2, codestream[cod + 5]); // progression order RPCL
        }

        [Fact]
        public void LossyIsCloseAndHarderWithLargerQuality()
        {
            var image = Image(64, 64, "MONOCHROME2");
            var pixels = Enumerable.Range(0, 64 * 64).Select(i => (byte)(i % 64 * 2 + i / 64 + i * 31 % 13)).ToArray();
            var codestream = Compress(Lossy, pixels, image, 8);
            var decoded = Decompress<byte>(Lossy, codestream, image, pixels.Length);
            // A lossy round trip must change at least one sample, yet the next line keeps every
            // error within 8.
            Assert.NotEqual(pixels, decoded);
            Assert.All(pixels.Zip(decoded), p => Assert.InRange(Math.Abs(p.First - p.Second), 0, 8));
            // The default quality here is null, because the helper passes none; an explicit 100
            // must give a strictly shorter codestream.
            Assert.True(Compress(Lossy, pixels, image, 8, quality: 100).Length < codestream.Length);
        }

        [Fact]
        public void DecompressingAStreamThatIsNotHtj2kFails()
        {
            var image = Image(8, 8, "MONOCHROME2");
            // Assert.Throws needs exactly System.Exception, so a derived exception type would fail
            // this test.
            var error = Assert.Throws<Exception>(() => Decompress<byte>(Lossless, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, image, 64));
            Assert.StartsWith("Decompression failed", error.Message);
        }
    }
}
