// Does the host's part: hands the codec an image, writes the codestream, and decodes it again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DicomObjects;
using DicomObjects.DicomCodecs;
using DicomObjects.Enums;
using MyHTJ2KCodec;

var factory = new MyHTJ2KCodecFactory();
// The arguments are the input PGM or PPM path, the transfer syntax UID, the output codestream path
// and an optional quality number, in that order.
string transferSyntax = args[1];
var supported = factory.SupportedTransferSyntaxes(CodecOperation.Compression);
// Only syntaxes the factory lists for compression are accepted; for any other, the program prints
// that list and exits with code 1.
if (!supported.Contains(transferSyntax))
{
    Console.WriteLine($"Supported: {string.Join(", ", supported)}");
    return 1;
}

// Binary PGM (P5) or PPM (P6), samples big-endian when 16-bit.
byte[] file = File.ReadAllBytes(args[0]);
int at = 0;
// Field reads the next whitespace-delimited header token and moves the shared cursor at past it,
// skipping whitespace and '#' comments up to the end of their line.
string Field()
{
    while (char.IsWhiteSpace((char)file[at]) || file[at] == '#')
        if (file[at++] == '#')
            while (file[at++] != '\n') { }
    int start = at;
    while (!char.IsWhiteSpace((char)file[at]))
        at++;
    return Encoding.ASCII.GetString(file, start, at - start);
}
// The Field calls must run in this order: magic number, width, height, maximum value. Any magic
// other than "P6" is read as one sample per pixel.
int samplesPerPixel = Field() == "P6" ? 3 : 1, width = int.Parse(Field()), height = int.Parse(Field());
// A maximum value above 255 means two bytes per sample, so 65535 gives 16 bits and 255 gives 8.
// count is a number of samples, not bytes.
int bits = int.Parse(Field()) > 255 ? 16 : 8, count = width * height * samplesPerPixel;
// Steps over the single whitespace byte after the maximum value, so at now points at the first
// sample.
at++;
// Each 16-bit sample joins two bytes big-endian, so bytes 0x01 and 0x02 become 258.
Array pixels = bits == 8 ? file[at..(at + count)]
    : Enumerable.Range(0, count).Select(i => (ushort)(file[at + 2 * i] << 8 | file[at + 2 * i + 1])).ToArray();

var dataSet = new DicomDataSet();
dataSet[Keyword.Columns].Value = width;
dataSet[Keyword.Rows].Value = height;
// PhotometricInterpretation is never written into dataSet; the codec gets it only through the
// argument objects.
string photometricInterpretation = samplesPerPixel == 3 ? "RGB" : "MONOCHROME2";
var compressor = factory.Compressor(transferSyntax);
var qualities = new Dictionary<string, object>();
// Without a fourth argument the map stays empty and the compressor's Quality decides; in the tests
// it returns null for a syntax that is missing from the map.
if (args.Length > 3)
    qualities[transferSyntax] = int.Parse(args[3]);
var codestream = new MemoryStream();
compressor.Compress(new CompressionArguments
{
    SourceArray = pixels, Image = dataSet, Quality = compressor.Quality(transferSyntax, qualities, dataSet),
    PhotometricInterpretation = photometricInterpretation, BitsAllocated = bits,
    OutputTransferSyntax = transferSyntax, DestinationStream = codestream
});
File.WriteAllBytes(args[2], codestream.ToArray());

// Compress leaves the stream positioned at its end, so it must be rewound before decoding.
codestream.Position = 0;
// The decode target has the same element type as the source (byte or ushort), so the samples can
// be compared one by one.
Array decoded = Array.CreateInstance(pixels.GetType().GetElementType(), count);
factory.Decompressor(transferSyntax, codestream, dataSet, 0).Decompress(new DecompressionArguments
{
    SourceStream = codestream, PhotometricInterpretation = photometricInterpretation, DestinationArray = decoded
});
// Largest absolute per-sample error; a lossless syntax should give 0.
int difference = Enumerable.Range(0, count).Max(i => Math.Abs(Convert.ToInt32(pixels.GetValue(i)) - Convert.ToInt32(decoded.GetValue(i))));
// The raw size is count*bits/8; a 100x100 8-bit RGB image gives 30000 bytes.
Console.WriteLine($"image {count * bits / 8} bytes, codestream {codestream.Length} bytes, largest difference {difference}");
return 0;
