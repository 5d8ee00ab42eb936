/*
 * Builds requests rooted at a HelpdeskRequest element carrying the secret and version. Most
 * operations here add a repository attribute to the operation element. The inherited ResetUser,
 * ResetUsers, UpdateUser and UpdateUsers without a repository remain callable. SendStrings, Reset
 * and Read send user names only, while Update and Message send full detail.
 */
namespace cydalix.client
{
    using System.Collections.Generic;
    using System.Xml;

    public sealed class SwivelHelpdeskRequest : AbstractSwivelAdminApiRequest
    {
        /// <summary>
        /// Differs from the admin builder only in the root element name; it is static so it can run
        /// before the base constructor.
        /// </summary>
        private static XmlDocument CreateRequest(string secret)
        {
            var doc = new XmlDocument();
            var request = doc.CreateElement(AdminAPI.ELEMENT_HELPDESK_REQUEST);
            request.SetAttribute(AdminAPI.ATTRIBUTE_ADMIN_REQUEST_SECRET, secret);
            request.SetAttribute(AdminAPI.ATTRIBUTE_ADMIN_REQUEST_VERSION, AdminAPI.ADMIN_API_VERSION);

            doc.AppendChild(request);

            return doc;
        }

        public SwivelHelpdeskRequest(string pinsafeUrl, string secret) : base(CreateRequest(secret), pinsafeUrl)
        {
        }

        public SwivelHelpdeskRequest(string pinsafeUrl, string secret, bool allowSelfSignedSSL) : base(CreateRequest(secret), pinsafeUrl, allowSelfSignedSSL)
        {
        }

        /// <summary>
        /// The repository applies to the whole Reset element, so every user placed in it shares
        /// that repository.
        /// </summary>
        public void ResetUser(SwivelRequestUser user, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_RESET);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUser(e, user, false);
        }

        public void ResetUsers(List<SwivelRequestUser> users, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_RESET);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUsers(e, users, false);
        }

        /// <summary>
        /// Without a repository argument, no repository attribute is written.
        /// </summary>
        public void SendStrings(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_STRINGS), users, false);
        }

        /// <summary>
        /// A single Strings element holds every listed user, all under one repository.
        /// </summary>
        public void SendStrings(List<SwivelRequestUser> users, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_STRINGS);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUsers(e, users, false);
        }

        public void SendStrings(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_STRINGS), user, false);
        }

        public void SendStrings(SwivelRequestUser user, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_STRINGS);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUser(e, user, false);
        }

        /// <summary>
        /// Detail is true, so this sends the same user data as the inherited UpdateUser plus the
        /// repository attribute.
        /// </summary>
        public void UpdateUser(SwivelRequestUser user, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_UPDATE);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUser(e, user, true);
        }

        public void UpdateUsers(List<SwivelRequestUser> users, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_UPDATE);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUsers(e, users, true);
        }

        public void ReadUser(SwivelRequestUser user, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_READ);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUser(e, user, false);
        }

        public void ReadUsers(List<SwivelRequestUser> users, string repository)
        {
            var e = CreateElement(AdminAPI.ELEMENT_READ);
            e.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);

            AddUsers(e, users, false);
        }

        /// <summary>
        /// Same as the admin request's MessageUser; no repository attribute is written.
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
