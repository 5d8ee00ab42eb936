/*
 * Holds one reply from the admin endpoint: the raw text, the parsed XmlDocument (null when parsing
 * failed or there was no body), any exception, the HTTP status and an error text. Each constructor
 * matches one outcome of Send: a 200 body, an error body with a status, a status without a body,
 * or an exception. The locked, disabled and inactive user lists come from a Report element and are
 * parsed once on first access, then cached. UserDetails rebuilds its list from every User element
 * on each read.
 */
namespace cydalix.client
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Xml;

    public class SwivelAdminApiResponse
    {
        /// <summary>
        /// Stays null until the first list property is read, then holds whichever sections were
        /// present in the reply.
        /// </summary>
        private Dictionary<UserType, List<string>> users;

        private enum UserType
        {
            Locked,
            Disabled,
            Inactive
        }

        /// <summary>
        /// Empty by default; ErrorText falls back to the exception message while this stays empty.
        /// </summary>
        private readonly string errorText = "";

        /// <summary>
        /// Used for HTTP 200 replies. The status stays OK even when the body fails to parse, so
        /// callers must also check Exception or ErrorText.
        /// </summary>
        public SwivelAdminApiResponse(string response)
        {
            ResponseText = response;
            ResponseDoc = new XmlDocument();

            try
            {
                ResponseDoc.LoadXml(response);

                if (ResponseDoc.DocumentElement == null)
                {
                    errorText = "NO_RESPONSE";
                }
                else if (ResponseDoc.DocumentElement.LocalName == AdminAPI.ELEMENT_PARSE_ERROR)
                {
                    XmlNodeList nodeList = ResponseDoc.DocumentElement.GetElementsByTagName(AdminAPI.ELEMENT_ERROR);
                    // For example, a ParseError root containing an Error element with text "bad
                    // secret" gives "bad secret". A ParseError root with no Error element gives
                    // "UNKNOWN_ERROR".
                    errorText = nodeList.Count == 0 ? "UNKNOWN_ERROR" : nodeList[0].InnerText;
                }
            }
            catch (Exception x)
            {
                Exception = x;
                // An empty or malformed body makes LoadXml throw, leaving ResponseDoc null, so the
                // user properties then return null or empty results.
                ResponseDoc = null;
            }

            StatusCode = HttpStatusCode.OK;
        }

        public SwivelAdminApiResponse(string response, HttpStatusCode code, string message)
        {
            ResponseText = response;
            ResponseDoc = new XmlDocument();

            try
            {
                ResponseDoc.LoadXml(response);
            }
            catch (Exception x)
            {
                Exception = x;
                ResponseDoc = null;
            }

            StatusCode = code;
            // The HTTP status description becomes the error text, so it takes precedence over any
            // parse exception in ErrorText.
            errorText = message;
        }

        public SwivelAdminApiResponse(HttpStatusCode code, string message)
        {
            ResponseText = "";
            ResponseDoc = null;
            Exception = null;
            StatusCode = code;
            errorText = message;
        }

        public SwivelAdminApiResponse(Exception x)
        {
            ResponseText = "";
            ResponseDoc = null;
            Exception = x;
            // InternalServerError is assigned here whether or not a server ever answered.
            StatusCode = HttpStatusCode.InternalServerError;
        }

        public string ResponseText { get; }

        public XmlDocument ResponseDoc { get; }

        public Exception Exception { get; }

        /// <summary>
        /// With errorText "" and a parse exception, this gives the exception's message; with
        /// errorText "Forbidden", it gives "Forbidden" even when an exception is present.
        /// </summary>
        public string ErrorText => string.IsNullOrEmpty(errorText) && Exception != null ? Exception.Message : errorText;

        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The cache is created before any checks, so a missing document or Report element is
        /// remembered as empty and the properties return null. The indexer lookups take only the
        /// first matching child at each level.
        /// </summary>
        private void GetUsers()
        {
            if (users != null)
            {
                return;
            }

            users = new Dictionary<UserType, List<string>>();

            var element = ResponseDoc?.DocumentElement;
            if (element == null)
            {
                return;
            }

            element = element[AdminAPI.ELEMENT_REPORT];
            if (element == null)
            {
                return;
            }

            var node = element[AdminAPI.ELEMENT_LOCKED];
            if (node != null)
            {
                var l = new List<string>();
                foreach (XmlElement e in node.GetElementsByTagName(AdminAPI.ELEMENT_USER))
                {
                    l.Add(e.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME));
                }
                users[UserType.Locked] = l;
            }

            node = element[AdminAPI.ELEMENT_DISABLED];
            if (node != null)
            {
                List<string> l = new List<string>();
                foreach (XmlElement e in node.GetElementsByTagName(AdminAPI.ELEMENT_USER))
                {
                    l.Add(e.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME));
                }
                users[UserType.Disabled] = l;
            }

            // Inactive and Idle both fill the same key; when both are present the Idle list, read
            // later, replaces the Inactive one.
            node = element["Inactive"];
            if (node != null)
            {
                List<string> l = new List<string>();
                foreach (XmlElement e in node.GetElementsByTagName(AdminAPI.ELEMENT_USER))
                {
                    l.Add(e.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME));
                }
                users[UserType.Inactive] = l;
            }

            node = element[AdminAPI.ELEMENT_IDLE];
            if (node != null)
            {
                List<string> l = new List<string>();
                foreach (XmlElement e in node.GetElementsByTagName(AdminAPI.ELEMENT_USER))
                {
                    l.Add(e.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME));
                }
                users[UserType.Inactive] = l;
            }
        }

        public List<string> LockedUsers
        {
            get
            {
                GetUsers();
                // Null means the section was absent, while an empty list means the section was
                // present with no User children.
                return users.ContainsKey(UserType.Locked) ? users[UserType.Locked] : null;
            }
        }

        public List<string> DisabledUsers
        {
            get
            {
                GetUsers();
                return users.ContainsKey(UserType.Disabled) ? users[UserType.Disabled] : null;
            }
        }

        public List<string> InactiveUsers
        {
            get
            {
                GetUsers();
                return users.ContainsKey(UserType.Inactive) ? users[UserType.Inactive] : null;
            }
        }

        public List<SwivelResponseUser> UserDetails
        {
            get
            {
                var responseUsers = new List<SwivelResponseUser>();
                if (ResponseDoc == null)
                {
                    return responseUsers;
                }

                // GetElementsByTagName searches the whole document at any depth, so User entries
                // inside report lists are also turned into SwivelResponseUser objects.
                foreach (XmlElement e in ResponseDoc.GetElementsByTagName(AdminAPI.ELEMENT_USER))
                {
                    responseUsers.Add(new SwivelResponseUser(e));
                }

                return responseUsers;
            }
        }
    }
}
