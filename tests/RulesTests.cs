/*
 * Compares the exact OuterXml that request users and reports produce, and parses hand-written
 * response texts, so attribute order, element order and letter case all count. The shared Request
 * only owns the built elements and is never sent.
 */
using System;
using System.Collections.Generic;
using cydalix.client;
using Xunit;

namespace Security.Tests
{
    // What the library writes and reads, without a server.
    public class RulesTests
    {
        private static readonly SwivelAdminRequest Request = new SwivelAdminRequest(Stub.Url, Stub.Secret);

        [Fact]
        public void RequestUserWritesItsDetailsOnlyWithDetail()
        {
            var user = new SwivelRequestUser(Request, "frank");
            Assert.Equal("<User name=\"frank\" />", user.AsElement(true).OuterXml);
            user.SetMessage("Hi");
            // Unless details are asked for, the message is the only detail written, as an Alert
            // with just its text.
            Assert.Equal("<User name=\"frank\"><Alert text=\"Hi\" /></User>", user.AsElement(true).OuterXml);

            user.SetAlertTransport("SMTP", "frank@example.com");
            user.SetStringTransport("SMS", "+1-555-0106");
            user.PIN = "1234";
            user.AutoCreateCredentials = true;
            user.Groups.Add("staff");
            user.Detach(SwivelUserPolicy.locked);
            user.Grant(SwivelUserRight.dual);
            user.SetToken("OATH-0001");
            user.SetAttribute("department", "sales");
            user.SetMessage("Hi", false);

            // With false only the name is written, however many details are set.
            Assert.Equal("<User name=\"frank\" />", user.AsElement(false).OuterXml);
            // The second SetMessage adds its text and dest="string" to the same Alert that holds
            // the alert transport. Policy and right values appear as True and False. Credentials
            // has no password or send attribute because neither was set.
            Assert.Equal(
                "<User name=\"frank\"><Alert name=\"SMTP\" destination=\"frank@example.com\" text=\"Hi\" dest=\"string\" />" +
                "<Credentials pin=\"1234\" autocreate=\"true\" /><Groups><Group name=\"staff\" /></Groups>" +
                "<Policy locked=\"False\" /><Rights dual=\"True\" /><String name=\"SMS\" destination=\"+1-555-0106\" />" +
                "<Oath SerialNumber=\"OATH-0001\" /><Attributes><Attribute name=\"department\" value=\"sales\" /></Attributes></User>",
                user.AsElement(true).OuterXml);
        }

        [Fact]
        public void ReportWritesRepositoryIdleDateAndHistory()
        {
            var report = new SwivelReport(Request);
            // An empty repository writes no repository attribute at all.
            report.SetRepository("");
            report.RequestLocked();
            Assert.Equal("<Report><Locked /></Report>", report.AsElement().OuterXml);

            report.SetRepository("local");
            // The day is written with two digits, then the three-letter month and the four-digit
            // year, the form the stub parses with dd-MMM-yyyy.
            report.RequestIdle(new DateTime(2026, 3, 5));
            report.RequestHistory("alice");
            // Both history calls add User children to one History element, in call order.
            report.RequestHistory(new List<string> { "bob" });
            Assert.Equal(
                "<Report repository=\"local\"><Locked /><Idle since=\"05-Mar-2026\" />" +
                "<History><User name=\"alice\" /><User name=\"bob\" /></History></Report>",
                report.AsElement().OuterXml);
        }

        [Fact]
        public void ResponseReadsTheReportLists()
        {
            var report = new SwivelAdminApiResponse(
                "<AdminResponse><Report><Locked><User name=\"alice\" /></Locked><Disabled />" +
                "<Idle><User name=\"dave\" created=\"01-Jan-2026\" lastLogin=\"never\" /></Idle></Report></AdminResponse>");
            Assert.Equal(new[] { "alice" }, report.LockedUsers);
            Assert.Empty(report.DisabledUsers);
            Assert.Equal(new[] { "dave" }, report.InactiveUsers);

            var read = new SwivelAdminApiResponse("<AdminResponse><Read><User name=\"alice\" /></Read></AdminResponse>");
            // With no Report in the answer the report lists are null, whereas the empty Disabled
            // list above gave an empty list.
            Assert.Null(read.LockedUsers);
            Assert.Null(read.InactiveUsers);

            // A ParseError with no Error child reads as UNKNOWN_ERROR.
            Assert.Equal("UNKNOWN_ERROR", new SwivelAdminApiResponse("<ParseError />").ErrorText);
            // Text that is not XML, such as the stub's 403 body, is kept as an exception whose
            // message becomes ErrorText.
            var notXml = new SwivelAdminApiResponse("Wrong secret");
            Assert.Equal(notXml.Exception.Message, notXml.ErrorText);
            Assert.Null(notXml.LockedUsers);
        }
    }
}
