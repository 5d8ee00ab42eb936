/*
 * Command-line tool that reads the server URL, shared secret and self-signed-SSL flag from
 * application settings and asks the admin API for the locked users in the repository named by the
 * first argument. It prints those users and, unless the second argument is "list", builds a
 * second, helpdesk request. That request unlocks every listed user and, with "reset", also resets
 * their credentials. The report's response supplies the names, so the report must be sent before
 * the helpdesk request is built.
 */
namespace UnlockAll
{
    using System;
    using cydalix.client;

    class Program
    {
        static void Main(string[] args)
        {
            // Without a repository name there is nothing to query, so only the usage text is
            // printed.
            if (args.Length < 1) {
                Console.Out.WriteLine("Usage: UnlockAll <repository> [reset|list]");
                Console.Out.WriteLine("<repository> is the name of the repository the users are in.");
                Console.Out.WriteLine("Use the \"reset\" option to reset the credentials for all users unlocked");
                Console.Out.WriteLine("Alternatively, use the \"list\" option just to list locked users without unlocking them");
                return;
            }
            String repository = args[0];
            String PINsafeUrl = Properties.Settings.Default.PINsafeUrl;
            String PINsafeSecret = Properties.Settings.Default.PINsafeSecret;
            bool AllowSelfSignedSSL = Properties.Settings.Default.AllowSelfSignedSSL;

            // First retrieve a list of locked users
            // Create the HttpApi request and point it at the right service running on the PINsafe host
            // Pass the shared secret
            SwivelAdminRequest reportRequest = new SwivelAdminRequest(PINsafeUrl, PINsafeSecret, AllowSelfSignedSSL);
            
            // Create the User Report request and configure it to request locked users
            SwivelReport userReport = new SwivelReport(reportRequest);
            userReport.RequestLocked();
            userReport.SetRepository(repository);

            // Add the User Report request to the api request
            reportRequest.Report(userReport);
            
            // Send the api request
            if (reportRequest.Send()) {
                System.Collections.Generic.List<String> lockedUsers = reportRequest.Response.LockedUsers;
                // Only a null list counts as no locked users; a non-null empty list goes on to the
                // unlock step.
                if (lockedUsers == null) {
                    Console.Out.WriteLine("No locked users");
                    return;
                }

                Console.Out.WriteLine("The following users will be unlocked:");
                foreach (String user in lockedUsers) {
                    Console.Out.WriteLine(user);
                }
                
                // The third argument to Compare makes the match case-insensitive, so "LIST" also
                // stops here, after printing and before anything is changed.
                if (args.Length > 1 && String.Compare(args[1], "list", true) == 0) {
                    return;
                }

                // One helpdesk request holds the unlock and the optional reset, and both go to the
                // server in a single Send.
                SwivelHelpdeskRequest unlockRequest = new SwivelHelpdeskRequest(PINsafeUrl, PINsafeSecret, AllowSelfSignedSSL);
                
                System.Collections.Generic.List<SwivelRequestUser> users = new System.Collections.Generic.List<SwivelRequestUser>();
                foreach (String user in lockedUsers) {
                    SwivelRequestUser sUser = new SwivelRequestUser(unlockRequest, user);
                    // Removing the locked policy from the user is what unlocks them.
                    sUser.Detach(SwivelUserPolicy.locked);
                    users.Add(sUser);
                }
                unlockRequest.UpdateUsers(users, repository);

                // Any other second argument, such as "foo", unlocks without resetting.
                bool reset = args.Length > 1 && String.Compare(args[1], "reset", true) == 0;
                
                if (reset) {
                    System.Collections.Generic.List<SwivelRequestUser> usersToReset = new System.Collections.Generic.List<SwivelRequestUser>();
                    foreach (String user in lockedUsers) {
                        // Reset uses new user objects that carry no policy change.
                        usersToReset.Add(new SwivelRequestUser(unlockRequest, user));
                    }
                    unlockRequest.ResetUsers(usersToReset, repository);
                }
            
               
                // If either Send fails, the program ends without printing anything.
                if (unlockRequest.Send()) {
                    if (reset) {
                        Console.Out.WriteLine("Users unlocked and reset");
                    }
                    else {
                        Console.Out.WriteLine("Users unlocked");
                    }
                }
            }
        }
    }
}
