/*
 * Builds requests rooted at an AdminRequest element that carries the secret and protocol version
 * as attributes. On top of the inherited Reset and Update, it adds Create, Delete, Read and
 * Message operations. Create and Message send the full user detail, while Delete and Read send
 * only the user name.
 */
namespace cydalix.client
{
    using System.Collections.Generic;
    using System.Xml;

    public sealed class SwivelAdminRequest : AbstractSwivelAdminApiRequest
    {
        /// <summary>
        /// Static because it must run before the base constructor, which reads the root element of
        /// the document it is given.
        /// </summary>
        private static XmlDocument CreateRequest(string secret)
        {
            var doc = new XmlDocument();
            var request = doc.CreateElement(AdminAPI.ELEMENT_ADMIN_REQUEST);
            request.SetAttribute(AdminAPI.ATTRIBUTE_ADMIN_REQUEST_SECRET, secret);
            request.SetAttribute(AdminAPI.ATTRIBUTE_ADMIN_REQUEST_VERSION, AdminAPI.ADMIN_API_VERSION);

            doc.AppendChild(request);

            return doc;
        }

        public SwivelAdminRequest(string pinsafeUrl, string secret) : base(CreateRequest(secret), pinsafeUrl)
        {
        }

        public SwivelAdminRequest(string pinsafeUrl, string secret, bool allowSelfSignedSSL) : base(CreateRequest(secret), pinsafeUrl, allowSelfSignedSSL)
        {
        }

        /// <summary>
        /// With detail, credentials such as password or PIN are written as attributes into the
        /// request body.
        /// </summary>
        public void CreateUser(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_CREATE), user, true);
        }

        public void CreateUsers(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_CREATE), users, true);
        }

        /// <summary>
        /// Only the user name is sent, so any other settings on the user object are ignored for
        /// this operation.
        /// </summary>
        public void DeleteUser(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_DELETE), user, false);
        }

        public void DeleteUsers(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_DELETE), users, false);
        }

        public void ReadUser(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_READ), user, false);
        }

        public void ReadUsers(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_READ), users, false);
        }

        /// <summary>
        /// Detail is needed so that the Alert element holding the message text is included.
        /// </summary>
        public void MessageUser(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_MESSAGE), user, true);
        }

        public void MessageUsers(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_MESSAGE), users, true);
        }
    }
}
