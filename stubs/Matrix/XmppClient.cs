// Stand-in for the MatriX XMPP library: its client over BOSH (XEP-0124, XEP-0206), as MatrixMain.cs uses it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Matrix.Net;
using Matrix.Xml;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Sasl;

namespace Matrix.Xmpp.Client;

public class Message : Stanza
{
    public Message(XElement other) : base(other)
    {
    }

    public Message(Jid to, MessageType type, string body) : base(new XElement(Client + "message", new XAttribute("to", to), new XAttribute("type", type.ToString().ToLower()), new XElement(Client + "body", body)))
    {
    }

    public string Body => (string)Element(Client + "body");
}

public class Presence : Stanza
{
    public Presence(XElement other) : base(other)
    {
    }

    public PresenceType Type => Enum.Parse<PresenceType>((string)Attribute("type") ?? "available", true);
}

public class MessageEventArgs : EventArgs
{
    public Message Message;
}

public class PresenceEventArgs : EventArgs
{
    public Presence Presence;
}

public class MessageFilter
{
    private readonly List<(Jid Jid, IComparer<Jid> Comparer, EventHandler<MessageEventArgs> Handler)> filters = new();

    public void Add(Jid jid, IComparer<Jid> comparer, EventHandler<MessageEventArgs> handler, object state)
    {
        filters.Add((jid, comparer, handler));
    }

    internal void Handle(object sender, Message message)
    {
        foreach (var filter in filters)
            if (filter.Comparer.Compare(filter.Jid, message.From) == 0)
                filter.Handler(sender, new MessageEventArgs { Message = message });
    }
}

public class XmppClient
{
    private static readonly XNamespace Sasl = "urn:ietf:params:xml:ns:xmpp-sasl";
    private readonly HttpClient http = new HttpClient();
    private string domain, sid;
    private long rid;

    /// <summary>
    /// This stub never reads Compression, ResolveSrvRecords, StartTls, Hostname, Show, Status or
    /// Transport. It always speaks BOSH to Uri, whereas the library uses these settings to choose
    /// and secure its connection.
    /// </summary>
    public bool Compression, ResolveSrvRecords, StartTls;
    public string Hostname, Status, Username, Password;
    public Show Show;
    public Transport Transport;
    public Uri Uri;
    public bool StreamActive { get; private set; }
    public MessageFilter MessageFilter { get; } = new MessageFilter();

    public event EventHandler<Matrix.EventArgs> OnLogin, OnRosterStart, OnRosterEnd;
    public event EventHandler<SaslEventArgs> OnAuthError;
    public event EventHandler<ExceptionEventArgs> OnError;
    public event EventHandler<RosterEventArgs> OnRosterItem;
    public event EventHandler<PresenceEventArgs> OnPresence;

    public void SetXmppDomain(string domain)
    {
        this.domain = domain;
    }

    public void Open()
    {
        rid = Random.Shared.Next();
        StreamActive = true;
        Task.Run(() =>
        {
            try
            {
                Handle(Post(attributes: $"to='{domain}' ver='1.6' wait='60' hold='1' xmpp:version='1.0' xmlns:xmpp='urn:xmpp:xbosh'"));
                while (StreamActive)
                    Handle(Post());
            }
            catch (Exception)
            {
                Error();
            }
        });
    }

    public void Close()
    {
        if (!StreamActive)
            return;
        StreamActive = false;
        if (sid != null)
            Post(attributes: "type='terminate'");
    }

    public void SendPresence(Show show, string status)
    {
        Send($"<presence xmlns='jabber:client'>{(show == Show.None ? "" : $"<show>{show.ToString().ToLower()}</show>")}<status>{new XText(status)}</status></presence>");
    }

    public void Send(XElement stanza)
    {
        Send(stanza.ToString(SaveOptions.DisableFormatting));
    }

    private void Send(string content, string attributes = "")
    {
        if (StreamActive)
            Task.Run(() => Handle(Post(content, attributes)));
    }

    private XElement Post(string content = "", string attributes = "")
    {
        string body = $"<body xmlns='http://jabber.org/protocol/httpbind' rid='{Interlocked.Increment(ref rid)}' {(sid == null ? "" : $"sid='{sid}'")} {attributes}>{content}</body>";
        return XElement.Parse(http.PostAsync(Uri, new StringContent(body, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result);
    }

    private void Error()
    {
        if (!StreamActive)
            return;
        StreamActive = false;
        OnError?.Invoke(this, new ExceptionEventArgs());
    }

    private void Handle(XElement body)
    {
        lock (this)
        {
            sid ??= (string)body.Attribute("sid");
            if ((string)body.Attribute("type") == "terminate")
                Error();
            foreach (XElement element in body.Elements())
                switch (element.Name.LocalName)
                {
                    case "features" when element.Element(Sasl + "mechanisms") != null:
                        // Only SASL PLAIN is attempted here, whereas the library negotiates among
                        // the mechanisms the server offers.
                        string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password));
                        Send($"<auth xmlns='{Sasl}' mechanism='PLAIN'>{credentials}</auth>");
                        break;
                    case "features":
                        Send("<iq xmlns='jabber:client' type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></iq>");
                        break;
                    case "success":
                        Send("", "xmpp:restart='true' xmlns:xmpp='urn:xmpp:xbosh'");
                        break;
                    case "failure":
                        OnAuthError?.Invoke(this, new SaslEventArgs());
                        break;
                    case "iq" when (string)element.Attribute("id") == "bind":
                        OnLogin?.Invoke(this, new Matrix.EventArgs());
                        Send("<iq xmlns='jabber:client' type='get' id='roster'><query xmlns='jabber:iq:roster'/></iq>");
                        break;
                    case "iq" when (string)element.Attribute("id") == "roster":
                        OnRosterStart?.Invoke(this, new Matrix.EventArgs());
                        // Each roster item raises OnRosterItem with empty arguments, whereas the
                        // library's RosterEventArgs carries the item itself.
                        foreach (XElement item in element.Elements().Elements())
                            OnRosterItem?.Invoke(this, new RosterEventArgs());
                        OnRosterEnd?.Invoke(this, new Matrix.EventArgs());
                        break;
                    case "presence":
                        OnPresence?.Invoke(this, new PresenceEventArgs { Presence = new Presence(element) });
                        break;
                    case "message":
                        MessageFilter.Handle(this, new Message(element));
                        break;
                }
        }
    }
}
