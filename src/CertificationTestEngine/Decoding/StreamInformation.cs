/*
 * Wraps a media-library StreamInformation and adds validity tracking, capability flags and
 * encryption settings. One constructor wraps an existing object as-is, while the other builds one
 * from configuration values, converting units and recording each rejected field in IsValid and the
 * invalidation text. The getters read back from the wrapped object and convert to display units,
 * so kbit/s and GOP frames survive a round trip only within rounding. In the value-based
 * constructor, the frame rate must be set before SetGopSize because that conversion divides by it.
 */
using System;
using System.Linq;
using Lantedor.Media.Activities;
using Lantedor.Media.Common;
using Lantedor.Network;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Decoding
{
    public class StreamInformation
    {
        /// <summary>
        /// The same instance is returned by GetLantedorMediaStreamInformation, so any change made
        /// through it shows in every getter here.
        /// </summary>
        private Lantedor.Media.Activities.StreamInformation m_lantedorMediaActivitiesStreamInformation;
        /// <summary>
        /// Holds the upper-cased analog resolution name; it stays empty when a numeric WxH
        /// resolution was given or when construction used the wrapping constructor.
        /// </summary>
        private string m_analogResolution = string.Empty;
        /// <summary>
        /// Collects one "; "-terminated reason per rejected field, e.g. "encoding type is missing
        /// or unknown; resolution is missing, malformed; ".
        /// </summary>
        private string m_invalidationDetails;

        public bool IsValid { get; set; } = true; 
        public bool IsBitRateSupported { get; set; }
        public bool IsGopSizeSupported { get; set; }
        public bool IsResolutionCustom { get; set; }
        public bool UseEncryption { get; set; }
        public int EncryptionKeyUpdateCount { get; set; }
        public int MkisCount { get; set; }

        /// <summary>
        /// Performs no validation, so IsValid stays true; bit rate and GOP support default to true
        /// here but to false in the other constructor.
        /// </summary>
        public StreamInformation(Lantedor.Media.Activities.StreamInformation lantedorMediaActivitiesStreamInformation, bool bitRateSupported = true, bool gopSizeSupported = true, bool useEncryption = false, int rekeyCount = 0, int mkisCount = 0, bool isResolutionCustom = false)
        {
            m_lantedorMediaActivitiesStreamInformation = lantedorMediaActivitiesStreamInformation;
            m_invalidationDetails = "";
            IsBitRateSupported = bitRateSupported;
            IsGopSizeSupported = gopSizeSupported;
            IsResolutionCustom = isResolutionCustom;
            UseEncryption = useEncryption;
            EncryptionKeyUpdateCount = rekeyCount;
            MkisCount = mkisCount;
        }

        public StreamInformation(string encoding, string resolution, double frameRate, double bitRate = 0, double gopSize = 0, bool bitRateSupported = false, bool gopSizeSupported = false, bool useEncryption = false, int rekeyCount = 0, int mkisCount = 0)
        {
            // The frame rate goes in first because SetGopSize, called below, divides by it.
            m_lantedorMediaActivitiesStreamInformation = new Lantedor.Media.Activities.StreamInformation()
            {
                FrameRate = frameRate
            };

            m_lantedorMediaActivitiesStreamInformation.EncodingType = Conversions.StringToEncodingType(encoding);
            // A null encoding throws inside the conversion before this check.
            if (m_lantedorMediaActivitiesStreamInformation.EncodingType == EncodingType.Unsupported)
            {
                IsValid = false;
                m_invalidationDetails += "encoding type is missing or unknown; ";
            }

            // Bit rate and GOP are stored even when the stream has already been marked invalid.
            SetBitRate(bitRate);
            SetGopSize(gopSize);
            SetResolution(resolution);

            IsBitRateSupported = bitRateSupported;
            IsGopSizeSupported = gopSizeSupported;

            UseEncryption = useEncryption;

            EncryptionKeyUpdateCount = rekeyCount;
            MkisCount = mkisCount;
        }

        public Lantedor.Media.Activities.StreamInformation GetLantedorMediaStreamInformation()
        {
            return m_lantedorMediaActivitiesStreamInformation;
        }
        private void SetResolution(string resolution)
        {
            
            // "1920x1080" splits into two integers and gives Resolution(1920, 1080); "1920X1080"
            // does not split on the lowercase x and falls through to the analog lookup.
            var tokens = resolution.Split('x');
            int width = 0;
            int height = 0;
            if (tokens.Length == 2 && int.TryParse(tokens[0], out width) && int.TryParse(tokens[1], out height))
            {
                m_lantedorMediaActivitiesStreamInformation.StreamResolution = new Resolution(width, height);
            }
            else if (Validators.AnalogResolutions.Contains(resolution.ToUpper()))
            {
                // The analog name is stored upper-cased, and StreamResolution is left as the new
                // object's default.
                m_analogResolution = resolution.ToUpper();
            }
            else
            {
                // An unusable value becomes Resolution.Zero and marks the stream invalid.
                m_lantedorMediaActivitiesStreamInformation.StreamResolution = Resolution.Zero;
                IsValid = false;
                m_invalidationDetails += "resolution is missing, malformed; ";
            }

            // The comparison is exact and case-sensitive, unlike the analog lookup, and is made
            // whichever branch above was taken.
            IsResolutionCustom = resolution == Validators.CUSTOM;
        }

        public string GetInvalidationDetails()
        {
            return m_invalidationDetails;
        }

        public string GetResolutionString()
        {
            // Precedence is custom marker first, then the analog name, then the numeric
            // resolution.
            if (IsResolutionCustom)
            {
                return Validators.CUSTOM;
            }

            if (string.IsNullOrEmpty(m_analogResolution))
            {
                return m_lantedorMediaActivitiesStreamInformation.StreamResolution.ToString();
            }

            return m_analogResolution;
        }

        private void SetBitRate(double bitRate)
        {
            // Ignore decimal bit rate.
            m_lantedorMediaActivitiesStreamInformation.BitRate = new BitRate((ulong)(bitRate * 1000 / 8));
        }

        public double GetBitRate()
        {
            return m_lantedorMediaActivitiesStreamInformation.BitRate.KBitsPerSecond;
        }
        public string GetBitRateString()
        {
            // Math.Round uses banker's rounding, so 2.5 becomes 2 while 2047.6 becomes 2048.
            return ((int)Math.Round(m_lantedorMediaActivitiesStreamInformation.BitRate.KBitsPerSecond)).ToString();
        }
        public double GetFrameRate()
        {
            return m_lantedorMediaActivitiesStreamInformation.FrameRate;
        }

        public string GetFrameRateString()
        {
            return ((int)Math.Round(m_lantedorMediaActivitiesStreamInformation.FrameRate)).ToString();
        }

        private void SetGopSize(double gopSize)
        {
            // GOP size in seconds
            double gopSizeInSeconds = gopSize / m_lantedorMediaActivitiesStreamInformation.FrameRate;

            // This keeps the decimals of the GOP size, i.e. 27.45
            int milliseconds = (int)((gopSizeInSeconds - Math.Truncate(gopSizeInSeconds)) * 1000);
            // The seconds and milliseconds are split by truncation, so 2.4 s becomes 2 s + 400 ms
            // and anything below a millisecond is lost.
            m_lantedorMediaActivitiesStreamInformation.AverageKeyFramesInterval = new TimeSpan(0, 0, 0, (int)Math.Truncate(gopSizeInSeconds), milliseconds);
        }

        public double GetGopSize()
        {
            // Reverses SetGopSize: 25 fps × 2.4 s gives 60; a GOP of 1 at 30 fps is stored as 33
            // ms and reads back as 0.99.
            return m_lantedorMediaActivitiesStreamInformation.FrameRate * m_lantedorMediaActivitiesStreamInformation.AverageKeyFramesInterval.TotalSeconds;
        }

        public string GetGopSizeString()
        {
            // Rounding hides the millisecond loss: the 0.99 read-back above is shown as "1".
            return ((int)Math.Round(m_lantedorMediaActivitiesStreamInformation.FrameRate * m_lantedorMediaActivitiesStreamInformation.AverageKeyFramesInterval.TotalSeconds)).ToString();
        }

        public string GetEncodingTypeString()
        {
            return m_lantedorMediaActivitiesStreamInformation.EncodingType.ToString();
        }

        public long GetRtpPacketsReceived()
        {
            return m_lantedorMediaActivitiesStreamInformation.RtpPacketsReceived;
        }

        public uint GetTotalRtpPacketsLost()
        {
            return m_lantedorMediaActivitiesStreamInformation.TotalRtpPacketsLost;
        }
    }
}
