// Stand-in for the server at PINsafeUrl, not the real one: a small in-memory replacement of its
// Admin XML API (POST <PINsafeUrl>/AdminXML) for the tests and README runs. Users live in memory
// and every answer is computed from them; delivering a PIN, message or security string prints one
// line on the console: user, transport, destination, text.
namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using cydalix.client;

    public sealed class StoredUser : SwivelUser
    {
        public StoredUser(string name, string repository)
        {
            Name = name;
            Repository = repository;
        }

        public string Repository { get; }

        public DateTime Created { get; } = DateTime.Now;

        public string Password { get; set; }

        public string Pin { get; set; }

        public List<string> History { get; } = new List<string>();

        public bool Has(SwivelUserPolicy policy) => Policies.TryGetValue(policy, out var on) && on;

        // SwivelResponseUser reads the same details that SwivelRequestUser writes.
        public void Apply(XmlElement e)
        {
            var given = new SwivelResponseUser(e);
            if (!string.IsNullOrEmpty(given.AlertTransportName))
            {
                AlertTransportName = given.AlertTransportName;
                AlertTransportDestination = given.AlertTransportDestination;
            }

            if (!string.IsNullOrEmpty(given.StringTransportName))
            {
                StringTransportName = given.StringTransportName;
                StringTransportDestination = given.StringTransportDestination;
            }

            if (e[AdminAPI.ELEMENT_GROUPS] != null)
            {
                Groups.Clear();
                Groups.AddRange(given.Groups);
            }

            foreach (var p in given.Policies) Policies[p.Key] = p.Value;
            foreach (var r in given.Rights) Rights[r.Key] = r.Value;
            foreach (var a in given.Attributes) Attributes[a.Key] = a.Value;

            var token = e[AdminAPI.ELEMENT_TOKEN];
            if (token != null) Token = token.GetAttribute(AdminAPI.ATTRIBUTE_OATH_SERIAL);
        }
    }

    public sealed class AdminXmlServer : IDisposable
    {
        public const string Prefix = "http://localhost:8080/pinsafe/";

        private const string DateFormat = "dd-MMM-yyyy";

        private static readonly string[] Operations =
        {
            AdminAPI.ELEMENT_CREATE, AdminAPI.ELEMENT_READ, AdminAPI.ELEMENT_UPDATE, AdminAPI.ELEMENT_DELETE,
            AdminAPI.ELEMENT_RESET, AdminAPI.ELEMENT_MESSAGE, AdminAPI.ELEMENT_STRINGS, AdminAPI.ELEMENT_REPORT
        };

        private readonly HttpListener listener = new HttpListener();

        private readonly string secret;

        public AdminXmlServer(string seedFile, string secret = "secret")
        {
            this.secret = secret;
            Answer(File.ReadAllText(seedFile), out _);
        }

        public Dictionary<string, StoredUser> Users { get; } = new Dictionary<string, StoredUser>();

        public static void Main(string[] args)
        {
            var server = new AdminXmlServer(args[0]);
            server.Start();
            Console.WriteLine("AdminXmlServer stub: " + server.Users.Count + " users, listening on " + Prefix + "AdminXML");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var response = context.Response;
                response.KeepAlive = false;
                var status = HttpStatusCode.NotFound;
                var answer = context.Request.Url.AbsolutePath.EndsWith("/AdminXML") ? Answer(body, out status) : "Not found";
                response.StatusCode = (int)status;
                response.ContentType = "text/xml";
                var bytes = Encoding.UTF8.GetBytes(answer);
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }

        private string Answer(string body, out HttpStatusCode status)
        {
            status = HttpStatusCode.OK;
            var request = new XmlDocument();
            try
            {
                request.LoadXml(body);
            }
            catch (XmlException x)
            {
                return ParseError("Not XML: " + x.Message);
            }

            var root = request.DocumentElement;
            var admin = root.Name == AdminAPI.ELEMENT_ADMIN_REQUEST;
            if (!admin && root.Name != AdminAPI.ELEMENT_HELPDESK_REQUEST)
            {
                return ParseError("Unknown request " + root.Name);
            }

            if (root.GetAttribute(AdminAPI.ATTRIBUTE_ADMIN_REQUEST_SECRET) != secret)
            {
                status = HttpStatusCode.Forbidden;
                return "Wrong secret";
            }

            var operations = Elements(root).ToList();
            var unknown = operations.FirstOrDefault(op => !Operations.Contains(op.Name));
            if (unknown != null)
            {
                return ParseError("Unknown operation " + unknown.Name);
            }

            var answer = new XmlDocument();
            var answerRoot = answer.AppendChild(answer.CreateElement(admin ? AdminAPI.ELEMENT_ADMIN_RESPONSE : AdminAPI.ELEMENT_HELPDESK_RESPONSE));
            lock (Users)
            {
                foreach (var op in operations)
                {
                    var result = Child(answerRoot, op.Name);
                    if (op.Name == AdminAPI.ELEMENT_REPORT) Report(op, result);
                    else Operate(op, result);
                }
            }

            return answer.OuterXml;
        }

        private static string ParseError(string why)
        {
            var doc = new XmlDocument();
            Child(doc.AppendChild(doc.CreateElement(AdminAPI.ELEMENT_PARSE_ERROR)), AdminAPI.ELEMENT_ERROR).InnerText = why;
            return doc.OuterXml;
        }

        private static IEnumerable<XmlElement> Elements(XmlNode parent) => parent.ChildNodes.OfType<XmlElement>();

        private static XmlElement Child(XmlNode parent, string name)
        {
            var doc = parent as XmlDocument ?? parent.OwnerDocument;
            return (XmlElement)parent.AppendChild(doc.CreateElement(name));
        }

        private static XmlElement UserChild(XmlNode parent, string name)
        {
            var e = Child(parent, AdminAPI.ELEMENT_USER);
            e.SetAttribute(AdminAPI.ATTRIBUTE_USER_NAME, name);
            return e;
        }

        private StoredUser Find(string name, string repository)
        {
            return Users.TryGetValue(name, out var user) && (repository == "" || user.Repository == repository) ? user : null;
        }

        private void Operate(XmlElement op, XmlElement result)
        {
            var repository = op.GetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY);
            foreach (var given in Elements(op))
            {
                var name = given.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME);
                var answer = UserChild(result, name);
                var error = Act(op.Name, Find(name, repository), name, repository, given, answer);
                if (error != null) Child(answer, AdminAPI.ELEMENT_ERROR).InnerText = error;
            }
        }

        private string Act(string operation, StoredUser user, string name, string repository, XmlElement given, XmlElement answer)
        {
            if (operation == AdminAPI.ELEMENT_CREATE)
            {
                if (Users.ContainsKey(name)) return "User already exists";
                user = Users[name] = new StoredUser(name, repository == "" ? "local" : repository);
            }
            else if (user == null)
            {
                return "No such user";
            }

            user.History.Add(operation);
            switch (operation)
            {
                case AdminAPI.ELEMENT_CREATE:
                case AdminAPI.ELEMENT_UPDATE:
                    user.Apply(given);
                    return Credentials(user, given[AdminAPI.ELEMENT_CREDENTIALS]);
                case AdminAPI.ELEMENT_READ:
                    Details(user, answer);
                    return null;
                case AdminAPI.ELEMENT_DELETE:
                    Users.Remove(name);
                    return null;
                case AdminAPI.ELEMENT_RESET:
                    user.Pin = NewPin(user);
                    user.Policies[SwivelUserPolicy.changePin] = true;
                    return Deliver(user, false, "PIN " + user.Pin);
                case AdminAPI.ELEMENT_MESSAGE:
                    var alert = given[AdminAPI.ELEMENT_ALERT];
                    var text = alert?.GetAttribute(AdminAPI.ATTRIBUTE_TEXT);
                    if (string.IsNullOrEmpty(text)) return "No message text";
                    return Deliver(user, alert.GetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DEST) == "string", text);
                default:
                    return Deliver(user, true, "Security string " + Digits(10));
            }
        }

        private string Credentials(StoredUser user, XmlElement credentials)
        {
            if (credentials == null) return null;
            if (credentials.HasAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_PASSWORD)) user.Password = credentials.GetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_PASSWORD);
            if (credentials.HasAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_PIN)) user.Pin = credentials.GetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_PIN);
            if (credentials.GetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_AUTO_CREATE) == "true") user.Pin = NewPin(user);
            return credentials.GetAttribute(AdminAPI.ATTRIBUTE_CREDENTIALS_SEND) == "true" ? Deliver(user, false, "PIN " + user.Pin) : null;
        }

        private static string Digits(int count) => string.Concat(Enumerable.Range(0, count).Select(_ => Random.Shared.Next(10)));

        private static string NewPin(StoredUser user)
        {
            string pin;
            do pin = Digits(4); while (pin == user.Pin);
            return pin;
        }

        private static string Deliver(StoredUser user, bool overString, string text)
        {
            var transport = overString ? user.StringTransportName : user.AlertTransportName;
            if (string.IsNullOrEmpty(transport)) return overString ? "No string transport" : "No alert transport";
            var destination = overString ? user.StringTransportDestination : user.AlertTransportDestination;
            Console.WriteLine(user.Name + ", " + transport + ", " + destination + ", " + text);
            return null;
        }

        private static void Details(StoredUser user, XmlElement e)
        {
            if (user.AlertTransportName != null) Transport(Child(e, AdminAPI.ELEMENT_ALERT), user.AlertTransportName, user.AlertTransportDestination);
            if (user.StringTransportName != null) Transport(Child(e, AdminAPI.ELEMENT_STRING), user.StringTransportName, user.StringTransportDestination);
            var groups = Child(e, AdminAPI.ELEMENT_GROUPS);
            foreach (var g in user.Groups) Child(groups, AdminAPI.ELEMENT_GROUP).SetAttribute(AdminAPI.ATTRIBUTE_GROUP_NAME, g);
            var policy = Child(e, AdminAPI.ELEMENT_POLICY);
            foreach (var p in user.Policies) policy.SetAttribute(p.Key.ToString(), XmlConvert.ToString(p.Value));
            var rights = Child(e, AdminAPI.ELEMENT_RIGHTS);
            foreach (var r in user.Rights) rights.SetAttribute(r.Key.ToString(), XmlConvert.ToString(r.Value));
            if (user.Token != null) Child(e, AdminAPI.ELEMENT_TOKEN).SetAttribute(AdminAPI.ATTRIBUTE_OATH_SERIAL, user.Token);
            var attributes = Child(e, AdminAPI.ELEMENT_ATTRIBUTES);
            foreach (var a in user.Attributes)
            {
                var ae = Child(attributes, AdminAPI.ELEMENT_ATTRIBUTE);
                ae.SetAttribute(AdminAPI.ATTRIBUTE_ATTRIBUTE_NAME, a.Key);
                ae.SetAttribute(AdminAPI.ATTRIBUTE_ATTRIBUTE_VALUE, a.Value);
            }
        }

        private static void Transport(XmlElement e, string name, string destination)
        {
            e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_NAME, name);
            e.SetAttribute(AdminAPI.ATTRIBUTE_TRANSPORT_DESTINATION, destination);
        }

        private void Report(XmlElement op, XmlElement result)
        {
            var repository = op.GetAttribute(AdminAPI.ATTRIBUTE_REPOSITORY);
            var users = Users.Values.Where(u => repository == "" || u.Repository == repository).ToList();
            if (users.Count == 0 && repository != "")
            {
                Child(result, AdminAPI.ELEMENT_ERROR).InnerText = "No users in repository " + repository;
                return;
            }

            foreach (var item in Elements(op))
            {
                var list = Child(result, item.Name);
                switch (item.Name)
                {
                    case AdminAPI.ELEMENT_LOCKED:
                        Names(list, users.Where(u => u.Has(SwivelUserPolicy.locked)));
                        break;
                    case AdminAPI.ELEMENT_DISABLED:
                        Names(list, users.Where(u => u.Has(SwivelUserPolicy.disabled)));
                        break;
                    case AdminAPI.ELEMENT_IDLE:
                        // Users of the stub never log in, so their creation counts as their last login.
                        var since = DateTime.ParseExact(item.GetAttribute(AdminAPI.ATTRIBUTE_IDLE_SINCE_DATE), DateFormat, null);
                        foreach (var u in users.Where(u => u.Created < since))
                        {
                            var e = UserChild(list, u.Name);
                            e.SetAttribute(AdminAPI.ATTRIBUTE_IDLE_CREATED, u.Created.ToString(DateFormat));
                            e.SetAttribute(AdminAPI.ATTRIBUTE_IDLE_LOGIN, "never");
                        }
                        break;
                    case AdminAPI.ELEMENT_ALL_USERS:
                        foreach (var u in users) Details(u, UserChild(list, u.Name));
                        break;
                    case AdminAPI.ELEMENT_HISTORY:
                        foreach (var named in Elements(item))
                        {
                            var name = named.GetAttribute(AdminAPI.ATTRIBUTE_USER_NAME);
                            var e = UserChild(list, name);
                            var user = users.FirstOrDefault(u => u.Name == name);
                            if (user == null) Child(e, AdminAPI.ELEMENT_ERROR).InnerText = "No such user";
                            else user.History.ForEach(h => Child(e, "Entry").SetAttribute(AdminAPI.ATTRIBUTE_HISTORY_TYPE, h));
                        }
                        break;
                    default:
                        Child(list, AdminAPI.ELEMENT_ERROR).InnerText = "Unknown report " + item.Name;
                        break;
                }
            }
        }

        private static void Names(XmlElement list, IEnumerable<StoredUser> users)
        {
            foreach (var u in users) UserChild(list, u.Name);
        }
    }
}
