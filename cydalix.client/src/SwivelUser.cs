/*
 * Holds the user data shared by SwivelRequestUser and SwivelResponseUser. The constructor creates
 * every collection, and their setters are private, so code that only adds entries never meets a
 * null collection.
 */
namespace cydalix.client
{
    using System.Collections.Generic;

    /// <summary>
    /// These names are written verbatim as Policy attribute names in requests and matched
    /// case-insensitively when replies are read.
    /// </summary>
    public enum SwivelUserPolicy
    {
        changePin,
        disabled,
        locked,
        pinNeverExpires
    };

    public class SwivelUser
    {
        public SwivelUser()
        {
            Groups = new List<string>();
            Attributes = new Dictionary<string, string>();
            Policies = new Dictionary<SwivelUserPolicy, bool>();
            Rights = new Dictionary<SwivelUserRight, bool>();
        }

        public string AlertTransportDestination { get; protected set; }

        public string AlertTransportName { get; protected set; }

        public string StringTransportDestination { get; protected set; }

        public string StringTransportName { get; protected set; }

        /// <summary>
        /// A missing key means the policy is not mentioned, which is distinct from an explicit
        /// false.
        /// </summary>
        public Dictionary<SwivelUserPolicy, bool> Policies { get; private set; }

        public Dictionary<SwivelUserRight, bool> Rights { get; private set; }

        public List<string> Groups { get; private set; }

        /// <summary>
        /// Written as the Oath element's SerialNumber attribute when non-empty.
        /// </summary>
        public string Token { get; protected set; }

        public string Name { get; protected set; }

        public Dictionary<string, string> Attributes { get; private set; }
    }
}
