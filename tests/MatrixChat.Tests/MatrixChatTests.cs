/*
 * Runs the built chat program as separate processes, one per user, typing each user's answers into
 * standard input and scanning standard output for expected text. A test passes once it has read
 * its expected lines, and fails when a read times out.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace MatrixChat.Tests
{
    public class MatrixChatTests
    {
        [Fact]
        public void LogsIn()
        {
            using ChatProgram alice = new("alice@localhost", "alicepw");
            alice.Expect("Logged In");
            alice.Expect("Authenticated? True");
        }

        [Fact]
        public void WrongPasswordEndsTheWait()
        {
            using ChatProgram alice = new("alice@localhost", "wrong");
            alice.Expect("Authenticated? False");
        }

        [Fact]
        public void ShowsOnlineContacts()
        {
            using ChatProgram bob = new("bob@localhost", "bobpw");
            using ChatProgram alice = new("alice@localhost", "alicepw");
            alice.Expect("bob@localhost  Available");
        }

        [Fact]
        public void ChatsUntilQuit()
        {
            using ChatProgram bob = new("bob@localhost", "bobpw", "alice@localhost");
            // Waiting for Bob's chat prompt before starting Alice means Bob is already chatting
            // when her first message goes out.
            bob.Expect("Start Chat:");
            using ChatProgram alice = new("alice@localhost", "alicepw", "bob@localhost", "hello bob");
            bob.Expect("alice: hello bob");
            bob.Type("hi alice");
            alice.Expect("bob: hi alice");
            Assert.Equal(0, alice.Quit());
            Assert.Equal(0, bob.Quit());
        }
    }

    // The built program, run as a user runs it, with the given lines typed at its prompts.
    internal sealed class ChatProgram : IDisposable
    {
        private readonly Process process = Process.Start(new ProcessStartInfo("dotnet", "MatrixChat.dll") { RedirectStandardInput = true, RedirectStandardOutput = true });

        /// <summary>
        /// All given lines are written at once. They wait in the redirected input until the program
        /// reads them at its prompts.
        /// </summary>
        public ChatProgram(params string[] lines)
        {
            foreach (string line in lines)
                Type(line);
        }

        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// Lines that lack the text are skipped. Each read waits at most ten seconds and then
        /// throws. If output ends first, the null line makes Contains throw.
        /// </summary>
        public void Expect(string text)
        {
            string line;
            do
                line = process.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)).Result;
            while (!line.Contains(text));
        }

        public int Quit()
        {
            Type("q!");
            process.WaitForExit(10000);
            return process.ExitCode;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }
}
