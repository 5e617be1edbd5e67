using System.Collections.Generic;
using DicomObjects;
using MyHTJ2KCodec;
using Xunit;

namespace MyHTJ2KCodec.Tests
{
    public class CodecTests
    {
        private const string Lossy = "1.2.840.10008.1.2.4.203";

        [Fact]
        public void QualityIsTheHostsValueForTheTransferSyntax()
        {
            var compressor = new MyHTJ2KCodecFactory().Compressor(Lossy);
            var map = new Dictionary<string, object> { [Lossy] = 50 };
            Assert.Equal(50, compressor.Quality(Lossy, map, new DicomDataSet()));
            Assert.Null(compressor.Quality("1.2.840.10008.1.2.4.201", map, new DicomDataSet()));
        }
    }
}
