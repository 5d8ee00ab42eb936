/*
 * Builds an admin XML request in memory and posts it to a server, keeping the reply as a
 * SwivelAdminApiResponse. A subclass supplies an XmlDocument whose root element is the request.
 * The helper methods wrap user elements in an operation element such as Reset or Update and append
 * it under that root, so each call adds one more sibling operation. Send posts the whole document,
 * records the response and timing, then empties the root's children. The same object can therefore
 * build and send a new batch, while the root's attributes stay in place. Response and ResponseTime
 * only hold results after Send has run.
 */
namespace cydalix.client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Cache;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;

    public abstract class AbstractSwivelAdminApiRequest : SwivelAdminApiRequest
    {
        /// <summary>
        /// Owns every element of the request; users and reports must create their elements through
        /// this document, because XmlDocument rejects appending nodes created by another document.
        /// </summary>
        private readonly XmlDocument doc;

        /// <summary>
        /// Always the document's root element; Send reassigns it to the same root before clearing
        /// it.
        /// </summary>
        private XmlElement request;

        private SwivelAdminApiResponse response;

        /// <summary>
        /// Set only on the path where GetResponse returns normally.
        /// </summary>
        private HttpStatusCode responseCode;

        /// <summary>
        /// Updated only after a successful 200 reply; a failed Send leaves the previous value.
        /// </summary>
        private TimeSpan responseTime;

        private readonly string url;

        /// <summary>
        /// When true, Send installs SelfSignedCertificateValidator for this request only.
        /// </summary>
        private readonly bool allowSelfSignedSSL;

        protected AbstractSwivelAdminApiRequest(XmlDocument reqDoc, string pinsafeUrl) : this(reqDoc, pinsafeUrl, false)
        {
        }

        protected AbstractSwivelAdminApiRequest(
            XmlDocument reqDoc,
            string pinsafeUrl,
            bool allowSelfSignedSSL)
        {
            url = pinsafeUrl;
            doc = reqDoc;
            // The document must be assigned first, because RequestElement reads
            // doc.DocumentElement.
            request = RequestElement();
            this.allowSelfSignedSSL = allowSelfSignedSSL;
        }

        /// <summary>
        /// The user element goes into the operation element before that element goes under the
        /// root. Calling this twice therefore gives two separate operation elements, not one
        /// element holding two users.
        /// </summary>
        protected void AddUser(XmlElement e, SwivelRequestUser user, bool detail)
        {
            e.AppendChild(user.AsElement(detail));
            request.AppendChild(e);
        }

        /// <summary>
        /// An empty list still appends an operation element with no children.
        /// </summary>
        protected void AddUsers(XmlElement e, List<SwivelRequestUser> users, bool detail)
        {
            foreach (SwivelRequestUser u in users)
            {
                e.AppendChild(u.AsElement(detail));
            }

            request.AppendChild(e);
        }

        private XmlElement AsElement()
        {
            return request;
        }

        public SwivelAdminApiResponse Response => response;

        public TimeSpan ResponseTime => responseTime;

        /// <summary>
        /// The report must have been constructed with this request so its elements belong to the
        /// same document. Its options are read now, so later changes to the report are not sent.
        /// </summary>
        public void Report(SwivelReport report)
        {
            request.AppendChild(report.AsElement());
        }

        public XmlElement RequestElement()
        {
            return doc.DocumentElement;
        }

        public void ResetUser(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_RESET), user, false);
        }

        public XmlElement CreateElement(string name)
        {
            return doc.CreateElement(name);
        }

        public void ResetUsers(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_RESET), users, false);
        }

        /// <summary>
        /// Returns true only when an HTTP 200 body has been read. Every other outcome returns
        /// false, with Response describing the status, error body or exception. In all cases the
        /// request body is cleared afterwards.
        /// </summary>
        public bool Send()
        {
            try
            {
                // Cleared first so that a reply from an earlier Send is never mistaken for this
                // one.
                response = null;

                // The path segment is appended to the configured base URL, so a base URL that ends
                // in a slash yields a double slash.
                HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(url + "/AdminXML");
                webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml";
                webRequest.Headers["Content-Encoding"] = "UTF-8";

                if(allowSelfSignedSSL){
                    webRequest.ServerCertificateValidationCallback = SelfSignedCertificateValidator;
                }
                // This assigns a process-wide ServicePointManager setting, so it also applies to
                // other connections made by the program.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                using (Stream s = webRequest.GetRequestStream())
                {
                    using (StreamWriter w = new StreamWriter(s))
                    {
                        // The StreamWriter's default encoding is UTF-8 without a byte order mark,
                        // which matches the header above. Disposing the writer also closes the
                        // request stream before GetResponse is called.
                        w.Write(doc.OuterXml);
                    }
                }

                // Taken after the body is written, so ResponseTime measures the wait for and
                // reading of the reply, not the upload.
                DateTime sentAt = System.DateTime.Now;

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                this.responseCode = webResponse.StatusCode;
                if (responseCode == HttpStatusCode.OK)
                {
                    StringBuilder result = new StringBuilder();
                    using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string oneLine;
                        // ReadLine drops line breaks, so "<a>" and "<b/>" on two lines become
                        // "<a><b/>". This leaves XML structure intact but removes newlines from
                        // text content.
                        while ((oneLine = reader.ReadLine()) != null)
                        {
                            result.Append(oneLine);
                        }
                    }

                    this.responseTime = System.DateTime.Now - sentAt;

                    this.request = RequestElement();
                    // Setting IsEmpty to true removes all child nodes and keeps the root's
                    // attributes, so a later Send posts only the root unless new operations are
                    // added.
                    this.request.IsEmpty = true;
                    this.response = new SwivelAdminApiResponse(result.ToString());
                    return true;
                }
                else
                {
                    this.response = new SwivelAdminApiResponse(this.responseCode, webResponse.StatusDescription);
                    webResponse.Close();
                }
            }
            catch (WebException ex)
            {
                // ex.Response is null when no HTTP reply arrived, for example on a connection
                // failure; the null-conditional then sends control to the exception-only
                // constructor.
                var exResp = (HttpWebResponse)ex.Response;

                if (exResp?.GetResponseStream() != null)
                {
                    StringBuilder result = new StringBuilder();
                    using (StreamReader reader = new StreamReader(exResp.GetResponseStream()))
                    {
                        string oneLine;
                        while ((oneLine = reader.ReadLine()) != null)
                        {
                            result.Append(oneLine);
                        }
                    }
                    // An error status that came with a body keeps that body, so callers can still
                    // inspect any XML the server returned.
                    this.response = new SwivelAdminApiResponse(result.ToString(), exResp.StatusCode,
                        exResp.StatusDescription);
                }
                else
                {
                    this.response = new SwivelAdminApiResponse(ex);
                }
            }
            catch (IOException e)
            {
                this.response = new SwivelAdminApiResponse(e);
            }

            // Reached on every failure path, including a non-200 status that did not throw, so
            // that failed operations are not resent by the next Send.
            this.request = RequestElement();
            this.request.IsEmpty = true;
            return false;
        }

        /// <summary>
        /// Accepts a certificate when there are no policy errors at all. It also accepts one when
        /// chain errors are the only error kind and each chain status is NoError or UntrustedRoot.
        /// For example, chain errors combined with a name mismatch give a combined flag value that
        /// is not equal to RemoteCertificateChainErrors, so the result is false.
        /// </summary>
        private bool SelfSignedCertificateValidator(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors || chain == null)
            {
                return false;
            }

            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                if (status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gives the root element's XML without an XML declaration; just after Send this is the
        /// bare root with its attributes.
        /// </summary>
        public override string ToString()
        {
            return AsElement().OuterXml;
        }

        /// <summary>
        /// Detail is true here, so the alert, credentials, groups, policies, rights, string
        /// transport, token and attributes of the user are all included when set.
        /// </summary>
        public void UpdateUser(SwivelRequestUser user)
        {
            AddUser(CreateElement(AdminAPI.ELEMENT_UPDATE), user, true);
        }

        public void UpdateUsers(List<SwivelRequestUser> users)
        {
            AddUsers(CreateElement(AdminAPI.ELEMENT_UPDATE), users, true);
        }
    }
}
