// Stand-in for the MatriX XMPP library: the types MatrixMain.cs uses, beside XmppClient.cs.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Matrix
{
    public class EventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// This stub's arguments carry no exception, unlike the library's, which hold the one that
    /// occurred.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
    }

    public class Jid
    {
        private readonly string value;

        public Jid(string jid)
        {
            value = jid;
            int at = jid.IndexOf('@');
            User = at < 0 ? null : jid.Substring(0, at);
            Server = jid.Substring(at + 1).Split('/')[0];
        }

        public string User { get; }
        public string Server { get; }

        public override string ToString()
        {
            return value;
        }
    }

    public class BareJidComparer : IComparer<Jid>
    {
        public int Compare(Jid x, Jid y)
        {
            return string.Compare(x.User + "@" + x.Server, y.User + "@" + y.Server, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Matrix.Net
{
    public enum Transport { Bosh }
}

namespace Matrix.Xml
{
    public class Stanza : XElement
    {
        internal static readonly XNamespace Client = "jabber:client";

        public Stanza(XElement other) : base(other)
        {
        }

        public Jid From => new Jid((string)Attribute("from"));
        public Jid To => new Jid((string)Attribute("to"));
    }
}

namespace Matrix.Xmpp
{
    public enum Show { None, Chat }

    public enum MessageType { Chat }

    public enum PresenceType { Available, Unavailable, Subscribe, Subscribed, Unsubscribe, Unsubscribed, Probe, Error }
}

namespace Matrix.Xmpp.Sasl
{
    public class SaslEventArgs : EventArgs
    {
    }
}

namespace Matrix.Xmpp.Roster
{
    public class RosterEventArgs : EventArgs
    {
    }
}
