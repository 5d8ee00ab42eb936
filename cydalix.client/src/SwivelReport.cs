/*
 * Collects report options through setter calls and renders them as a Report element in the owning
 * request's document. AbstractSwivelAdminApiRequest.Report calls AsElement at once, so options
 * changed afterwards need another Report call, which adds a second Report element. Child elements
 * always appear in the order AllUsers, Locked, Disabled, Idle, History, each only when requested.
 */
namespace cydalix.client
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class SwivelReport
    {
        private bool locked;

        private bool disabled;

        private bool idle;

        private bool allUsers;

        private List<string> historyUsers;

        private DateTime sinceDate;

        private string repository;

        /// <summary>
        /// Used only to create elements, so it must be the request this report will be appended to.
        /// </summary>
        private SwivelAdminApiRequest request;

        public SwivelReport(SwivelAdminApiRequest req)
        {
            request = req;

            locked = false;
            disabled = false;
            idle = false;
            allUsers = false;
            historyUsers = new List<string>();
            // Read only when RequestIdle has set the idle flag.
            sinceDate = DateTime.MinValue;
            repository = null;
        }

        public void RequestLocked()
        {
            locked = true;
        }

        public void RequestDisabled()
        {
            disabled = true;
        }

        /// <summary>
        /// Calling this again replaces the date; only one Idle element is ever produced.
        /// </summary>
        public void RequestIdle(DateTime date)
        {
            idle = true;
            sinceDate = date;
        }

        public void RequestAll()
        {
            allUsers = true;
        }

        public void SetRepository(string repos)
        {
            repository = repos;
        }

        /// <summary>
        /// Names accumulate across calls, and duplicates are kept as separate User entries.
        /// </summary>
        public void RequestHistory(string username)
        {
            historyUsers.Add(username);
        }

        public void RequestHistory(List<string> usernames)
        {

            historyUsers.AddRange(usernames);
        }

        public XmlElement AsElement()
        {
            var element = request.CreateElement(AdminAPI.ELEMENT_REPORT);

            // Both null and the empty string leave the repository attribute off.
            if (repository != null && !repository.Equals(""))
            {
                element.SetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY, repository);
            }

            if (allUsers)
            {
                element.AppendChild(request.CreateElement(AdminAPI.ELEMENT_ALL_USERS));
            }

            if (locked)
            {
                element.AppendChild(request.CreateElement(AdminAPI.ELEMENT_LOCKED));
            }

            if (disabled)
            {
                element.AppendChild(request.CreateElement(AdminAPI.ELEMENT_DISABLED));
            }

            if (idle)
            {
                var idleElement = request.CreateElement(AdminAPI.ELEMENT_IDLE);
                // The pattern gives a two-digit day, the month abbreviation of the current
                // culture, and a four-digit year, so output can vary with the thread culture.
                idleElement.SetAttribute(AdminAPI.ATTRIBUTE_IDLE_SINCE_DATE, sinceDate.ToString("dd-MMM-yyyy"));
                element.AppendChild(idleElement);
            }

            // All history names go into one History element with one User child each.
            if (historyUsers.Count > 0)
            {
                var historyElement = request.CreateElement(AdminAPI.ELEMENT_HISTORY);
                foreach (var username in historyUsers)
                {
                    var userElement = request.CreateElement(AdminAPI.ELEMENT_USER);
                    userElement.SetAttribute(AdminAPI.ATTRIBUTE_USER_NAME, username);
                    historyElement.AppendChild(userElement);
                }

                element.AppendChild(historyElement);
            }

            return element;
        }
    }
}
