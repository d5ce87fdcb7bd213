/*
 * Exception raised when a payload checksum fails validation; it keeps the rejected checksum and
 * carries it through .NET serialization.
 */
using ExtException = Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using System.Runtime.Serialization;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol {
	[System.Serializable]
	public class ChecksumInvalidException : ExtException.OipClientException {
		internal string mChecksum;

		public ChecksumInvalidException(SerializationInfo info, StreamingContext context) 
		: base(info, context) {
			// Reads back the checksum stored under the same key that GetObjectData writes, so the
			// two key strings must stay in step.
			this.mChecksum = info.GetString("mChecksum");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("mChecksum", mChecksum);
		}

		public ChecksumInvalidException(string checksum) 
		: base("Checksum validation failed for checksum " + checksum) {
			mChecksum = checksum;
		}
	}
}
