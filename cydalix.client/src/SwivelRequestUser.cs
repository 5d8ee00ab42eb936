/*
 * Describes one user to be placed in a request and renders it as XML through the owning request's
 * document. Setters and the Grant, Revoke, Attach and Detach methods only record values. AsElement
 * always writes a User element with the name attribute. When detail is requested, it adds child
 * elements only for the parts that have been set. Password and PIN are write-only and appear in
 * the output only through the Credentials element.
 */
namespace cydalix.client
{
    using System.Xml;

    public sealed class SwivelRequestUser : SwivelUser
    {
        /// <summary>
        /// Every element is created from this request's document, so the result may only be
        /// appended to that request.
        /// </summary>
        private readonly SwivelAdminApiRequest request;

        private string password;

        private string pin;

        private bool autoCreateCredentials;

        private bool sendCredentials;

        private string message;

        /// <summary>
        /// True by default, so a message is sent as an alert unless SetMessage is called with
        /// false.
        /// </summary>
        private bool sendMessageAsAlert = true;

        public SwivelRequestUser(SwivelAdminApiRequest req, string name)
        {
            request = req;
            Name = name;
        }

        /// <summary>
        /// Each attribute is written only when its value is non-empty. For example, a message with
        /// isAlert false gives text plus dest="string", and no transport attributes unless
        /// SetAlertTransport was called.
        /// </summary>
        private XmlElement AlertElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_ALERT);

            if (!string.IsNullOrEmpty(AlertTransportName))
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_NAME, AlertTransportName);
            }

            if (!string.IsNullOrEmpty(AlertTransportDestination))
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DESTINATION, AlertTransportDestination);
            }

            if (!string.IsNullOrEmpty(message))
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_TEXT, message);

                if (!sendMessageAsAlert)
                {
                    e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DEST, "string");
                }
            }

            return e;
        }

        public XmlElement AsElement(bool detail)
        {
            var e = UserElement();

            if (detail)
            {
                // A transport name that is the empty string still passes the null test, so an
                // Alert element is added even though AlertElement then omits its name attribute.
                if (AlertTransportName != null || !string.IsNullOrEmpty(message))
                {
                    e.AppendChild(AlertElement());
                }

                // A PIN set to the empty string still counts as set and is written as an empty
                // attribute.
                if (password != null || pin != null || autoCreateCredentials || sendCredentials)
                {
                    e.AppendChild(CredentialsElement());
                }

                // Groups has no adder here; callers fill the inherited list directly.
                if (Groups.Count > 0)
                {
                    e.AppendChild(GroupsElement());
                }

                // Policies only gain entries through Attach and Detach; a detached policy remains
                // in the dictionary and is sent as "False".
                if (Policies.Count > 0)
                {
                    e.AppendChild(PolicyElement());
                }

                if (Rights.Count > 0)
                {
                    e.AppendChild(RightsElement());
                }

                // The destination is written as given, even when it is null or empty.
                if (!string.IsNullOrEmpty(StringTransportName))
                {
                    e.AppendChild(StringElement());
                }

                if (!string.IsNullOrEmpty(Token))
                {
                    e.AppendChild(TokenElement());
                }

                if (Attributes.Count > 0)
                {
                    e.AppendChild(AttributesElement());
                }
            }

            return e;
        }

        /// <summary>
        /// Repeated calls for the same policy just overwrite its entry with true.
        /// </summary>
        public void Attach(params SwivelUserPolicy[] p)
        {
            foreach (var policy in p)
            {
                Policies[policy] = true;
            }
        }

        private XmlElement CredentialsElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_CREDENTIALS);

            if (password != null)
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_PASSWORD, password);
            }

            if (pin != null)
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_PIN, pin);
            }

            if (autoCreateCredentials)
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_AUTO_CREATE, "true");
            }

            if (sendCredentials)
            {
                e.SetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_SEND, "true");
            }

            return e;
        }

        public void Detach(params SwivelUserPolicy[] p)
        {
            foreach (var policy in p)
            {
                Policies[policy] = false;
            }
        }

        public void Grant(params SwivelUserRight[] r)
        {
            foreach (var right in r)
            {
                Rights[right] = true;
            }
        }

        private XmlElement GroupElement(string groupName)
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_GROUP);
            e.SetAttribute(AdminAPI.ATTRIBUTE_GROUP_NAME, groupName);

            return e;
        }

        private XmlElement GroupsElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_GROUPS);

            foreach (var g in Groups)
            {
                e.AppendChild(GroupElement(g));
            }

            return e;
        }

        private XmlElement PolicyElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_POLICY);

            foreach (var nv in Policies)
            {
                // The enum name becomes the attribute name and bool.ToString gives "True" or
                // "False". For example, Attach(locked) writes locked="True".
                e.SetAttribute(nv.Key.ToString(), nv.Value.ToString());
            }

            return e;
        }

        public void Revoke(params SwivelUserRight[] r)
        {
            foreach (var right in r)
            {
                // Revoking keeps the right in the dictionary with false, so it is still sent
                // explicitly instead of being left out.
                Rights[right] = false;
            }
        }

        private XmlElement RightsElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_RIGHTS);

            foreach (var nv in Rights)
            {
                // Each right's ToString name becomes an attribute carrying "True" or "False".
                e.SetAttribute(nv.Key.ToString(), nv.Value.ToString());
            }

            return e;
        }

        private XmlElement AttributesElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_ATTRIBUTES);

            foreach (var attribute in Attributes)
            {
                var a = request.CreateElement(AdminAPI.ELEMENT_ATTRIBUTE);
                // Each custom attribute becomes its own Attribute element with name and value
                // attributes.
                a.SetAttribute(AdminAPI.ATTRIBUTE_ATTRIBUTE_NAME, attribute.Key);
                a.SetAttribute(AdminAPI.ATTRIBUTE_ATTRIBUTE_VALUE, attribute.Value);

                e.AppendChild(a);
            }

            return e;
        }

        public void SetAlertTransport(string transName, string destination)
        {
            AlertTransportName = transName;
            AlertTransportDestination = destination;
        }

        public string Password
        {
            set { password = value; }
        }

        public string PIN
        {
            set { pin = value; }
        }

        public bool AutoCreateCredentials
        {
            set { autoCreateCredentials = value; }
        }

        public bool SendCredentials
        {
            set { sendCredentials = value; }
        }

        public void SetStringTransport(string transName, string destination)
        {
            StringTransportName = transName;
            StringTransportDestination = destination;
        }

        /// <summary>
        /// Passing false makes AlertElement add dest="string" next to the text.
        /// </summary>
        public void SetMessage(string text, bool isAlert = true)
        {
            message = text;
            sendMessageAsAlert = isAlert;
        }

        public void SetToken(string tokenId)
        {
            Token = tokenId;
        }

        private XmlElement StringElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_STRING);
            e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_NAME, StringTransportName);
            e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DESTINATION, StringTransportDestination);

            return e;
        }

        private XmlElement TokenElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_TOKEN);
            e.SetAttribute(AdminAPI.ATTRIBUTE_OATH_SERIAL, Token);

            return e;
        }

        /// <summary>
        /// Setting the same key again replaces its earlier value.
        /// </summary>
        public void SetAttribute(string key, string value)
        {
            Attributes[key] = value;
        }

        public override string ToString()
        {
            // Renders without detail, so the result contains only the name and never credentials.
            return AsElement(false).OuterXml;
        }

        private XmlElement UserElement()
        {
            var e = request.CreateElement(AdminAPI.ELEMENT_USER);
            e.SetAttribute(AdminAPI.ATTRIBUTE_USER_NAME, Name);

            return e;
        }
    }
}
