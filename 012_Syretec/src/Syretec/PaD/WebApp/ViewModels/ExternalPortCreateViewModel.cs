/*
 * Validates the two text inputs of a form that creates an external port and turns them into
 * integers. Validate first checks that both strings are present and stops early if either is
 * blank. Otherwise it parses each string, range-checks the port, checks the client type against a
 * known set, and stores the parsed numbers in the read-only result properties for the caller.
 */
namespace Syretec.PaD.WebApp.ViewModels {
    using System.Linq;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Syretec.PaD.Domain;

    public class ExternalPortCreateViewModel {
        private string _portNumber;
        private string _clientType;
        /// <summary>
        /// Set only by Validate, so it stays 0 until a parse succeeds.
        /// </summary>
        private int _portNumberResult;
        private int _clientTypeResult;

        public string PortNumber {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        public string ClientType {
            get { return _clientType; }
            set { _clientType = value; }
        }

        /// <summary>
        /// The private setter means only Validate fills this, and it holds a meaningful number only
        /// after Validate has run.
        /// </summary>
        public int PortNumberResult {
            get { return _portNumberResult; }
            private set { _portNumberResult = value; }
        }

        public int ClientTypeResult {
            get { return _clientTypeResult; }
            private set { _clientTypeResult = value; }
        }

        public ModelStateDictionary Validate() {
            ModelStateDictionary result = new ModelStateDictionary();
            if (string.IsNullOrWhiteSpace(PortNumber)) {
                result.AddModelError(nameof(PortNumber), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }
            if (string.IsNullOrWhiteSpace(ClientType)) {
                result.AddModelError(nameof(ClientType), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }

            // Returning here stops a blank field from also getting a second, parse-failure error.
            if (!result.IsValid) {
                return result;
            }

            int port;
            // PortNumberResult is stored before the range check, so "70000" leaves 70000 in it
            // along with an error. An unparsable input such as "80a" leaves it unchanged.
            if (int.TryParse(PortNumber, out port)) {
                PortNumberResult = port;
                // The accepted range is 1 to 65535 inclusive, and zero, negatives and larger
                // values all share one message.
                if (port <= 0) {
                    result.AddModelError(nameof(PortNumber), global::Resources.ResourceDecoder.ReadStringAt(24020));
                } else if (port > 65535) {
                    result.AddModelError(nameof(PortNumber), global::Resources.ResourceDecoder.ReadStringAt(24020));
                }
            } else {
                result.AddModelError(nameof(PortNumber), global::Resources.ResourceDecoder.ReadStringAt(23980));
            }

            int client;
            if (int.TryParse(ClientType, out client)) {
                ClientTypeResult = client;
                // A well-formed number still fails unless it equals the Value of some entry
                // returned by ExternalPort.GetClientTypes().
                if (!ExternalPort.GetClientTypes().Any(c=> c.Value == this.ClientTypeResult)) {
                    result.AddModelError(nameof(ClientType), global::Resources.ResourceDecoder.ReadStringAt(24176));
                }
            } else {
                result.AddModelError(nameof(ClientType), global::Resources.ResourceDecoder.ReadStringAt(24148));
            }

            return result;
        }
    }
}
