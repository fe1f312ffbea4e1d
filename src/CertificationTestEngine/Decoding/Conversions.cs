/*
 * Maps a codec name to an EncodingType value, compared case-insensitively by upper-casing it
 * first, and falls back to Unsupported for any name not listed.
 */
using Lantedor.Media.Common;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Decoding
{
    public class Conversions
    {
        public static EncodingType StringToEncodingType(string mediaCodec)
        {
            // A null name throws here before any case is tried; "h264" becomes "H264" and yields
            // Avc, while "vp8" matches nothing and yields Unsupported.
            switch (mediaCodec.ToUpper())
            {
                case "H264":
                    return EncodingType.Avc;
                case "MJPEG":
                    return EncodingType.MJpeg;
                case "MPEG4":
                    return EncodingType.Mpeg4;
                case "AAC":
                    return EncodingType.Aac;
                case "G711":
                    return EncodingType.G711;
                case "HEVC":
                    return EncodingType.Hevc;
                case "MXPEG":
                    return EncodingType.MxPeg;
                default:
                    return EncodingType.Unsupported;
            }
        }
    }
}
