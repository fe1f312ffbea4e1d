// Stand-in for the maker's media framework (Lantedor.Media.Common, Lantedor.Media.Activities) and
// network library (Lantedor.Network), which cannot be had here: only the members the engine calls.
using System;

namespace Lantedor.Media.Common
{
    /// <summary>Encoding of a media stream.</summary>
    public enum EncodingType
    {
        Unsupported,
        Avc,
        MJpeg,
        Mpeg4,
        Aac,
        G711,
        Hevc,
        MxPeg,
    }

    /// <summary>Size of a video frame.</summary>
    public class Resolution
    {
        /// <summary>The empty resolution.</summary>
        public static readonly Resolution Zero = new Resolution(0, 0);

        /// <summary>Creates a resolution of the given size.</summary>
        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Width in pixels.</summary>
        public int Width { get; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; }

        /// <summary>The resolution as "640x480".</summary>
        public override string ToString()
        {
            return Width + "x" + Height;
        }
    }
}

namespace Lantedor.Network
{
    /// <summary>A bit rate, kept in bytes per second.</summary>
    public class BitRate
    {
        private readonly ulong m_bytesPerSecond;

        /// <summary>Creates a bit rate from a number of bytes per second.</summary>
        public BitRate(ulong bytesPerSecond)
        {
            m_bytesPerSecond = bytesPerSecond;
        }

        /// <summary>The bit rate in kilobits per second.</summary>
        public double KBitsPerSecond => m_bytesPerSecond * 8 / 1000.0;
    }
}

namespace Lantedor.Media.Activities
{
    using Lantedor.Media.Common;
    using Lantedor.Network;

    /// <summary>The media framework's measurements of a received stream.</summary>
    public class StreamInformation
    {
        /// <summary>Frames per second.</summary>
        public double FrameRate { get; set; }

        /// <summary>Encoding of the stream.</summary>
        public EncodingType EncodingType { get; set; }

        /// <summary>Size of the frames.</summary>
        public Resolution StreamResolution { get; set; }

        /// <summary>Bit rate of the stream.</summary>
        public BitRate BitRate { get; set; }

        /// <summary>Average time between two key frames.</summary>
        public TimeSpan AverageKeyFramesInterval { get; set; }

        /// <summary>Number of RTP packets received.</summary>
        public long RtpPacketsReceived { get; set; }

        /// <summary>Number of RTP packets lost.</summary>
        public uint TotalRtpPacketsLost { get; set; }
    }
}
