using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Chat connection of streamer mode. It reads a channel's chat over IRC from the server set in
/// server and port, on a background thread, and raises messageRecievedEvent on the main thread
/// once per chat line. The login is an anonymous read-only one.
/// </summary>
public class TwitchIRC : MonoBehaviour
{
    [Serializable]
    public class ChatMessageEvent : UnityEvent<TwitchChatMessage>
    {
    }

    public string server = "localhost";
    public int port = 6667;
    public string nickname = "justinfan4242";

    public ChatMessageEvent messageRecievedEvent = new ChatMessageEvent();

    readonly ConcurrentQueue<TwitchChatMessage> received = new ConcurrentQueue<TwitchChatMessage>();
    readonly object sendLock = new object();
    TcpClient client;
    StreamWriter writer;
    volatile string channel;
    volatile string error;
    volatile bool connecting;

    /// <summary>
    /// Joins the chat of the named channel, leaving the one joined before; the first call
    /// connects.
    /// </summary>
    public void SwitchUsername(string username)
    {
        string old = channel;
        channel = username.ToLowerInvariant();
        if (!connecting)
        {
            connecting = true;
            new Thread(Run) { IsBackground = true }.Start();
            return;
        }
        if (old != null && old != channel)
            Send("PART #" + old);
        Send("JOIN #" + channel);
    }

    void Run()
    {
        try
        {
            client = new TcpClient(server, port);
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            lock (sendLock)
            {
                writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
            }
            Send("NICK " + nickname);
            Send("JOIN #" + channel);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("PING"))
                    Send("PONG" + line.Substring(4));
                else
                    Parse(line);
            }
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        lock (sendLock)
        {
            writer = null;
        }
        if (client != null)
            client.Close();
        connecting = false;
    }

    // A chat line reads ":nick!user@host PRIVMSG #channel :text".
    void Parse(string line)
    {
        int cmd = line.IndexOf(" PRIVMSG #");
        int text = cmd < 0 ? -1 : line.IndexOf(" :", cmd);
        if (!line.StartsWith(":") || text < 0)
            return;
        int nickEnd = line.IndexOf('!');
        if (nickEnd < 0 || nickEnd > cmd)
            nickEnd = cmd;
        received.Enqueue(new TwitchChatMessage { username = line.Substring(1, nickEnd - 1), message = line.Substring(text + 2) });
    }

    // Lines sent before the connection is up are dropped; the join on connecting covers them.
    void Send(string line)
    {
        lock (sendLock)
        {
            try
            {
                if (writer != null)
                    writer.WriteLine(line);
            }
            catch (IOException e)
            {
                error = e.Message;
            }
        }
    }

    void Update()
    {
        if (error != null)
        {
            Debug.LogWarning("Chat connection to " + server + ":" + port + " failed: " + error);
            error = null;
        }
        TwitchChatMessage msg;
        while (received.TryDequeue(out msg))
            messageRecievedEvent.Invoke(msg);
    }

    void OnDestroy()
    {
        if (client != null)
            client.Close();
    }
}
