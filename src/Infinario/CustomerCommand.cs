/*
 * Builds a customer request for the crm/customers endpoint from a company token, cookie,
 * registered id and optional properties. The payload holds the ids from GetIdsDict, the company
 * token and any properties.
 */
using System.Collections.Generic;
using Infinario.MiniJSON;

namespace Infinario {
    public class CustomerCommand : Command {
        private const string CUSTOMERS_API_ROUTE = "crm/customers";
        private string CompanyToken;
        private object Properties;

        public CustomerCommand(string company, string cookie, string registered, object properties) {
            CompanyToken = company;
            Cookie = cookie;
            Registered = registered;
            Properties = properties;
        }

        public override string Endpoint
        {
            get { return CUSTOMERS_API_ROUTE; }
        }

        public override object JsonPayload
        {
            get
            {
                Dictionary<object, object> payload = new Dictionary<object, object>
                {
                    {"ids", GetIdsDict()},
                    {"company_id", CompanyToken}
                };

                // properties is left out entirely when null rather than sent as null.
                if (Properties != null)
                {
                    payload.Add("properties", Properties);
                }

                return payload;
            }
        }
    }
}
