/*
 * Runs a console XMPP chat client. It prompts for a JID and password, configures one shared static
 * client for BOSH transport and opens the connection. It then waits about thirty seconds at most
 * for the roster to finish or for an error, announces presence, prints presence changes, and
 * exchanges chat lines with one contact until "q!" is typed. Event handlers reach the main thread
 * only through static fields: the login handler sets _Authenticated, and the error, auth-error and
 * roster-end handlers clear _Wait to end the polling loop early.
 */
using System;
using System.Threading;
using Matrix;
using Matrix.Net;
using Matrix.Xml;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;

namespace ConsoleMatrixClient
{
    class MatrixClient
    {
        static XmppClient xmppClient = null;
        private static bool _Authenticated = false;
        static void Main(string[] args)
        {

            xmppClient = new XmppClient();
            xmppClient.Compression = false;
            xmppClient.Hostname = null;
            xmppClient.ResolveSrvRecords = true;
            xmppClient.StartTls = true;
            xmppClient.Status = "Online";
            xmppClient.Show = Matrix.Xmpp.Show.None;
            System.Console.ForegroundColor = System.ConsoleColor.Green;
            System.Console.WriteLine("Enter your JID/UserId: (Ex: jdoe@jabber.org)");
            System.Console.ForegroundColor = System.ConsoleColor.Yellow;
            string userId = System.Console.ReadLine();

            System.Console.ForegroundColor = System.ConsoleColor.Green;
            System.Console.WriteLine("Enter your password: ");
            System.Console.ForegroundColor = System.ConsoleColor.Yellow;
            string password = System.Console.ReadLine();

            Jid jid = new Jid(userId);
            xmppClient.Password = password;
            xmppClient.Username = jid.User;
            xmppClient.SetXmppDomain(jid.Server);
            xmppClient.Transport = Matrix.Net.Transport.Bosh;
            xmppClient.Uri = new System.Uri("http://localhost:5280/http-bind");
            // Handlers are attached before Open so events raised while connecting and logging in
            // reach them.
            xmppClient.OnLogin += new EventHandler<Matrix.EventArgs>(XmppClient_OnLogin);
            xmppClient.OnAuthError += new EventHandler<Matrix.Xmpp.Sasl.SaslEventArgs>(XmppClient_OnAuthError);
            xmppClient.OnError += new EventHandler<Matrix.ExceptionEventArgs>(XmppClient_OnError);
            xmppClient.OnRosterStart += new EventHandler<Matrix.EventArgs>(XmppClient_OnRosterStart);
            xmppClient.OnRosterItem += new EventHandler<RosterEventArgs>(XmppClient_OnRosterItem);
            xmppClient.OnRosterEnd += new EventHandler<Matrix.EventArgs>(XmppClient_OnRosterEnd);
            // Exceptions from Open are printed but not rethrown, so execution still continues to
            // the wait and the status output.
            try
            {
                xmppClient.Open();
            }
            catch (System.Net.WebException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            System.Console.WriteLine();
            System.Console.ForegroundColor = System.ConsoleColor.Red;
            System.Console.Write("Wait for Login ");
            // Returns on roster end, an error, an auth error or the timeout; the status lines
            // below report whatever state exists at that moment.
            Wait();

            System.Console.ForegroundColor = System.ConsoleColor.White;
            System.Console.WriteLine();
            System.Console.WriteLine("Login Status:");
            System.Console.WriteLine("Connection State: {0}", xmppClient.StreamActive);
            System.Console.WriteLine("Authenticated? {0}", _Authenticated);

            System.Console.WriteLine();
           

            xmppClient.SendPresence(Matrix.Xmpp.Show.Chat, "Online");
            // Attached after the own presence is sent, so presence stanzas handled before this
            // line are not printed.
            xmppClient.OnPresence += new EventHandler<PresenceEventArgs>(XmppClient_OnPresence);

            System.Console.WriteLine();
            Thread.Sleep(500);
            System.Console.ForegroundColor = System.ConsoleColor.Green;
            System.Console.WriteLine("Enter Chat Roster JID:");

            System.Console.ForegroundColor = System.ConsoleColor.White;
            string rosterJid = System.Console.ReadLine();
            System.Console.WriteLine();
            System.Console.WriteLine("Start Chat:");
            System.Console.ForegroundColor = System.ConsoleColor.Green;
            System.Console.Write("{0}: ", jid.User);

            xmppClient.MessageFilter.Add(new Jid(rosterJid), new BareJidComparer(), XmppClient_OnMessage, null);

            bool bChat = false;
            while (!bChat)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Green;
                string msg = System.Console.ReadLine();

                // Only the exact text "q!" ends the loop; any other line, including an empty one,
                // is sent to the contact.
                if (msg == "q!")
                {
                    bChat = true;
                }
                else
                {
                    xmppClient.Send(new Matrix.Xmpp.Client.Message(new Jid(rosterJid), Matrix.Xmpp.MessageType.Chat, msg));
                }



            }

            System.Console.ForegroundColor = System.ConsoleColor.White;
            xmppClient.Close();
        }
        /// <summary>
        /// Cleared either by Wait's own counter or by the error, auth-error and roster-end
        /// handlers.
        /// </summary>
        private static bool _Wait;
        /// <summary>
        /// Prints a dot every 500 ms; after 60 passes (60 × 500 ms = 30 s) it clears the flag
        /// itself, so it returns even if no handler fires.
        /// </summary>
        private static void Wait()
        {
            int count = 0;
            _Wait = true;
            while (_Wait)
            {
                System.Console.Write(".");
                count++;
                if (count == 60)
                    _Wait = false;

                System.Threading.Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Closes the connection and clears _Wait so Main does not sit out the full timeout after a
        /// failure.
        /// </summary>
        private static void XmppClient_OnError(object sender, ExceptionEventArgs e)
        {
            xmppClient.Close();
            _Wait = false;
        }
        private static void XmppClient_OnAuthError(object sender, Matrix.Xmpp.Sasl.SaslEventArgs e)
        {
            xmppClient.Close();
            _Wait = false;
        }
        private static void XmppClient_OnLogin(object sender, Matrix.EventArgs e)
        {
            _Authenticated = true;
            System.Console.WriteLine();
            System.Console.ForegroundColor = System.ConsoleColor.White;
            System.Console.WriteLine("Logged In");


        }
        /// <summary>
        /// Reaching the end of the roster is what lets Main move on from the wait.
        /// </summary>
        private static void XmppClient_OnRosterEnd(object sender, Matrix.EventArgs e)
        {
            _Wait = false;
        }
        private static void XmppClient_OnRosterItem(object sender, RosterEventArgs e)
        {

        }
        private static void XmppClient_OnRosterStart(object sender, Matrix.EventArgs e)
        {

        }
        private static void XmppClient_OnPresence(object sender, Matrix.Xmpp.Client.PresenceEventArgs pres)


        {
            System.Console.ForegroundColor = System.ConsoleColor.White;
            System.Console.WriteLine("Online Contacts: ");
            // Presences whose type reads "unavailable", in any letter case, are skipped; the
            // header line is printed for every presence.
            if(!pres.Presence.Type.ToString().Equals("unavailable", StringComparison.OrdinalIgnoreCase))
                System.Console.WriteLine("{0}@{1}  {2}", pres.Presence.From.User, pres.Presence.From.Server, pres.Presence.Type);
            System.Console.WriteLine();

        }


        private static void XmppClient_OnMessage(object sender, Matrix.Xmpp.Client.MessageEventArgs e)
        {
            // Bodiless messages print nothing; after an incoming line the prompt with the local
            // user name is reprinted to restore the input line.
            if (e.Message.Body != null)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Red;
                System.Console.WriteLine("{0}: {1}", e.Message.From.User, e.Message.Body);
                System.Console.ForegroundColor = System.ConsoleColor.Green;
                System.Console.Write("{0}: ", e.Message.To.User);
            }

        }
    }
}
