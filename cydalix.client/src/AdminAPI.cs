/*
 * Holds the XML element and attribute names and the protocol version string used when building
 * requests and reading replies, as constants only. Several attribute constants share the value
 * "name", so their meaning depends on which element carries them.
 */
namespace cydalix.client
{
    public sealed class AdminAPI
    {
        /// <summary>
        /// Written as the version attribute on the root of every request built by
        /// SwivelAdminRequest and SwivelHelpdeskRequest.
        /// </summary>
        public const string ADMIN_API_VERSION = "3.4";

        /* ATTRIBUTES */
        public const string ATTRIBUTE_ADMIN_REQUEST_SECRET = "secret";
        /// <summary>
        /// Paired with the secret attribute on the same root element.
        /// </summary>
        public const string ATTRIBUTE_ADMIN_REQUEST_VERSION = "version";
        /// <summary>
        /// Used with "value" on each Attribute child of Attributes, giving one name and value pair
        /// per custom user attribute.
        /// </summary>
        public const string ATTRIBUTE_ATTRIBUTE_NAME = "name";
        public const string ATTRIBUTE_ATTRIBUTE_VALUE = "value";
        public const string ATTRIBUTE_CREDENTIALS_PASSWORD = "password";
        public const string ATTRIBUTE_CREDENTIALS_PIN = "pin";
        /// <summary>
        /// SwivelRequestUser writes this and "send" with the literal value "true", and only when
        /// the flag is set.
        /// </summary>
        public const string ATTRIBUTE_CREDENTIALS_AUTO_CREATE = "autocreate";
        public const string ATTRIBUTE_CREDENTIALS_SEND = "send";
        public const string ATTRIBUTE_GROUP_NAME = "name";
        /// <summary>
        /// Differs only in case from the policy constant "changePin"; readers that match
        /// case-insensitively treat the two alike.
        /// </summary>
        public const string ATTRIBUTE_IDLE_CHANGE_PIN = "changePIN";
        public const string ATTRIBUTE_IDLE_CREATED = "created";
        public const string ATTRIBUTE_IDLE_LOGIN = "lastLogin";
        public const string ATTRIBUTE_IDLE_SELF_RESET = "selfReset";
        /// <summary>
        /// SwivelReport formats this value with the pattern dd-MMM-yyyy.
        /// </summary>
        public const string ATTRIBUTE_IDLE_SINCE_DATE = "since";
        /// <summary>
        /// These policy names match the SwivelUserPolicy enum names, which are what
        /// SwivelRequestUser actually writes as Policy attribute names.
        /// </summary>
        public const string ATTRIBUTE_POLICY_CHANGE_PIN = "changePin";
        public const string ATTRIBUTE_POLICY_DISABLED = "disabled";
        public const string ATTRIBUTE_POLICY_LOCKED = "locked";
        public const string ATTRIBUTE_POLICY_PIN_NEVER_EXPIRES = "pinNeverExpires";
        public const string ATTRIBUTE_REPOSITORY = "repository";
        public const string ATTRIBUTE_RIGHTS_DUAL = "dual";
        public const string ATTRIBUTE_RIGHTS_HELPDESK = "helpdesk";
        public const string ATTRIBUTE_RIGHTS_PINLESS = "pinless";
        public const string ATTRIBUTE_RIGHTS_SINGLE = "single";
        public const string ATTRIBUTE_RIGHTS_SWIVLET = "swivlet";
        public const string ATTRIBUTE_TEXT = "text";
        /// <summary>
        /// SwivelRequestUser sets this to "string" on an Alert whose message is not sent as an
        /// alert, alongside the separate "destination" attribute.
        /// </summary>
        public const string ATTRIBUTE_TRANSPORT_DEST = "dest";
        public const string ATTRIBUTE_TRANSPORT_DESTINATION = "destination";
        public const string ATTRIBUTE_TRANSPORT_NAME = "name";
        /// <summary>
        /// Carried by the Oath element, whose name is held in ELEMENT_TOKEN.
        /// </summary>
        public const string ATTRIBUTE_OATH_SERIAL = "SerialNumber";
        public const string ATTRIBUTE_USER_NAME = "name";
        public const string ATTRIBUTE_HISTORY_TYPE = "type";

        /* ELEMENTS */
        public const string ELEMENT_ADMIN_REQUEST = "AdminRequest";
        /// <summary>
        /// A reply root of ParseError is checked by SwivelAdminApiResponse, which takes the text of
        /// its first Error element.
        /// </summary>
        public const string ELEMENT_ADMIN_RESPONSE = "AdminResponse";
        public const string ELEMENT_ALERT = "Alert";
        public const string ELEMENT_ATTRIBUTE = "Attribute";
        public const string ELEMENT_ATTRIBUTES = "Attributes";
        public const string ELEMENT_CREATE = "Create";
        public const string ELEMENT_CREDENTIALS = "Credentials";
        public const string ELEMENT_DELETE = "Delete";
        public const string ELEMENT_DISABLED = "Disabled";
        public const string ELEMENT_ERROR = "Error";
        public const string ELEMENT_GROUP = "Group";
        public const string ELEMENT_GROUPS = "Groups";
        public const string ELEMENT_HELPDESK_REQUEST = "HelpdeskRequest";
        public const string ELEMENT_HELPDESK_RESPONSE = "HelpdeskResponse";
        /// <summary>
        /// Appears in report requests with a since attribute; the reply reader also accepts a
        /// literal Inactive element for the same list.
        /// </summary>
        public const string ELEMENT_IDLE = "Idle";
        public const string ELEMENT_LOCKED = "Locked";
        public const string ELEMENT_ALL_USERS = "AllUsers";
        public const string ELEMENT_HISTORY = "History";
        public const string ELEMENT_MESSAGE = "Message";
        public const string ELEMENT_PARSE_ERROR = "ParseError";
        public const string ELEMENT_POLICY = "Policy";
        public const string ELEMENT_READ = "Read";
        public const string ELEMENT_REPORT = "Report";
        public const string ELEMENT_REPOSITORY = "Repository";
        public const string ELEMENT_RESET = "Reset";
        public const string ELEMENT_RESULT = "Result";
        public const string ELEMENT_RIGHTS = "Rights";
        public const string ELEMENT_STRING = "String";
        public const string ELEMENT_STRINGS = "Strings";
        /// <summary>
        /// The constant name and its value differ; requests and replies both use the element named
        /// Oath.
        /// </summary>
        public const string ELEMENT_TOKEN = "Oath";
        public const string ELEMENT_SYNC = "Sync";
        public const string ELEMENT_UPDATE = "Update";
        public const string ELEMENT_USER = "User";
    }
}
