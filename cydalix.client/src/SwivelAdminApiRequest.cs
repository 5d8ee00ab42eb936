/*
 * Contract through which users and reports create elements in the request document.
 */
namespace cydalix.client
{
    using System.Xml;

    public interface SwivelAdminApiRequest
    {
        XmlElement RequestElement();

        XmlElement CreateElement(string name);

        bool Send();
    }
}
