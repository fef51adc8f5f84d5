/*
 * Builds a tracked event for the crm/events endpoint from a type, optional properties and a time.
 * JsonSerialize keeps the absolute timestamp. JsonPayload instead sends an age relative to
 * Command.Epoch() at the moment it is read.
 */
using System.Collections.Generic;

namespace Infinario {
    public class EventCommand : Command {
        private const string EVENTS_API_ROUTE = "crm/events";
        private string Type;
        private long Time;
        private string Company;
        private object Properties;

        public EventCommand(string company, string cookie, string registered, string type, object properties, long time) {
            Company = company;
            Cookie = cookie;
            Registered = registered;
            Properties = properties;
            Type = type;
            Time = time;
        }
        public override string Endpoint
        {
            get { return EVENTS_API_ROUTE; }
        }

        public override object JsonSerialize
        {
            get
            {
                // Same fields as JsonPayload except the original timestamp replaces age, so the
                // event's time does not depend on when this is read.
                Dictionary<object, object> payload = new Dictionary<object, object>
                {
                    {"customer_ids", GetIdsDict()},
                    {"company_id", Company},
                    {"type", Type},
                    {"timestamp", Time}
                };

                if (Properties != null)
                {
                    payload.Add("properties", Properties);
                }

                return payload;
            }
        }

        public override object JsonPayload
        {
            get
            {
                Dictionary<object, object> payload = new Dictionary<object, object>
                {
                    {"customer_ids", GetIdsDict()},
                    {"company_id", Company},
                    {"type", Type},
                    {"age", Command.Epoch() - Time}
                };

                if (Properties != null)
                {
                    payload.Add("properties", Properties);
                }

                return payload;
            }
        }
    }
}
