/*
 * Keeps a line-based JSON connection to a realtime server over TCP, and the constructor starts the
 * connect asynchronously. Received bytes are appended to a shared string under padlock by a
 * background read callback. Update must be called regularly: it drains queued sends through the
 * rate limiter, then splits the buffered text on CRLF and dispatches each line. The first line
 * whose userId matches the current user marks the client Ready and raises onConnectionReady. After
 * that, each line is raised raw and then deserialized into a typed message that is routed to a
 * per-type handler, with server PING commands answered internally.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Text;
using MinoLioShared.RealtimeMessages;

namespace TorvaRa.Networking.Realtime {
    public class MinoLioTcpClient : IDisposable {
        public delegate void RawMessageDelegate (string message);
        public delegate void RealtimeMessageDelegate (RealtimeMessage message);
            
        const int BUFFER_SIZE = 1024;
        
        /// <summary>
        /// Keyed by the exact runtime type of a deserialized message. The command type is
        /// registered here and cannot be replaced through SetMessageHandler.
        /// </summary>
        Dictionary<Type, RealtimeMessageDelegate> messageHandlers;
        /// <summary>
        /// TypeNameHandling.All writes and reads the concrete type name in each JSON line, which is
        /// how incoming lines become RealtimeMessage subclasses. The binder limits which types that
        /// name may resolve to.
        /// </summary>
        JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.All,
            SerializationBinder = new MessageTypeBinder (),
        };

        private class MessageTypeBinder : DefaultSerializationBinder {
            /// <summary>
            /// Throws instead of returning a disallowed type, so deserialization fails and
            /// TryParseMessages' catch logs the line.
            /// </summary>
            public override Type BindToType (string assemblyName, string typeName) {
                Type type = base.BindToType (assemblyName, typeName);
                if (!IsAllowedType (type))
                    throw new JsonSerializationException ("Type not allowed in realtime messages: " + typeName);
                return type;
            }

            /// <summary>
            /// Primitives and strings pass. Arrays are judged by their element type. A generic type
            /// needs its definition from System.Collections.Generic or the message assembly, plus
            /// allowed arguments. Anything else must come from the assembly defining
            /// RealtimeMessage. For example, List&lt;int&gt; passes, while a generic from another
            /// namespace fails even with allowed arguments.
            /// </summary>
            private static bool IsAllowedType (Type type) {
                if (type.IsArray)
                    return IsAllowedType (type.GetElementType ());
                if (type.IsPrimitive || type == typeof (string))
                    return true;
                if (type.IsGenericType) {
                    Type definition = type.GetGenericTypeDefinition ();
                    if (definition.Namespace != "System.Collections.Generic" && definition.Assembly != typeof (RealtimeMessage).Assembly)
                        return false;
                    foreach (Type argument in type.GetGenericArguments ())
                        if (!IsAllowedType (argument))
                            return false;
                    return true;
                }
                return type.Assembly == typeof (RealtimeMessage).Assembly;
            }
        }

        TcpClient tcpClient;
        byte[] buffer;
        IRateLimiter rateLimiter;

        /// <summary>
        /// Guards the stream, writer, incoming text and closed flag. The read callback touches
        /// these from a background thread while Update and the send methods run on the caller's
        /// thread.
        /// </summary>
        object padlock = new object ();
        /// <summary>
        /// May end with a partial line; TryParseMessages consumes text only through the last CRLF.
        /// </summary>
        string incomingMessages = string.Empty;
        Queue<string> messageQueue;

        NetworkStream networkStream;
        StreamWriter streamWriter;

        string host;
        int port;

        /// <summary>
        /// Set by Close so further sends and reads stop even if the socket still reports connected;
        /// cleared when a new connection opens.
        /// </summary>
        bool closed;

        public MinoLioTcpClient (string host, int port, IRateLimiter rateLimiter = null) {
            this.host = host;
            this.port = port;
            this.rateLimiter = rateLimiter ?? new UnlimitedRate ();
            messageQueue = new Queue<string> ();
            messageHandlers = new Dictionary<Type, RealtimeMessageDelegate> () {
                { typeof(RealtimeMessageCommand), HandleServerCommands }
            };
            Reconnect ();
        }

        public event RawMessageDelegate onRawMessageRecieved;
        public event Action onConnectionReady;

        public bool Connected { get { return tcpClient != null && tcpClient.Connected; } }
        public bool Ready { get; private set; }

        /// <summary>
        /// Does nothing while connected. Ready is reset first, so no line reaches handlers until
        /// the handshake in TryParseMessages succeeds again.
        /// </summary>
        protected void Reconnect () {
            if (!Connected) {
                try {
                    Ready = false;
                    tcpClient = new TcpClient ();
                    // Runs on a background thread once the connect finishes. If the connect
                    // failed, no stream or writer is created and Connected stays false.
                    tcpClient.BeginConnect (host, port, (result) => {
                        lock (padlock) {
                            if (tcpClient.Connected) {
                                networkStream = tcpClient.GetStream ();
                                streamWriter = new StreamWriter (tcpClient.GetStream ());

                                buffer = new byte[BUFFER_SIZE];
                                networkStream.BeginRead (buffer, 0, BUFFER_SIZE, ReadAsyncCallback, null);
                                closed = false;

                                // Sent while holding padlock. C# locks are reentrant, so
                                // SendRawMessage taking the same lock does not block. The reply to
                                // this message is what makes Ready true.
                                SendMessage(new RealtimeMessage()); //heartbeat, server will use this to send us our userId
                            }
                        }
                    }, null);
                } catch (SocketException e) {
                    Debug.LogException (e);
                }
            }
        }

        #region Public Methods
        public void JoinRoom (string room, string type) {
            if (!string.IsNullOrEmpty (room)) {
                // Spaces become underscores because room and type travel space-separated in one
                // data string. For example, room "red team" with type "duel" gives "red_team
                // duel". A null or empty room sends nothing.
                SendMessage (new RealtimeMessageCommand () {
                    command = "JOIN",
                    data = string.Format("{0} {1}", room.Replace(' ', '_'), type.Replace(' ', '_')),
                });
            }
        }

        public void LeaveRoom () {
            SendMessage (new RealtimeMessageCommand () {
                command = "LEAVE",
            });
        }

        /// <summary>
        /// A second call, or a call after the socket drops, returns at once. DISCONNECT is written
        /// before the writer and stream are closed.
        /// </summary>
        public virtual void Close () {
            lock (padlock) {
                if (!Connected)
                    return;

                if (closed)
                    return;

                SendMessage (new RealtimeMessageCommand () {
                    command = "DISCONNECT",
                });

                if (streamWriter != null) {
                    streamWriter.Flush ();
                    streamWriter.Close ();
                }

                if (networkStream != null)
                    networkStream.Close ();

                if (tcpClient != null)
                    tcpClient.Close ();

                closed = true;
            }
        }

        /// <summary>
        /// Sends queued messages only while the limiter has tokens, leaving the rest for later
        /// calls, then parses any complete lines. Connection and message callbacks therefore run on
        /// the thread calling Update.
        /// </summary>
        public virtual void Update () {
            if (!Connected)
                return;

            while (messageQueue.Count > 0 && rateLimiter.HasTokens ()) {
                SendRawMessage (messageQueue.Dequeue ());
            }

            TryParseMessages ();
        }

        /// <summary>
        /// Ensures each message goes out as one CRLF-terminated line. Returns true only when
        /// written. Out of tokens, the message is queued for Update and false is returned; when
        /// closed or unconnected, it is dropped and false is returned. Passing false for
        /// flushOnSend lets the batch overload flush once.
        /// </summary>
        public bool SendRawMessage (string message, bool flushOnSend = true) {
            lock (padlock) {
                if (!Connected || closed || streamWriter == null)
                    return false;

                if (rateLimiter.HasTokens ()) {
                    if (!message.EndsWith ("\r\n")) {
                        message += "\r\n";
                    }

                    rateLimiter.ConsumeTokens (1);
                    streamWriter.Write (message);
                    if (flushOnSend)
                        streamWriter.Flush ();

                    return true;
                } else {
                    messageQueue.Enqueue (message);
                }
                return false;
            }
        }

        /// <summary>
        /// Writes each message without flushing, then flushes once if any write succeeded. Messages
        /// that hit the rate limit are queued instead.
        /// </summary>
        public void SendRawMessage (string[] messages) {
            if (!Connected)
                return;

            bool didSend = false;
            for (int i = 0; i < messages.Length; i++) {
                if (SendRawMessage (messages [i], false)) {
                    didSend = true;
                }
            }
            
            if (didSend) {
                lock (padlock) {
                    if (streamWriter != null && !closed)
                        streamWriter.Flush ();
                }
            }
        }

        public void SendMessage (RealtimeMessage message) {
            if (message != null) {
                // Stamps the current user's id, or null when there is no user, onto every outgoing
                // message before serializing with type names.
                message.userId = MKUserID.CurrentUser != null ? MKUserID.CurrentUser.userId : null;
                SendRawMessage (JsonConvert.SerializeObject (message, jsonSettings));
            }
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Closes only when still connected; otherwise nothing is released.
        /// </summary>
        public void Dispose () {
            if (Connected) {
                Debug.Log ("Forcing close from IDispose");
                Close ();
            }
        }
        #endregion

        /// <summary>
        /// Re-arms itself with another BeginRead after each chunk, so one read is outstanding at a
        /// time. A zero-byte read means the peer closed, and any exception also closes the
        /// connection.
        /// </summary>
        private void ReadAsyncCallback (IAsyncResult result) {
            if (closed || !Connected)
                return;

            lock (padlock) {
                try {
                    int bytesRead = networkStream.EndRead (result);
                    if (bytesRead == 0) {
                        Close ();
                        return;
                    }
                    if (bytesRead > 0)
                        incomingMessages += Encoding.UTF8.GetString (buffer, 0, bytesRead);
        
                    if (Connected)
                        networkStream.BeginRead (buffer, 0, BUFFER_SIZE, ReadAsyncCallback, null);
                } catch (Exception e){
                    Debug.LogException (e);
                    Close ();
                }
            }
        }
    
        /// <summary>
        /// Handles every complete CRLF-terminated line in order and keeps the trailing partial
        /// text. Example: "A\r\nB\r\nC" handles A and B and leaves "C".
        /// </summary>
        private void TryParseMessages () {
            lock (padlock) {
                if (string.IsNullOrEmpty (incomingMessages)) {
                    return;
                }

                int endingChars = incomingMessages.IndexOf ("\r\n");

                while (endingChars != -1) {
                    string message = incomingMessages.Substring (0, endingChars);

                    try {

                        // Before Ready, lines serve only the handshake and never reach handlers or
                        // the raw event. A line with a mismatched userId, or arriving while there
                        // is no current user, is discarded.
                        if (!Ready) {
                            RealtimeMessage serverMessage = JsonConvert.DeserializeObject<RealtimeMessage> (message, jsonSettings);
                            if (serverMessage != null && MKUserID.CurrentUser != null) {
                                Ready = !string.IsNullOrEmpty (serverMessage.userId) && serverMessage.userId == MKUserID.CurrentUser.userId;
                                if (Ready && onConnectionReady != null)
                                    onConnectionReady ();
                            }
                        } else {
                            // Fires before deserialization, so it sees every line after Ready,
                            // including ones that fail to parse.
                            if (onRawMessageRecieved != null)
                                onRawMessageRecieved (message);

                            RealtimeMessage m = JsonConvert.DeserializeObject<RealtimeMessage> (message, jsonSettings);
                            if (m != null)
                            {
                                Type dataType = m.GetType ();
                                if (messageHandlers.ContainsKey (dataType))
                                {
                                    messageHandlers[dataType].Invoke (m);
                                }
                                else
                                {
                                    Debug.LogError ($"Unhandled message type {dataType.Name}: {message}");
                                }
                            }
                        }
                    } catch {
                        // Catches both parse failures and handler exceptions. The line is still
                        // removed below, so one bad line does not stall the loop.
                        Debug.LogError ("Recieved non-realtime message through channel: " + message);
                    }

                    //move starting point past our newlines
                    incomingMessages = incomingMessages.Substring (endingChars + "\r\n".Length);

                    //see if we have another message
                    endingChars = incomingMessages.IndexOf ("\r\n");
                }
            }
        }
        /// <summary>
        /// Replaces any existing entry. Lookup uses the exact runtime type, so a handler registered
        /// for a base type does not receive its subclasses.
        /// </summary>
        public void SetMessageHandler (Type type, RealtimeMessageDelegate handler)
        {
            if (type == typeof (RealtimeMessageCommand))
            {
                Debug.LogError ("Not allowed to specify handler for command type.");
                return;
            }

            if (messageHandlers.ContainsKey (type))
                messageHandlers [type] = handler;
            else
                messageHandlers.Add (type, handler);
        }

        /// <summary>
        /// Only PING is acted on; every other command is ignored.
        /// </summary>
        private void HandleServerCommands (RealtimeMessage message)
        {
            RealtimeMessageCommand command = message as RealtimeMessageCommand;
            if (command.command == "PING")
                SendMessage (new RealtimeMessageCommand () { command = "PONG" });
        }
    }
}
