/*
 * Turns an exception caught from a SOAP call into one of the client's OipClientException types.
 * The caller wraps the caught exception, may set the fault XML, a class name, a replacement
 * message and text to put before or after, then reads TranslatedException or calls
 * ThrowTranslatedException. The server class name comes from the fault XML, else from a set name,
 * else from the caught exception's type, and that name picks the result type.
 */
using System;

using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Reflect;
using Intuit.Spc.Foundations.Primary.Logging;

using ExtExc = Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Protocol {
	/// <summary>Within server-side-thrown exceptions, that would be translated to 
	/// incoming client-side SOAP Faults, this class tries to pull back out and 
	/// return the "original exception" behind the mask of SOAP Faults.</summary>
	public class SoapExceptionTranslator {
		static SpcfLogger logger = SpcfLogManager.GetLogger(typeof(SoapExceptionTranslator));

		/// <summary>
		/// Prefix of the element whose local name is read as the server exception class name.
		/// </summary>
		const string SEARCH_STRING = "<ns1:";
		const int BUNDLE_MODULE_ID = 51;
		public const string UNKNOWN_EXCEPTION = "UnknownException";
		
		string mXmlString;
		System.Exception mInnerException;

		string mExceptionMessageOverride;
		string mPreMessage;
		string mPostMessage;

		public SoapExceptionTranslator(System.Exception newException) {
			mXmlString = "";
			mObservedClassName = UNKNOWN_EXCEPTION;
			mInnerException = newException;
		}

		string mObservedClassName = UNKNOWN_EXCEPTION;
		/// <summary>
		/// A non-empty value also updates the class name at once; an empty one leaves the previous
		/// name in place.
		/// </summary>
		public virtual string XMLString {
			set {
				mXmlString = value;
				if (value.Length > 0) {
					mObservedClassName = DeriveClassNameFromXml(value);
				}
			}
			get {
				return mXmlString;
			}
		}

		public virtual string ClassName {
			set {
				mObservedClassName = value;
			}
			get {
				return mObservedClassName;
			}
		}

		public virtual string ExceptionMessageOverride {
			set {
				mExceptionMessageOverride = value;
			}
		}

		public virtual void PrependMessage(string msg) {
			mPreMessage = msg;
		}

		public virtual void AppendMessage(string msg) {
			mPostMessage = msg;
		}

		public virtual ExtExc.OipClientException TranslatedException {
			get {
				string errMsg = "";
				if (mPreMessage != null) {
					errMsg = errMsg + mPreMessage + " ";
				}

				ExtExc.OipClientException newOCEx = null;

				// Non-empty XML always overrides a name set through ClassName; the inner
				// exception's type is consulted only when neither XML nor a set name is available.
				if (mXmlString.Length > 0) {
					mObservedClassName = DeriveClassNameFromXml(mXmlString);
				} else if (mObservedClassName.Equals(SoapExceptionTranslator.UNKNOWN_EXCEPTION)) {
					mObservedClassName = DeriveClassNameFromInnerException(mInnerException);
				}
				logger.Trace("getTranslatedException; set mObservedClassName = " + mObservedClassName);


				if (mExceptionMessageOverride != null)
					errMsg += mExceptionMessageOverride;
				else
					errMsg += mInnerException.Message;

				// Example: pre "Send failed", message "timeout", class TransientServerException
				// and no post give "Send failed timeout [TransientServerException]".
				errMsg = errMsg + " [" + mObservedClassName + "]";

				if (mPostMessage != null) {
					errMsg = errMsg + " " + mPostMessage;
				}

				// The name groups here and below do not overlap, so at most one branch assigns
				// newOCEx even though they are separate ifs.
				if (mObservedClassName.Equals("BundleTooLongException") || mObservedClassName.Equals("BundleTooBigException")
				|| mObservedClassName.Equals("ChannelDisabledException") || mObservedClassName.Equals("ChannelNotEmptyException")
				|| mObservedClassName.Equals("IllegalUpdateException") || mObservedClassName.Equals("ChannelFullException")) {
					newOCEx = new ExtExc.InconsistentUsageException(errMsg, mInnerException);
					newOCEx.OverrideModuleId(BUNDLE_MODULE_ID);
				}
				if (mObservedClassName.Equals("ChannelDoesNotExistException") || mObservedClassName.Equals("InvalidParameterException")
				|| mObservedClassName.Equals("MissingDataException") || mObservedClassName.Equals("InputDataException")
				|| mObservedClassName.Equals("WrongChannelTypeException") || mObservedClassName.Equals("MessageDoesNotExistException")
				|| mObservedClassName.Equals("DestinationDoesNotExistException") || mObservedClassName.Equals("DuplicateIDException")) {
					newOCEx = new ExtExc.InvalidParameterException(errMsg, mInnerException);
					newOCEx.OverrideModuleId(BUNDLE_MODULE_ID);
				}

				// This case rebuilds the message without the inner message or class tag and moves
				// the inner message into CauseDetails instead.
				if (mObservedClassName.Equals("AssociatedGroupDoesNotExistException")) {
					errMsg = "";
					if (mPreMessage != null) {
						errMsg = mPreMessage + " ";
					}
					errMsg += "Specified product is unknown to OIP. Product must be created ";
					errMsg += "in the OIP database before it can be referenced by an OIP Channel.";

					newOCEx = new ExtExc.InvalidParameterException(errMsg, mInnerException);
					newOCEx.OverrideModuleId(BUNDLE_MODULE_ID);
					newOCEx.CauseDetails = mInnerException.Message;
					string res = "Create a new 'AssociatedGroup' in the OIP database.";
					newOCEx.SuggestedResolution = res;
				}

				if (mObservedClassName.Equals("TransientServerException")) {
					newOCEx = new ExtExc.TransientMessagingException(errMsg, mInnerException);
					newOCEx.OverrideModuleId(BUNDLE_MODULE_ID);
				}

				// Any name not matched above, including UnknownException, becomes a
				// GeneralOipException; every path sets the same module id.
				if (newOCEx == null) {
					newOCEx = new ExtExc.GeneralOipException(errMsg, mInnerException);
					newOCEx.OverrideModuleId(BUNDLE_MODULE_ID);
				}

				logger.Debug("getTranslatedException returning exception of type: " + newOCEx);
				return newOCEx;
			}
		}
		
		public virtual void ThrowTranslatedException() {
		    throw this.TranslatedException;
		}

		/// <summary>
		/// Reads the text from just after the first "&lt;ns1:" up to the next space, e.g.
		/// "&lt;ns1:ChannelFullException xmlns=..." yields "ChannelFullException".
		/// </summary>
		protected virtual string DeriveClassNameFromXml(string xml) {
			string result = null;
			int searchStringEndIdx = xml.IndexOf(SEARCH_STRING) + SEARCH_STRING.Length;
			// IndexOf returns -1 when the prefix is absent, making the end index -1 + 5 = 4, which
			// equals Length - 1; that value marks the not-found case.
			if (searchStringEndIdx != SEARCH_STRING.Length - 1) {
				int spaceIdx = mXmlString.IndexOf(" ", searchStringEndIdx);
			    result = mXmlString.Substring(searchStringEndIdx, spaceIdx - searchStringEndIdx);
			} else {
				logger.Warn("Unable to determine class name for xml: " + xml);
				result = SoapExceptionTranslator.UNKNOWN_EXCEPTION;
			}

			return result;
		}

		protected virtual string DeriveClassNameFromInnerException(System.Exception exception) {
			string result = null;
            SpcfClass ec = SpcfFactory.Instance.CreateClassFromInstance(mInnerException);
		    var fullClassName = ec.FullName;

			// Keeps only the part after the last dot, e.g. "System.TimeoutException" gives
			// "TimeoutException"; a name without dots is kept whole because LastIndexOf returns
			// -1.
			int lastDotIdx = fullClassName.LastIndexOf(".");
			result = fullClassName.Substring(lastDotIdx + 1);

			return result;
		}

	}
}
