/*
 * Builds Infinario command and session objects directly and checks them as JSON. For events it
 * compares the payload sent to the endpoint with the serialized form kept for later, and it reads
 * session records back from their string. Every body goes through Body, so the assertions see
 * plain dictionaries and numbers as MiniJSON yields them after a round trip.
 */
using System.Collections.Generic;
using Infinario;
using Infinario.MiniJSON;
using Xunit;

namespace Game.Tests {
    /// <summary>
    /// Nothing in the program calls the Infinario classes: their request bodies and the stored
    /// session are checked here as the JSON they become.
    /// </summary>
    public class InfinarioTests {
        [Fact]
        public void AnEventIsSentWithItsAgeAndStoredWithItsTimestamp() {
            // Ten behind Command.Epoch(): the sent body derives an age from this value, while the
            // stored one keeps the timestamp itself.
            long time = Command.Epoch() - 10;
            var command = new EventCommand("company", "cookie-1", "player-7", "purchase",
                new Dictionary<string, object> { { "sku", "no_ads" } }, time);
            Dictionary<string, object> sent = Body(command.JsonPayload);
            Dictionary<string, object> stored = Body(command.JsonSerialize);

            Assert.Equal("crm/events", command.Endpoint);
            // Both bodies must carry the same ids, company, type and properties.
            foreach (Dictionary<string, object> body in new[] { sent, stored }) {
                var ids = (Dictionary<string, object>)body["customer_ids"];
                Assert.Equal("cookie-1", ids["cookie"]);
                Assert.Equal("player-7", ids["registered"]);
                Assert.Equal("company", body["company_id"]);
                Assert.Equal("purchase", body["type"]);
                Assert.Equal("no_ads", ((Dictionary<string, object>)body["properties"])["sku"]);
            }
            // Age is 10, or 11 if Epoch moves on between the two reads; whole numbers come back
            // from MiniJSON as long, hence the cast.
            Assert.InRange((long)sent["age"], 10L, 11L);
            Assert.False(sent.ContainsKey("timestamp"));
            Assert.Equal(time, stored["timestamp"]);
            Assert.False(stored.ContainsKey("age"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NullPropertiesAreLeftOutOfTheBodies(bool customer) {
            // An empty registered id and null properties, tried once as a customer and once as an
            // event; both bodies must leave out the properties key rather than carry null.
            Command command = customer
                ? new CustomerCommand("company", "cookie-1", "", null)
                : new EventCommand("company", "cookie-1", "", "start", null, Command.Epoch());
            Dictionary<string, object> sent = Body(command.JsonPayload);
            Assert.Equal(customer ? "crm/customers" : "crm/events", command.Endpoint);
            Assert.Equal("company", sent["company_id"]);
            // Customers put their ids under "ids", while events put them under "customer_ids".
            Assert.Equal("cookie-1", ((Dictionary<string, object>)sent[customer ? "ids" : "customer_ids"])["cookie"]);
            Assert.False(sent.ContainsKey("properties"));
            Assert.False(Body(command.JsonSerialize).ContainsKey("properties"));
        }

        [Fact]
        public void ACustomerCarriesItsIdsCompanyAndProperties() {
            var command = new CustomerCommand("company", "cookie-1", "player-7",
                new Dictionary<string, object> { { "country", "IV" } });
            Dictionary<string, object> sent = Body(command.JsonPayload);
            var ids = (Dictionary<string, object>)sent["ids"];
            Assert.Equal("cookie-1", ids["cookie"]);
            Assert.Equal("player-7", ids["registered"]);
            Assert.Equal("company", sent["company_id"]);
            Assert.Equal("IV", ((Dictionary<string, object>)sent["properties"])["country"]);
        }

        [Theory]
        [InlineData("player-7")]
        [InlineData(null)]
        public void SessionDataRoundTripsThroughJson(string registered) {
            // Starts at 1000 and was last seen at 1060; one row has no registered id.
            var session = new InfinarioSessionData(1000, 1060, "company", "Android", "phone", "cookie-1", registered);
            var read = new InfinarioSessionData(session.ToString());
            Assert.True(read.IsValid);
            Assert.Equal(1000, read.StartTsp);
            Assert.Equal(1060, read.LastSeenTsp);
            // A null registered id is read back as an empty string.
            Assert.Equal(new[] { "company", "Android", "phone", "cookie-1", registered ?? "" },
                new[] { read.CompanyToken, read.Platform, read.Device, read.Cookie, read.Registered });
        }

        /// <summary>
        /// Inputs that must be rejected: text that is not JSON, an array instead of an object, a
        /// missing cookieId, and a fractional lastSeenTsp.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData("[1, 2]")]
        [InlineData("{\"lastSessionStartTsp\": 1000, \"lastSeenTsp\": 1060, \"companyToken\": \"c\", \"platform\": \"p\", \"device\": \"d\"}")]
        [InlineData("{\"lastSessionStartTsp\": 1000, \"lastSeenTsp\": 1060.5, \"companyToken\": \"c\", \"platform\": \"p\", \"device\": \"d\", \"cookieId\": \"k\"}")]
        public void SessionDataFromMalformedJsonIsInvalid(string json) {
            Assert.False(new InfinarioSessionData(json).IsValid);
        }

        static Dictionary<string, object> Body(object payload) {
            // Serializing and then parsing turns any payload into plain dictionaries, lists and
            // numbers; the cast holds only when the payload is a JSON object.
            return (Dictionary<string, object>)Json.Deserialize(Json.Serialize(payload));
        }
    }
}
