/*
 * Helpers for the protocol layer: converting between nullable DateTime and SpcfCalendar, and
 * checking payload checksums as uppercase hex MD5 strings.
 */
using System;

using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Util;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Oip.Messaging.Client.Core;
using ExtExc = Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

using System.Security.Cryptography;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol.Specific {
    public class TranslationUtilSpecific {
        static readonly SpcfLogger logger = SpcfLogManager.GetLogger(typeof(TranslationUtilSpecific));
		
        /// <summary>
        /// Null in gives null out; otherwise the value is shifted to UTC and copied field by field
        /// with milliseconds forced to 0, e.g. 10:30:15.750 local at UTC+2 becomes 08:30:15.000.
        /// </summary>
        public static SpcfCalendar TranslateDateTimeToSpcfCalendar(DateTime? dt) {
			SpcfCalendar retVal = null;
			if (dt != null) {
				DateTime gToGmt = ((DateTime)dt).ToUniversalTime();
				retVal = SpcfFactory.Instance.CreateCalendar();
				retVal.SetValues(gToGmt.Year, gToGmt.Month, gToGmt.Day, gToGmt.Hour,
						gToGmt.Minute, gToGmt.Second, 0);
				logger.Debug("Translated DT " + dt.ToString() + " to SpcfCalendar " + retVal.ToString());
				
			}

			return retVal;
		}

		public static DateTime? TranslateSpcfCalendarToDateTime(SpcfCalendar cal) {
			if (cal == null) {
				return null;
			}
			DateTime gmt = new DateTime(cal.Year, cal.Month, cal.Day, cal.Hour, cal.Minute, cal.Second);
			// The new DateTime has Unspecified kind, which ToLocalTime treats as UTC, so this
			// reverses the conversion above apart from the lost milliseconds.
			gmt = gmt.ToLocalTime();
			return gmt;
		}

		public static void AssertPayloadChecksumValidates(PayloadImpl localPayload, string wireChecksum) {
			logger.Debug("Validating PayloadImpl matches checksum " + wireChecksum);
			string calcChecksumString = CalculateChecksumForPayloadImpl(localPayload);
			// Both sides are lowercased, so the case of the hex digits does not matter.
			if (!calcChecksumString.ToLower().Equals(wireChecksum.ToLower())) {
                logger.Info("Calculated PayloadImpl checksum " + calcChecksumString + " does not match required " + wireChecksum);
				throw new ChecksumInvalidException(wireChecksum);
			}
            logger.Debug("Checksum " + wireChecksum + " matched");
		}

        /** 
         * \param payload the payload to use generate the checksum 
         * \return a string representing the "checksum" for the given PayloadImpl. 
         */
		public static string CalculateChecksumForPayloadImpl(PayloadImpl payload) {
			if (payload == null) {
		        return null;
			}
			
			// Hash input is whatever BytesForChecksumCalc supplies; a null payload yields null.
			return GenerateMD5(payload.BytesForChecksumCalc);
		}

    public static string GenerateMD5(byte[] ba) {
      System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
      byte[] hash = md5.ComputeHash(ba);
      md5.Dispose();
      // BitConverter gives pairs like "0A-FF"; removing the dashes leaves 32 uppercase hex digits
      // for the 16-byte MD5 hash.
      string hashstring = BitConverter.ToString(hash);
      hashstring = hashstring.Replace("-", "");

      return hashstring;
    }
   }
}
