// Stand-in for the maker's IO library (Lantedor.IO), which cannot be had here.
using System.IO;

namespace Lantedor.IO
{
    /// <summary>Extensions of <see cref="Stream"/>.</summary>
    public static class StreamExtensions
    {
        /// <summary>Reads the stream to its end.</summary>
        public static byte[] ReadAllBytes(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
