/*
 * Drives the client library end to end against an in-process AdminXmlServer. Each test starts a
 * fresh stub seeded from users.xml, builds one or more admin or helpdesk requests, sends them over
 * HTTP, and checks three things: the parsed response, the users the stub stores, and the lines the
 * stub prints for deliveries. The stub is rebuilt from the seed in every test and closed by the
 * using declaration, so no test sees another's changes and the port is free for the next one. The
 * expectations assume five seeded users, alice, bob, carol, dave and erin, all in the local
 * repository, with alice and bob locked and carol disabled. Failures of single users come back as
 * Error elements under each User while Send still returns true; a 403 answer or an unreachable
 * host makes Send return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using cydalix.client;
using Xunit;

namespace Security.Tests
{
    // The library's jobs, sent with Send() to the stub and read back through SwivelAdminApiResponse.
    public class LibraryTests
    {
        /// <summary>
        /// The stub checks the secret the same way for both kinds and answers each with its
        /// matching response root.
        /// </summary>
        private static SwivelAdminRequest Admin() => new SwivelAdminRequest(Stub.Url, Stub.Secret);

        private static SwivelHelpdeskRequest Helpdesk() => new SwivelHelpdeskRequest(Stub.Url, Stub.Secret);

        /// <summary>
        /// Wraps each name in a bare SwivelRequestUser owned by the given request, keeping the
        /// given order, for the batch methods.
        /// </summary>
        private static List<SwivelRequestUser> Users(SwivelAdminApiRequest request, params string[] names)
        {
            return names.Select(n => new SwivelRequestUser(request, n)).ToList();
        }

        /// <summary>
        /// Finds the first Error under a User element of that name anywhere in the response; null
        /// means that user's operation succeeded, since the stub adds an Error only when an
        /// operation fails.
        /// </summary>
        private static string Error(AbstractSwivelAdminApiRequest request, string name)
        {
            return request.Response.ResponseDoc.SelectSingleNode("//User[@name='" + name + "']/Error")?.InnerText;
        }

        /// <summary>
        /// Reads one user back with a separate admin request and no repository, so the stub matches
        /// the user in any repository and the check sees state left by earlier sends; Assert.Single
        /// fails on zero or several users.
        /// </summary>
        private static SwivelResponseUser Read(string name)
        {
            var read = Admin();
            read.ReadUser(new SwivelRequestUser(read, name));
            Assert.True(read.Send());
            return Assert.Single(read.Response.UserDetails);
        }

        [Fact]
        public void CreateUsersWithDetailsAndReadThemBack()
        {
            using var stub = Stub.Start();
            var create = Admin();
            var frank = new SwivelRequestUser(create, "frank");
            frank.SetAlertTransport("SMTP", "frank@example.com");
            frank.SetStringTransport("SMS", "+1-555-0106");
            frank.Password = "secret word";
            frank.PIN = "9876";
            frank.Groups.Add("staff");
            frank.Attach(SwivelUserPolicy.pinNeverExpires, SwivelUserPolicy.locked);
            // Detaching after attaching keeps locked in the map with false rather than dropping
            // it, which is why the read-back expects locked=false; Revoke below does the same for
            // helpdesk.
            frank.Detach(SwivelUserPolicy.locked);
            frank.Grant(SwivelUserRight.dual, SwivelUserRight.helpdesk);
            frank.Revoke(SwivelUserRight.helpdesk);
            frank.SetToken("OATH-0001");
            frank.SetAttribute("department", "sales");
            create.CreateUser(frank);
            var grace = new SwivelRequestUser(create, "grace");
            grace.SetAlertTransport("SMTP", "grace@example.com");
            // With autocreate the stub draws a fresh four-digit PIN, and with send it prints that
            // PIN over the alert transport; this is the only printed line expected, because
            // frank's credentials are not sent.
            grace.AutoCreateCredentials = true;
            grace.SendCredentials = true;
            // alice comes from the seed, so her create fails with User already exists, while frank
            // and grace in the same request still succeed.
            create.CreateUsers(new List<SwivelRequestUser> { grace, new SwivelRequestUser(create, "alice") });

            var printed = Stub.Console(() => Assert.True(create.Send()));

            Assert.Matches(@"^grace, SMTP, grace@example\.com, PIN \d{4}$", Assert.Single(printed));
            Assert.Equal("User already exists", Error(create, "alice"));
            // Checked on the stub itself, because a read answer carries no password or PIN.
            Assert.Equal(("secret word", "9876"), (stub.Users["frank"].Password, stub.Users["frank"].Pin));

            var user = Read("frank");
            Assert.Equal(("SMTP", "frank@example.com"), (user.AlertTransportName, user.AlertTransportDestination));
            Assert.Equal(("SMS", "+1-555-0106"), (user.StringTransportName, user.StringTransportDestination));
            Assert.Equal(new[] { "staff" }, user.Groups);
            Assert.Equal(new Dictionary<SwivelUserPolicy, bool> { [SwivelUserPolicy.pinNeverExpires] = true, [SwivelUserPolicy.locked] = false }, user.Policies);
            Assert.Equal(new Dictionary<SwivelUserRight, bool> { [SwivelUserRight.dual] = true, [SwivelUserRight.helpdesk] = false }, user.Rights);
            Assert.Equal("sales", user.Attributes["department"]);

            var helpdesk = Helpdesk();
            // frank and grace were created without a repository, which the stub stores as local,
            // so reading them in local finds them. dave exists, but not in ad, so he gets an error
            // and still appears third in UserDetails.
            helpdesk.ReadUsers(Users(helpdesk, "frank", "grace"), "local");
            helpdesk.ReadUser(new SwivelRequestUser(helpdesk, "dave"), "ad");
            Assert.True(helpdesk.Send());
            Assert.Equal(new[] { "frank", "grace", "dave" }, helpdesk.Response.UserDetails.Select(u => u.Name));
            // Only frank has a token, so the first Oath serial in the whole response is his.
            Assert.Equal("OATH-0001", helpdesk.Response.ResponseDoc.SelectSingleNode("//Oath/@SerialNumber").Value);
            Assert.Equal("No such user", Error(helpdesk, "dave"));
        }

        [Fact]
        public void UpdateUsersWithAndWithoutRepository()
        {
            using var stub = Stub.Start();
            var admin = Admin();
            var dave = new SwivelRequestUser(admin, "dave");
            dave.Groups.Add("sales");
            dave.SetAttribute("floor", "2");
            dave.Attach(SwivelUserPolicy.disabled);
            // Without a repository the stub matches dave wherever he is stored.
            admin.UpdateUser(dave);
            var helpdesk = Helpdesk();
            var users = Users(helpdesk, "carol", "erin");
            users.ForEach(u => u.SetStringTransport("Voice", "+1-555-0199"));
            users.ForEach(u => u.Detach(SwivelUserPolicy.disabled));
            // Only the string transport and the disabled policy are sent for carol and erin.
            helpdesk.UpdateUsers(users, "local");
            // alice is local, so naming ad makes this update fail.
            helpdesk.UpdateUser(new SwivelRequestUser(helpdesk, "alice"), "ad");

            Assert.True(admin.Send());
            Assert.True(helpdesk.Send());

            var updated = Read("dave");
            // A Groups element makes the stub clear the stored list before adding, so sales is
            // dave's only group.
            Assert.Equal(new[] { "sales" }, updated.Groups);
            Assert.True(updated.Policies[SwivelUserPolicy.disabled]);
            Assert.Equal("2", updated.Attributes["floor"]);
            updated = Read("carol");
            // The stub copies the alert transport only when the update names one, so carol keeps
            // her seeded SMTP alert while her string transport becomes Voice.
            Assert.Equal(("SMTP", "Voice"), (updated.AlertTransportName, updated.StringTransportName));
            // carol is seeded disabled; Detach sends false, which the stub stores over the old
            // value.
            Assert.False(updated.Policies[SwivelUserPolicy.disabled]);
            Assert.Equal("No such user", Error(helpdesk, "alice"));
        }

        [Fact]
        public void DeleteUsers()
        {
            using var stub = Stub.Start();
            var delete = Admin();
            delete.DeleteUser(new SwivelRequestUser(delete, "erin"));
            // The unknown name gets an error while erin and dave are still removed.
            delete.DeleteUsers(Users(delete, "dave", "nobody"));

            Assert.True(delete.Send());

            Assert.Equal("No such user", Error(delete, "nobody"));
            Assert.Equal(new[] { "alice", "bob", "carol" }, stub.Users.Keys);
        }

        [Fact]
        public void ResetUsersSendsNewPinsAndKeepsTheLock()
        {
            using var stub = Stub.Start();
            var admin = Admin();
            admin.ResetUser(new SwivelRequestUser(admin, "dave"));
            admin.ResetUsers(Users(admin, "erin"));
            var helpdesk = Helpdesk();
            helpdesk.ResetUser(new SwivelRequestUser(helpdesk, "alice"), "local");
            // carol lives in local, so the reset in ad fails and prints nothing.
            helpdesk.ResetUsers(Users(helpdesk, "carol"), "ad");

            var printed = Stub.Console(() =>
            {
                Assert.True(admin.Send());
                Assert.True(helpdesk.Send());
            });

            var names = new[] { "dave", "erin", "alice" };
            // Each reset prints over the alert transport in send order, admin request first, and
            // the printed PIN must be the one now stored; the stub draws again until the new PIN
            // differs from the old one.
            Assert.Equal(names.Select(n => n + ", SMTP, " + n + "@example.com, PIN " + stub.Users[n].Pin), printed);
            Assert.All(names, n => Assert.True(stub.Users[n].Has(SwivelUserPolicy.changePin)));
            // Reset sets changePin but leaves other policies alone, so seeded alice stays locked.
            Assert.True(stub.Users["alice"].Has(SwivelUserPolicy.locked));
            Assert.Equal("No such user", Error(helpdesk, "carol"));
        }

        [Fact]
        public void MessageUsersAsAlertOrOverTheStringTransport()
        {
            using var stub = Stub.Start();
            var admin = Admin();
            var dave = new SwivelRequestUser(admin, "dave");
            // With one argument the text goes out over the alert transport. Passing false, as for
            // erin and bob, adds dest="string" and the stub uses the string transport instead.
            dave.SetMessage("Hello dave");
            admin.MessageUser(dave);
            var erin = new SwivelRequestUser(admin, "erin");
            erin.SetMessage("Hello erin", false);
            admin.MessageUsers(new List<SwivelRequestUser> { erin });
            var helpdesk = Helpdesk();
            var alice = new SwivelRequestUser(helpdesk, "alice");
            alice.SetMessage("Call the desk");
            helpdesk.MessageUser(alice);
            var bob = new SwivelRequestUser(helpdesk, "bob");
            bob.SetMessage("Call the desk", false);
            helpdesk.MessageUsers(new List<SwivelRequestUser> { bob });

            var printed = Stub.Console(() =>
            {
                Assert.True(admin.Send());
                Assert.True(helpdesk.Send());
            });

            Assert.Equal(new[]
            {
                "dave, SMTP, dave@example.com, Hello dave",
                "erin, SMS, +1-555-0105, Hello erin",
                "alice, SMTP, alice@example.com, Call the desk",
                "bob, SMS, +1-555-0102, Call the desk"
            }, printed);
        }

        [Fact]
        public void SendSecurityStrings()
        {
            using var stub = Stub.Start();
            var helpdesk = Helpdesk();
            helpdesk.SendStrings(new SwivelRequestUser(helpdesk, "alice"));
            helpdesk.SendStrings(new SwivelRequestUser(helpdesk, "bob"), "local");
            helpdesk.SendStrings(Users(helpdesk, "carol"));
            // alice, bob and carol are local, so their strings go out with or without a
            // repository; dave in ad fails, which leaves three lines.
            helpdesk.SendStrings(Users(helpdesk, "dave"), "ad");

            var printed = Stub.Console(() => Assert.True(helpdesk.Send()));

            Assert.Equal(3, printed.Length);
            // A security string is ten random digits, sent over the string transport.
            Assert.Matches(@"^alice, SMS, \+1-555-0101, Security string \d{10}$", printed[0]);
            Assert.StartsWith("bob, SMS", printed[1]);
            Assert.StartsWith("carol, SMS", printed[2]);
            Assert.Equal("No such user", Error(helpdesk, "dave"));
        }

        [Fact]
        public void ReportsListUsersByStateWithinTheRepository()
        {
            using var stub = Stub.Start();
            var admin = Admin();
            var states = new SwivelReport(admin);
            states.RequestLocked();
            states.RequestDisabled();
            // The stub treats creation as last login, and every seeded user was created when the
            // stub started today, so a cut-off at tomorrow's midnight counts all five local users
            // as idle.
            states.RequestIdle(DateTime.Today.AddDays(1));
            states.SetRepository("local");
            admin.Report(states);
            Assert.True(admin.Send());
            Assert.Equal(new[] { "alice", "bob" }, admin.Response.LockedUsers);
            Assert.Equal(new[] { "carol" }, admin.Response.DisabledUsers);
            Assert.Equal(5, admin.Response.InactiveUsers.Count);

            var reset = Admin();
            reset.ResetUser(new SwivelRequestUser(reset, "alice"));
            // Gives alice a Reset entry in her history; the printed PIN is captured and not
            // checked.
            Stub.Console(() => Assert.True(reset.Send()));
            var all = Admin();
            var history = new SwivelReport(all);
            history.RequestAll();
            history.RequestHistory("alice");
            history.RequestHistory(new List<string> { "bob" });
            all.Report(history);
            Assert.True(all.Send());
            Assert.Equal("dave@example.com", all.Response.UserDetails.Single(u => u.Name == "dave").AlertTransportDestination);
            // Seeding runs through the same create path, so every history starts with Create;
            // alice then has Reset and bob nothing more, which gives three entries in this order.
            var types = all.Response.ResponseDoc.SelectNodes("//History/User/*/@type").Cast<System.Xml.XmlNode>().Select(a => a.Value);
            Assert.Equal(new[] { "Create", "Reset", "Create" }, types);
        }

        [Fact]
        public void ErrorsReachTheCaller()
        {
            using var stub = Stub.Start();
            var sync = Admin();
            // Sync is not an operation the stub knows. It answers with a parse error at status
            // 200, so Send returns true and the text arrives through ErrorText.
            sync.RequestElement().AppendChild(sync.CreateElement(AdminAPI.ELEMENT_SYNC));
            Assert.True(sync.Send());
            Assert.Equal("Unknown operation Sync", sync.Response.ErrorText);

            var wrongSecret = new SwivelAdminRequest(Stub.Url, "wrong");
            wrongSecret.DeleteUser(new SwivelRequestUser(wrongSecret, "alice"));
            // A wrong secret gets status 403. ErrorText is Forbidden, not the body text the stub
            // wrote.
            Assert.False(wrongSecret.Send());
            Assert.Equal(HttpStatusCode.Forbidden, wrongSecret.Response.StatusCode);
            Assert.Equal("Forbidden", wrongSecret.Response.ErrorText);

            // Nothing listens on port 1, so the connection fails. The exception is kept on the
            // response, its message becomes ErrorText, and UserDetails is empty rather than null.
            var unreachable = new SwivelAdminRequest("http://localhost:1/pinsafe", Stub.Secret);
            Assert.False(unreachable.Send());
            Assert.NotNull(unreachable.Response.Exception);
            Assert.Equal(unreachable.Response.Exception.Message, unreachable.Response.ErrorText);
            Assert.Empty(unreachable.Response.UserDetails);
        }
    }
}
