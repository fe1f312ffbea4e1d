/*
 * Compares the measured properties of a received video stream with the expected ones and writes a
 * readable report into the caller's StringBuilder. ValidateStreamValues runs the checks in a fixed
 * order: codec, resolution, frame rate, GOP, bit rate, then key rotation when encryption is on. It
 * starts at Success and lets most misses lower the result only to SuccessWithWarnings. It sets
 * Failure for missing input, a codec mismatch, no decoded frames or an unchanged key. The numeric
 * checks rest on IsValueAcceptable, a tolerance band sized relative to the expected value.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Lantedor.UnitCertificationTool.Utils;
using Lantedor.Media.Common;
using System.Text.RegularExpressions;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Decoding
{
    /// <summary>
    /// Expected values poper validators
    /// </summary>
    public class Validators
    {
        /// <summary>
        /// static CUSTOM resolution name reference
        /// </summary>        
        public static readonly string CUSTOM = "CUSTOM";

        /// <summary>
        /// Analog resolutions list
        /// </summary>
        public static readonly List<string> AnalogResolutions = new List<string>()
        { "QCIF", "CIF", "2CIF", "4CIF", "D1", "EXTENDEDD1", "VGA" };

        /// <summary>
        /// Validates StreamInformation according to the following set of rules:
        /// - Measured frame rate and gop must be within 20% of expected values
        /// - Measured bit rate must be at most the expected value or within 20% of it
        /// - Resolution must match
        /// </summary>
        public static TestResult ValidateStreamValues(StringBuilder testOutput, StreamInformation streamValues,
            StreamInformation expectedStreamValues)
        {

            // Default result
            TestResult res = new TestResult() { Status = ResultStatus.Success };

            // Test if values are null => device did not stream (insufficient values to complete comparison)
            if (streamValues == null || expectedStreamValues == null)
            {
                // Either side missing ends the check here with Failure; nothing else is written to
                // the report.
                res.Status = ResultStatus.Failure;
                testOutput.AppendLine("FAILURE: Not enough values to compare. The device under test" +
                            " may not have streamed correctly.");
            }
            else if (!(streamValues.IsValid && expectedStreamValues.IsValid))
            {
                // Reached only with both objects present; an invalid flag on either side
                // downgrades to warnings and skips every comparison below.
                res.Status = ResultStatus.SuccessWithWarnings;
                testOutput.AppendLine("WARNING: Stream values are flagged as invalid. This seems like an internal error." +
                                         " MeasuredValues: " + streamValues.GetInvalidationDetails() +
                                         ". ExpectedValues: " + expectedStreamValues.GetInvalidationDetails());

            }
            else
            {
                testOutput.AppendLine("=============Results=============");
                testOutput.AppendLine("The following values are detected from the stream received from the device:");
                testOutput.AppendLine("RTP packets received: " + streamValues.GetRtpPacketsReceived());
                testOutput.AppendLine("RTP packets lost: " + streamValues.GetTotalRtpPacketsLost());
                testOutput.Append("Codec: " + streamValues.GetEncodingTypeString() + " ... ");
                // Codec names are compared as exact strings, so any difference in case or spelling
                // counts as a mismatch.
                if (streamValues.GetEncodingTypeString() != expectedStreamValues.GetEncodingTypeString())
                {
                    testOutput.AppendLine("FAILURE: Codec does not match: expected: " +
                                              expectedStreamValues.GetEncodingTypeString() +
                                              ". actual: " + streamValues.GetEncodingTypeString() + ".");

                    // Update validation result
                    res.Status = ResultStatus.Failure;
                    //Codec does not match would be a fail but because we detect that the problem most of time is due to
                    //a network problem, we need to advise that the complete packet buffer wasn't analysis
                    testOutput.AppendLine("WARNING:  the unit may not have had enough time to stream enough packets (check" +
                                          " configurable parameter Streaming.Duration). Another streaming problem from the unit could also have occured.");
                }
                else
                {
                    testOutput.AppendLine("SUCCESS: codec matches.");
                }

                testOutput.Append("Resolution: " + streamValues.GetResolutionString() + " ... ");
                // A custom measured resolution is never compared with the target; it only lowers
                // the result to warnings.
                if (streamValues.IsResolutionCustom)
                {
                    // The ternary after this line lowers the status to SuccessWithWarnings only
                    // while it compares greater than that value, so a status at or below it is
                    // kept; the same expression follows each warning below.
                    testOutput.AppendLine("WARNING: expected " + CUSTOM + ".");

                    // Update validation result for PASSED-FAILED only (do not go below Warning)
                    res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                }
                else if (!AreResolutionMatching(expectedStreamValues.GetResolutionString(),
                                                streamValues.GetResolutionString(),
                                                string.Equals(expectedStreamValues.GetEncodingTypeString(),
                                                              EncodingType.MJpeg.ToString(),
                                                              StringComparison.OrdinalIgnoreCase)))
                {
                    // Reached when the exact, named or MJPEG matching rejected the pair; a plain
                    // WxH pair still passes if each side is within 10%, so 1280x720 expected and
                    // 1200x704 measured passes (80 ≤ 128, 16 ≤ 72). Named targets such as CIF
                    // never parse here and end as a warning.
                    if (IsResolutionAcceptable(streamValues.GetResolutionString(),
                        expectedStreamValues.GetResolutionString()))
                    {
                        testOutput.AppendLine("SUCCESS: acceptable according to target  " +
                                     expectedStreamValues.GetResolutionString());
                    }
                    else
                    {
                        testOutput.AppendLine("WARNING: too far from target " +
                                     expectedStreamValues.GetResolutionString());

                        // Update validation result for PASSED-FAILED only (do not go below Warning)
                        res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                    }
                }
                else
                {
                    testOutput.AppendLine("SUCCESS: resolution matches.");
                }

                testOutput.Append(string.Format("FrameRate: {0:0.00} fps ... ", Math.Round(streamValues.GetFrameRate(), 2)));
                // A zero rate skips the tolerance check and falls through to Failure; a positive
                // rate outside ±20% only warns. With a 30 fps target, 24 to 36 fps passes.
                if (streamValues.GetFrameRate() != 0 && IsFrameRateAcceptable(streamValues,
                                                   expectedStreamValues))
                {
                    testOutput.AppendLine("SUCCESS: "
                                 + string.Format("acceptable according to target {0:0.00} fps.",
                                                 Math.Round(expectedStreamValues.GetFrameRate(), 2)));
                }
                else if (streamValues.GetFrameRate() > 0)
                {
                    testOutput.AppendLine("WARNING: "
                                 + string.Format("too far from target {0:0.00} fps.",
                                                 Math.Round(expectedStreamValues.GetFrameRate(), 2)));

                    // Update validation result for PASSED-FAILED only (do not go below Warning)
                    res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                }
                else
                {
                    // Reached for a measured rate of zero or below.
                    testOutput.AppendLine("FAILURE: No frames were decoded.");

                    // Update validation result
                    res.Status = ResultStatus.Failure;
                }

                // GOP is checked only when the measured stream reports it; a target that does not
                // support it yields an INFO line with no effect on the result.
                if (streamValues.IsGopSizeSupported)
                {
                    testOutput.Append(string.Format("Gop: {0:0.0} frames ... ", Math.Round(streamValues.GetGopSize(), 1)));
                    if (expectedStreamValues.IsGopSizeSupported)
                    {
                        if (IsGopAcceptable(streamValues,
                                                    expectedStreamValues))
                        {
                            testOutput.AppendLine("SUCCESS: "
                                         + string.Format("acceptable according to target {0:0.0} frames.",
                                                         Math.Round(expectedStreamValues.GetGopSize(), 1)));
                        }
                        else
                        {
                            testOutput.AppendLine("WARNING: "
                                         + string.Format("too far from target {0:0.0} frames.",
                                                         Math.Round(expectedStreamValues.GetGopSize(), 1)));

                            // Update validation result for PASSED-FAILED only (do not go below Warning)
                            res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                        }
                    }
                    else //gop size is not configurable, we don't have target to compare
                    {
                        testOutput.AppendLine("INFO: GopSize is not configurable. No target.");
                    }
                }
                else
                {
                    testOutput.AppendLine("Skipping gop verification since it is not supported.");
                }

                // Same pattern as GOP: unsupported on the measured side skips the check,
                // unsupported on the target side only writes an INFO line.
                if (streamValues.IsBitRateSupported)
                {
                    testOutput.Append(string.Format("BitRate: {0:0.000} kbps... ", Math.Round(streamValues.GetBitRate(), 3)));
                    if (expectedStreamValues.IsBitRateSupported)
                    {
                        if (IsBitRateAcceptable(streamValues, expectedStreamValues))
                        {
                            testOutput.AppendLine("SUCCESS: "
                                         + string.Format("acceptable according to target {0:0.000} kbps.",
                                                         Math.Round(expectedStreamValues.GetBitRate(), 3)));
                        }
                        else
                        {
                            testOutput.AppendLine("WARNING: "
                                                    + string.Format("too far from target {0:0.000} kbps.",
                                                                    Math.Round(expectedStreamValues.GetBitRate(), 3)));

                            // Update validation result for PASSED-FAILED only (do not go below Warning)
                            res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                        }
                    }
                    else //Bitrate is not configurable
                    {
                        testOutput.AppendLine("INFO: BitRate is not configurable. No target.");
                    }

                }
                else
                {
                    testOutput.AppendLine("Skipping bit rate verification since it is not supported.");
                }

                // The success line reports rekeyAttemptCount - 1 re-keys, and the keysCount check
                // needs two keys, one first key plus at least one rotation.
                if (streamValues.UseEncryption)
                {
                    int rekeyAttemptCount = streamValues.EncryptionKeyUpdateCount;
                    int keysCount = streamValues.MkisCount;
                    // One attempt or fewer only warns, and the key checks below still run.
                    // Example: 3 attempts with 3 keys reaches SUCCESS, 3 attempts with 2 keys
                    // warns, and 1 key fails.
                    if (rekeyAttemptCount <= 1)
                    {
                        testOutput.AppendLine("WARNING: No rekey command was attempted. Consider changing the SrtpKeyRotationDelay.");
                        // Update validation result for PASSED-FAILED only (do not go below Warning)
                        res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                    }

                    // 1 first key + rekey
                    if (keysCount < 2)
                    {
                        testOutput.AppendLine("FAILURE: Encryption key didn't change");
                        res.Status = ResultStatus.Failure;
                    }
                    else if (keysCount < rekeyAttemptCount) // All the key rotation didn't work to we warn
                    {
                        testOutput.AppendLine("WARNING: " + string.Format("Encryption key didn't change for at " +
                            "least one re-key attempt. Rekey attemps: {0}, keys in the stream: {1}.", rekeyAttemptCount, keysCount));
                        res.Status = res.Status > ResultStatus.SuccessWithWarnings ? ResultStatus.SuccessWithWarnings : res.Status;
                    }
                    else
                    {
                        // Written without a newline, so the SUCCESS text follows on the same
                        // report line.
                        testOutput.Append(string.Format("{0} re-key attempted. Total number of used keys: {1}.", (rekeyAttemptCount - 1), keysCount));
                        testOutput.AppendLine("SUCCESS: Unit is able to perform key rotations correctly.");
                    }
                }

                // Uses Append, so the report ends without a trailing newline.
                testOutput.Append("=================================");
            }

            // Still Success only when no check along the way lowered it.
            return res; 
            
        }


        /// <summary>
        /// Compears acceptable resolutions (if the measured resolution is within acciptable range of the expected resolution)
        /// </summary>
        public static bool AreResolutionMatching(string expected, string received, bool isMjpeg)
        {
            // Both quantifiers allow zero digits, so this pattern matches any string containing a
            // lowercase x; named sizes such as QCIF or VGA fail it and reach the switch below.
            const string numberSizePattern = @"[0-9]*x[0-9]*";
            // Exact ordinal equality passes regardless of format or codec.
            if (string.CompareOrdinal(expected, received) == 0)
            {
                return true;
            }
            else if (!Regex.IsMatch(expected, numberSizePattern))
            {
                // Resolution is an acceptable value
                switch (expected)
                {
                    // Each name accepts two sizes, such as 176x120 or 176x144 for QCIF; EXTENDEDD1
                    // accepts 752x480 or 736x576, and VGA only 640x480. A name outside these cases
                    // falls through to false.
                    case "QCIF":
                        return string.CompareOrdinal(received, "176x120") == 0 ||
                            string.CompareOrdinal(received, "176x144") == 0;
                    case "CIF":
                        return string.CompareOrdinal(received, "352x240") == 0 ||
                            string.CompareOrdinal(received, "352x288") == 0;
                    case "2CIF":
                        return string.CompareOrdinal(received, "704x240") == 0 ||
                            string.CompareOrdinal(received, "704x288") == 0;
                    case "4CIF":
                        return string.CompareOrdinal(received, "704x480") == 0 ||
                            string.CompareOrdinal(received, "704x576") == 0;
                    case "D1":
                        return string.CompareOrdinal(received, "720x480") == 0 ||
                            string.CompareOrdinal(received, "720x576") == 0;
                    case "EXTENDEDD1":
                        return string.CompareOrdinal(received, "752x480") == 0 ||
                            string.CompareOrdinal(received, "736x576") == 0;
                    case "VGA":
                        return string.CompareOrdinal(received, "640x480") == 0;
                }
            }
            else if (isMjpeg)
            {
                // Resolution is configured from the UCT (ex. 1200x900)
                string[] expectedSize = expected.Split('x');
                // Only for MJPEG targets: both sides must split into two integers, and each
                // dimension may differ by up to 8 pixels, so a 1200x900 target accepts 1192x904
                // but not 1190x900.
                string[] receivedSize = received.Split('x');
                if (expectedSize.Length == 2 && receivedSize.Length == 2 &&
                    int.TryParse(expectedSize[0], out int expectedWidth) &&
                    int.TryParse(expectedSize[1], out int expectedHeight) &&
                    int.TryParse(receivedSize[0], out int receivedWidth) &&
                    int.TryParse(receivedSize[1], out int receivedHeight))
                {
                    return Math.Abs(expectedWidth - receivedWidth) <= 8 &&
                        Math.Abs(expectedHeight - receivedHeight) <= 8;
                }
            }

            // Non-MJPEG WxH targets that differ from the measured text, and anything that fails to
            // parse, end here.
            return false;
        }


        /// <summary>
        /// Checks if the measured frame rate matches the expected frame rate
        /// </summary>
        public static bool IsFrameRateAcceptable(StreamInformation streamValues,
                                                StreamInformation expectedStreamValues)
        {
            // Frame rate and GOP both use a symmetric ±20% band around the target.
            return IsValueAcceptable(streamValues.GetFrameRate(), expectedStreamValues.GetFrameRate(), 0.2);
        }


        /// <summary>
        /// Checks if the measured gop size matches the expected gop size
        /// </summary>
        public static bool IsGopAcceptable(StreamInformation streamValues, StreamInformation expectedStreamValues)
        {
            return IsValueAcceptable(streamValues.GetGopSize(), expectedStreamValues.GetGopSize(), 0.2);
        }


        /// <summary>
        /// Checks if the measured bit rate matches the expected bit rate
        /// </summary>
        public static bool IsBitRateAcceptable(StreamInformation streamValues,
                                                StreamInformation expectedStreamValues)
        {
            // Bit rate is one-sided: anything at or under the target passes outright, and only an
            // excess is held to 20%. With a 2000 kbps target, 2300 passes (300 ≤ 400) and 2500
            // does not (500 > 400).
            var isBitRateAcceptable = streamValues.GetBitRate() <= expectedStreamValues.GetBitRate();
            if (!isBitRateAcceptable)
            {
                isBitRateAcceptable = IsValueAcceptable(streamValues.GetBitRate(),
                    expectedStreamValues.GetBitRate(), 0.2);
            }

            return isBitRateAcceptable;
        }


        /// <summary>
        /// Checks if the resolution is acceptable
        /// </summary>
        public static bool IsResolutionAcceptable(string measuredResolutionValue, string expectedResolutionValue)
        {
            bool isResAcceptable = false;

            // Any side that does not split into exactly two integers makes the result false,
            // including named resolutions such as CIF.
            string[] receivedDimension = measuredResolutionValue.Split('x');
            int sizeDemntions = 2;
            if (receivedDimension.Length == sizeDemntions &&
                int.TryParse(receivedDimension[0], out int measuredWidthValue) &&
                    int.TryParse(receivedDimension[1], out int measuredHeightValue))
            {
                string[] expectedDimension = expectedResolutionValue.Split('x');
                if (expectedDimension.Length == sizeDemntions &&
                    int.TryParse(expectedDimension[0], out int expectedWidthValue) &&
                    int.TryParse(expectedDimension[1], out int expctedHeightValue))
                {
                    // Uses a 10% band, with width and height tested independently.
                    isResAcceptable = IsValueAcceptable(measuredWidthValue, expectedWidthValue, 0.1) &&
                                      IsValueAcceptable(measuredHeightValue, expctedHeightValue, 0.1);
                }
            }

            return isResAcceptable;
        }


        /// <summary>
        /// Checks if value and expectedValue are within set percentage range
        /// </summary>
        private static bool IsValueAcceptable(double value, double expectedValue,
                                                double percentage)
        {
            // Holds the allowed deviation from the target: 0.2 × 30 gives 6, so values 24 to 36
            // pass, bounds included. A zero target allows only an exact match, and a negative
            // target makes the deviation negative so nothing passes.
            double minAcceptableValue = percentage * expectedValue;

            // Measured value must be +/- percentage% of target
            if (Math.Abs(expectedValue - value) > minAcceptableValue)
            {
                return false;
            }

            return true;
        }
    }
}
