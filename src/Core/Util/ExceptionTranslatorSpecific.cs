/*
 * Maps a WebException onto the client's exception types by deciding whether the server could not
 * be reached or the exchange itself failed. IsUnreachable first checks the WebException's status
 * and then walks its chain of inner exceptions, looking for a socket error that means the host
 * could not be reached.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;

namespace Intuit.Spc.Oip.Messaging.Client.Core.Util {
    /// <summary>Turns a failed web call into the OIP client exception callers expect.</summary>
    public class ExceptionTranslatorSpecific {
        /// <summary>Always throws: NetworkUnavailableException when the server could not be reached,
        /// else NetworkCommunicationException; the web exception is the inner one.</summary>
        public static void TranslateWebException(WebException we) {
            if (IsUnreachable(we)) {
                throw new NetworkUnavailableException("The OIP server could not be reached: " + we.Message, we);
            }
            throw new NetworkCommunicationException("Communication with the OIP server failed: " + we.Message, we);
        }

        private static bool IsUnreachable(WebException we) {
            // Connect failures, name or proxy-name resolution failures and timeouts count as
            // unreachable. Any other status, such as a protocol error, falls through to the socket
            // check below.
            switch (we.Status) {
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                case WebExceptionStatus.Timeout:
                    return true;
            }
            // The socket error can be nested several levels deep, so the loop follows
            // InnerException until the chain ends.
            for (Exception cause = we.InnerException; cause != null; cause = cause.InnerException) {
                SocketException se = cause as SocketException;
                if (se != null && (se.SocketErrorCode == SocketError.ConnectionRefused
                        || se.SocketErrorCode == SocketError.HostNotFound
                        || se.SocketErrorCode == SocketError.HostUnreachable
                        || se.SocketErrorCode == SocketError.NetworkUnreachable)) {
                    return true;
                }
            }
            return false;
        }
    }
}
