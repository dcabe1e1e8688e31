// Stand-in for the PubNub SDK (PubnubApi): the members that the add-in calls. It talks HTTP to the pub/sub relay of
// stubs/Server: POST {origin}/publish/{channel} with a JSON message; GET {origin}/subscribe/{channel}/{timetoken}
// long-polls for the messages after that timetoken. The relay speaks plain HTTP on this machine, so Secure is not used.
namespace PubnubApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class PNConfiguration
    {
        /// <summary>
        /// Neither key is ever read by this stub, while the real SDK sends them with each request.
        /// </summary>
        public string PublishKey { get; set; }

        public string SubscribeKey { get; set; }

        public bool Secure { get; set; }

        /// <summary>Host and port of the relay: the environment variable PUBNUB_ORIGIN, else the stub server's default.</summary>
        public string Origin { get; set; } = Environment.GetEnvironmentVariable("PUBNUB_ORIGIN") ?? "localhost:5080";
    }

    public class PNException : Exception
    {
        public PNException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public enum PNStatusCategory
    {
        /// <summary>
        /// Only four categories, far fewer than the real SDK has.
        /// </summary>
        PNConnectedCategory,
        PNDisconnectedCategory,
        PNNetworkIssuesCategory,
        PNAcknowledgmentCategory,
    }

    public class PNErrorData
    {
        public string Information { get; set; }

        public PNException Throwable { get; set; }
    }

    public class PNStatus
    {
        public bool Error { get; set; }

        public PNErrorData ErrorData { get; set; }

        public PNStatusCategory Category { get; set; }

        public List<string> AffectedChannels { get; set; } = new List<string>();
    }

    public class PNPublishResult
    {
        public long Timetoken { get; set; }
    }

    public class PNMessageResult<T>
    {
        public T Message { get; set; }
    }

    public class PNPresenceEventResult
    {
    }

    public class PNPublishResultExt
    {
        internal readonly Action<PNPublishResult, PNStatus> Callback;

        public PNPublishResultExt(Action<PNPublishResult, PNStatus> callback)
        {
            this.Callback = callback;
        }
    }

    public class SubscribeCallbackExt
    {
        internal readonly Action<Pubnub, PNMessageResult<object>> MessageCallback;

        internal readonly Action<Pubnub, PNStatus> StatusCallback;

        public SubscribeCallbackExt(
            Action<Pubnub, PNMessageResult<object>> messageCallback,
            Action<Pubnub, PNPresenceEventResult> presenceCallback,
            Action<Pubnub, PNStatus> statusCallback)
        {
            // The presence callback is dropped, so no presence event is ever delivered. The real
            // SDK calls it for channels subscribed with presence.
            this.MessageCallback = messageCallback;
            this.StatusCallback = statusCallback;
        }
    }

    public class Pubnub
    {
        private readonly List<SubscribeCallbackExt> listeners = new List<SubscribeCallbackExt>();

        private readonly Dictionary<string, CancellationTokenSource> subscriptions = new Dictionary<string, CancellationTokenSource>();

        public Pubnub(PNConfiguration configuration)
        {
            this.Configuration = configuration;
        }

        public PNConfiguration Configuration { get; }

        public bool AddListener(SubscribeCallbackExt listener)
        {
            lock (this.listeners)
            {
                this.listeners.Add(listener);
            }

            return true;
        }

        public SubscribeOperation<T> Subscribe<T>()
        {
            return new SubscribeOperation<T>(this, true);
        }

        public SubscribeOperation<T> Unsubscribe<T>()
        {
            return new SubscribeOperation<T>(this, false);
        }

        public PublishOperation Publish()
        {
            return new PublishOperation(this);
        }

        internal string Url(string path)
        {
            return "http://" + this.Configuration.Origin + "/" + path;
        }

        internal void StartListening(string channel)
        {
            var cancel = new CancellationTokenSource();
            lock (this.subscriptions)
            {
                this.StopListening(channel);
                this.subscriptions[channel] = cancel;
            }

            new Thread(() => this.Listen(channel, cancel.Token)) { IsBackground = true }.Start();
        }

        internal void StopListening(string channel)
        {
            lock (this.subscriptions)
            {
                if (this.subscriptions.TryGetValue(channel, out var cancel))
                {
                    cancel.Cancel();
                    this.subscriptions.Remove(channel);
                    this.Announce(this.Status(PNStatusCategory.PNDisconnectedCategory, channel, null));
                }
            }
        }

        private void Listen(string channel, CancellationToken cancel)
        {
            long timetoken = 0;
            bool connected = false;
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    // An unsubscribe aborts the poll, which frees its connection at once
                    var request = WebRequest.Create(this.Url("subscribe/" + Uri.EscapeDataString(channel) + "/" + timetoken));
                    JObject reply;
                    using (cancel.Register(request.Abort))
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        reply = JObject.Parse(reader.ReadToEnd());
                    }

                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }

                    timetoken = (long)reply["t"];
                    // After a network error this announces PNConnectedCategory again, where the
                    // real SDK reports PNReconnectedCategory.
                    if (!connected)
                    {
                        connected = true;
                        this.Announce(this.Status(PNStatusCategory.PNConnectedCategory, channel, null));
                    }

                    foreach (var message in reply["m"])
                    {
                        var result = new PNMessageResult<object> { Message = message };
                        this.Listeners().ForEach(l => l.MessageCallback?.Invoke(this, result));
                    }
                }
                catch (Exception ex)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }

                    connected = false;
                    this.Announce(this.Status(PNStatusCategory.PNNetworkIssuesCategory, channel, ex));
                    cancel.WaitHandle.WaitOne(1000);
                }
            }
        }

        internal PNStatus Status(PNStatusCategory category, string channel, Exception error)
        {
            var status = new PNStatus { Category = category, Error = error != null };
            status.AffectedChannels.Add(channel);
            if (error != null)
            {
                status.ErrorData = new PNErrorData { Information = error.Message, Throwable = new PNException(error.Message, error) };
            }

            return status;
        }

        private void Announce(PNStatus status)
        {
            this.Listeners().ForEach(l => l.StatusCallback?.Invoke(this, status));
        }

        private List<SubscribeCallbackExt> Listeners()
        {
            lock (this.listeners)
            {
                return new List<SubscribeCallbackExt>(this.listeners);
            }
        }
    }

    public class SubscribeOperation<T>
    {
        private readonly Pubnub pubnub;

        private readonly bool subscribe;

        private string[] channels = new string[0];

        internal SubscribeOperation(Pubnub pubnub, bool subscribe)
        {
            this.pubnub = pubnub;
            this.subscribe = subscribe;
        }

        public SubscribeOperation<T> Channels(string[] channels)
        {
            this.channels = channels;
            return this;
        }

        public void Execute()
        {
            foreach (var channel in this.channels)
            {
                if (this.subscribe)
                {
                    this.pubnub.StartListening(channel);
                }
                else
                {
                    this.pubnub.StopListening(channel);
                }
            }
        }
    }

    public class PublishOperation
    {
        private readonly Pubnub pubnub;

        private string channel;

        private object message;

        internal PublishOperation(Pubnub pubnub)
        {
            this.pubnub = pubnub;
        }

        public PublishOperation Channel(string channel)
        {
            this.channel = channel;
            return this;
        }

        public PublishOperation Message(object message)
        {
            this.message = message;
            return this;
        }

        public void Execute(PNPublishResultExt callback)
        {
            var url = this.pubnub.Url("publish/" + Uri.EscapeDataString(this.channel));
            var body = JsonConvert.SerializeObject(this.message);
            Task.Run(() =>
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        var reply = JObject.Parse(client.UploadString(url, "POST", body));
                        callback.Callback(new PNPublishResult { Timetoken = (long)reply["t"] }, this.pubnub.Status(PNStatusCategory.PNAcknowledgmentCategory, this.channel, null));
                    }
                }
                catch (WebException ex)
                {
                    // Only WebException reaches the callback here. A reply that is not JSON, or
                    // has no t, ends the task without any callback, unlike the real SDK, which
                    // reports errors through the status.
                    callback.Callback(null, this.pubnub.Status(PNStatusCategory.PNNetworkIssuesCategory, this.channel, ex));
                }
            });
        }
    }
}
