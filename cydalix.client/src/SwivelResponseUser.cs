/*
 * Rebuilds a user from a User element in a reply: name, alert and string transports, groups,
 * policies, rights and custom attributes. Each section is read only when its child element exists,
 * using the first child with that name, and anything absent keeps the empty defaults from
 * SwivelUser.
 */
namespace cydalix.client
{
    using System;
    using System.Xml;

    public class SwivelResponseUser : SwivelUser
    {
        public SwivelResponseUser(XmlElement elem)
        {
            Name = elem.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME);

            var e = elem[AdminAPI.ELEMENT_ALERT];
            if (e != null)
            {
                // GetAttribute returns an empty string for a missing attribute, so these
                // properties become "" instead of null once the element exists.
                AlertTransportName = e.GetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_NAME);
                AlertTransportDestination = e.GetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DESTINATION);
            }

            e = elem[AdminAPI.ELEMENT_STRING];
            if (e != null)
            {
                StringTransportName = e.GetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_NAME);
                StringTransportDestination = e.GetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DESTINATION);
            }

            var groups = elem[AdminAPI.ELEMENT_GROUPS];
            if (groups != null)
            {
                // GetElementsByTagName also finds Group elements nested deeper inside Groups.
                foreach (XmlElement ge in groups.GetElementsByTagName(AdminAPI.ELEMENT_GROUP))
                {
                    Groups.Add(ge.GetAttribute(AdminAPI.ATTRIBUTE_GROUP_NAME));
                }
            }

            var policy = elem[AdminAPI.ELEMENT_POLICY];
            if (policy != null)
            {
                foreach (XmlAttribute attr in policy.Attributes)
                {
                    // The enum name is matched case-insensitively and bool.TryParse ignores case.
                    // For example, changePIN="true" sets changePin to true, while an unknown name
                    // or a non-boolean value is skipped silently.
                    if (Enum.TryParse(attr.Name, true, out SwivelUserPolicy policyKey) && bool.TryParse(attr.Value, out bool policyValue))
                    {
                        Policies[policyKey] = policyValue;
                    }
                }
            }

            var rights = elem[AdminAPI.ELEMENT_RIGHTS];
            if (rights != null)
            {
                foreach (XmlAttribute attr in rights.Attributes)
                {
                    if (Enum.TryParse(attr.Name, true, out SwivelUserRight rightKey) && bool.TryParse(attr.Value, out bool rightValue))
                    {
                        Rights[rightKey] = rightValue;
                    }
                }
            }

            var attributes = elem[AdminAPI.ELEMENT_ATTRIBUTES];
            if (attributes != null)
            {
                foreach (XmlElement ae in attributes.GetElementsByTagName(AdminAPI.ELEMENT_ATTRIBUTE))
                {
                    var attrName = ae.GetAttribute(AdminAPI.ATTRIBUTE_ATTRIBUTE_NAME);
                    // Entries without a name are dropped; a repeated name keeps the last value
                    // read.
                    if (!string.IsNullOrEmpty(attrName))
                    {
                        Attributes[attrName] = ae.GetAttribute(AdminAPI.ATTRIBUTE_ATTRIBUTE_VALUE);
                    }
                }
            }
        }
    }
}
