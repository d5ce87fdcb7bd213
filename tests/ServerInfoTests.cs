/*
 * Checks LoadServerInfo on the client's broker. Its map reports message.count as the number of
 * stored messages, 0 before and 2 after two sends, and server.url as the server's address. When
 * the client is built with false, the call throws NetworkUnavailableException.
 */
using Intuit.Spc.Foundations.Portability.Collections;
using Intuit.Spc.Oip.Messaging.Client.Externalapi.Exception;
using Xunit;

namespace Backend.Tests {
    /// <summary>MessageBrokerImpl.LoadServerInfo through the ServerInfoAction.</summary>
    public class ServerInfoTests {
        [Fact]
        public void LoadsTheServersInfo() {
            using (MessagingClient client = new MessagingClient()) {
                client.StartProcessor();
                Assert.Equal("0", client.Broker.LoadServerInfo().GetItem("message.count"));
                client.Send(MessagingClient.NewMessage("i1", "news", "a"), MessagingClient.NewMessage("i2", "news", "b"));

                SpcfMap<string, string> info = client.Broker.LoadServerInfo();

                Assert.Equal("2", info.GetItem("message.count"));
                Assert.Equal(client.Server.Url, info.GetItem("server.url"));
            }
        }

        [Fact]
        public void UnreachableServerIsNetworkUnavailable() {
            using (MessagingClient client = new MessagingClient(false)) {
                // No server was started for this client, so the call must fail with
                // NetworkUnavailableException.
                Assert.Throws<NetworkUnavailableException>(() => client.Broker.LoadServerInfo());
            }
        }
    }
}
