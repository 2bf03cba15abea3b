/*
 * Runs the built heysnarl program through dotnet and checks what it prints to standard output. One
 * test class runs it with no server listening. The other shares a single NotificationServer
 * process through a class fixture and reads back the line that server prints for each request it
 * receives.
 */
using System;
using System.Diagnostics;
using Xunit;

// Tests that need no server and tests that use the stand-in server must never overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeySnarl2.Tests
{
    static class Programs
    {
        /// <summary>Starts a built program of the solution (heysnarl or NotificationServer) as a user does.</summary>
        public static Process Start(string name, string args)
        {
            // The working directory is the test output folder, so "name.dll" is looked up next to
            // the test assembly.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true };
            info.ArgumentList.Add(name + ".dll");
            // Arguments are split on spaces, so no single argument can contain a space; an empty
            // string passes no arguments.
            foreach (string arg in args.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                info.ArgumentList.Add(arg);
            }
            return Process.Start(info);
        }

        public static string Heysnarl(string args)
        {
            using (Process process = Start("heysnarl", args))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }

    public class WithoutServerTests
    {
        /// <summary>
        /// Contains allows extra output around the expected text. The last case shows the order of
        /// status events when no server answers: Connecting, then NoServer after the connect
        /// timeout, then NotRunning.
        /// </summary>
        [Theory]
        [InlineData("--help", "Usage: heysnarl [options...]\n")]
        [InlineData("--version", "HeySnarl 2.0.0 (libSnarlWin32 1.0)\n")]
        [InlineData("", "heysnarl: try 'heysnarl --help' for more information\n")]
        [InlineData("-t x", "\nInvalid action.\n")]
        [InlineData("-N -t Hello -v", "[\nnotify?title=Hello\n]\nConnecting\nNoServer\n[\nNotRunning\n]\n")]
        public void PrintsWhatTheOptionsAskFor(string args, string expected)
        {
            Assert.Contains(expected, Programs.Heysnarl(args));
        }
    }

    public sealed class NotificationServerFixture : IDisposable
    {
        /// <summary>
        /// Started once when the fixture is created and shared by every test in the class.
        /// </summary>
        public Process Server { get; } = Programs.Start("NotificationServer", "");

        public void Dispose()
        {
            // The server loops forever and has to be killed.
            Server.Kill();
            Server.WaitForExit();
        }
    }

    public class WithServerTests : IClassFixture<NotificationServerFixture>
    {
        private readonly Process _server;

        public WithServerTests(NotificationServerFixture fixture)
        {
            _server = fixture.Server;
        }

        /// <summary>
        /// The first case ends at "key-hash=" because the hash and salt that follow are random for
        /// each run.
        /// </summary>
        [Theory]
        [InlineData("-N -a demo -t Hello -b World -d id:5 -x foo:bar -n sha256 secret",
                    "notify?app-id=demo&title=Hello&text=World&data-id=5&x-foo=bar&hash-type=SHA256&key-hash=")]
        [InlineData("-F -s mail -t Hi -b There -r 9887 -p 1", "forward?source=mail&title=Hi&text=There&reply-port=9887&priority=1")]
        [InlineData("-R -a demo -t Demo -i icon.png -w pw", "register?app-id=demo&title=Demo&icon=icon.png&password=pw")]
        [InlineData("-S -r 9887 -u 42", "subscribe?reply-port=9887&uid=42")]
        [InlineData("-S -f host:9887 -u 42", "subscribe?forward-to=host%3A9887&uid=42")]
        [InlineData("-U -u 42", "unsubscribe?uid=42")]
        [InlineData("--raw register?app-id=demo&title=Raw", "register?app-id=demo&title=Raw")]
        public void SendsTheRequestAndPrintsTheToken(string args, string expected)
        {
            // The whole output must be exactly one bracketed OK line with a numeric token.
            Assert.Matches("^\\[\nOK:\\d+\n\\]\n$", Programs.Heysnarl(args));
            // The server prints each request before it answers, so the line is there by now.
            Assert.StartsWith(expected, _server.StandardOutput.ReadLine());
        }
    }
}
