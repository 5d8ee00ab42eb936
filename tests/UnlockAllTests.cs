/*
 * Tests the UnlockAll program by loading its assembly, invoking its entry point with command-line
 * arguments and capturing the printed lines through Stub.Console. Every test except the usage test
 * starts a stub with Stub.Start and disposes it at the end. Each test checks both the output lines
 * and the stub's user state: locked and changePin flags, and PINs.
 */
using System.Reflection;
using cydalix.client;
using Xunit;

namespace Security.Tests
{
    // UnlockAll run through its own entry point with its settings' defaults, against the stub.
    public class UnlockAllTests
    {
        private static string[] UnlockAll(params string[] args)
        {
            // The entry point is static, so it is invoked with a null target, and the string array
            // is wrapped as its single parameter.
            return Stub.Console(() => Assembly.Load("UnlockAll").EntryPoint.Invoke(null, new object[] { args }));
        }

        [Fact]
        public void ListPrintsTheLockedUsersAndLeavesThemLocked()
        {
            using var stub = Stub.Start();

            Assert.Equal(new[] { "The following users will be unlocked:", "alice", "bob" }, UnlockAll("local", "list"));
            Assert.True(stub.Users["alice"].Has(SwivelUserPolicy.locked));
            Assert.True(stub.Users["bob"].Has(SwivelUserPolicy.locked));
        }

        [Fact]
        public void NoOptionUnlocksWithoutReset()
        {
            using var stub = Stub.Start();

            Assert.Equal(new[] { "The following users will be unlocked:", "alice", "bob", "Users unlocked" }, UnlockAll("local"));
            // A second list run shows the unlock took effect: only the header is printed, with no
            // names.
            Assert.Equal(new[] { "The following users will be unlocked:" }, UnlockAll("local", "list"));
            // Without the reset option, the PIN keeps its old value.
            Assert.Equal("1234", stub.Users["alice"].Pin);
            Assert.False(stub.Users["alice"].Has(SwivelUserPolicy.changePin));
        }

        [Fact]
        public void ResetUnlocksAndResets()
        {
            using var stub = Stub.Start();

            var output = UnlockAll("local", "reset");

            Assert.Equal("Users unlocked and reset", output[^1]);
            // Each user must end up with a PIN different from its old one.
            foreach (var (name, oldPin) in new[] { ("alice", "1234"), ("bob", "2345") })
            {
                var user = stub.Users[name];
                Assert.False(user.Has(SwivelUserPolicy.locked));
                Assert.True(user.Has(SwivelUserPolicy.changePin));
                Assert.NotEqual(oldPin, user.Pin);
                Assert.Contains(name + ", SMTP, " + name + "@example.com, PIN " + user.Pin, output);
            }
        }

        [Fact]
        public void NoArgumentPrintsTheUsage()
        {
            // This runs without a stub, and only the first output line is checked, by prefix.
            Assert.StartsWith("Usage: UnlockAll <repository>", UnlockAll()[0]);
        }

        [Fact]
        public void UnknownRepositoryHasNoLockedUsers()
        {
            using var stub = Stub.Start();

            // An unknown repository name gives this single line in place of the header.
            Assert.Equal(new[] { "No locked users" }, UnlockAll("nosuch", "list"));
        }
    }
}
