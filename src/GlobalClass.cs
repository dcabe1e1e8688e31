/*
 * Keeps process-wide state for the add-in: a cache of workbooks, projects and layers, a REST
 * client built lazily from a saved token, and a PubNub connection on a channel named after the
 * account. Calling PubSubSubscribe creates the PubNub client and picks the channel. After that,
 * incoming "layer_updated" and "layer_added" messages write new measurement numbers into the
 * cached layer and trigger a full recalculation. The COM-visible MeasurementDataInterface reads
 * those cached numbers and fills the cache from the REST API when a project or layer is missing.
 * PubSubPublish and PubSubUnsubscribe rely on the client and channel that PubSubSubscribe sets up.
 */
using PubnubApi;
using Stratosphere.Api;
using Stratosphere.Properties;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stratosphere
{
    public static class GlobalClass
    {
        /// <summary>
        /// Cache searched by the Find helpers; List.Find returns the first match, so with duplicate
        /// ids the earliest entry wins.
        /// </summary>
        public static List<Workbook> activeWorkbooks = new List<Workbook>();

        /// <summary>
        /// Chooses which cached workbook both the PubNub message handler and the COM lookups read
        /// from and write to.
        /// </summary>
        public static string currentWorkbookId = "";

        /// <summary>
        /// Built on first use by GetRestClient and cleared by SetJsonWebToken so that a new token
        /// takes effect.
        /// </summary>
        private static StratosphereRestClient _stratosphereClient;

        /// <summary>
        /// Each UpdateDebugLog call appends one line; no shown code clears it.
        /// </summary>
        public static string debugLog = "";

        /// <summary>
        /// Null means no login check has run yet; IsLoggedIn fills it once and reuses it.
        /// </summary>
        public static bool? isLoggedIn = null;

        /// <summary>
        /// Created once, on the first PubSubSubscribe call, and reused after that.
        /// </summary>
        private static Pubnub pubnub;

        /// <summary>
        /// Set to the account id during subscribe; publish and unsubscribe send to this same
        /// channel.
        /// </summary>
        private static string pubsubChannel;

        /// <summary>
        /// Returns true only when an account is found and the subscribe call does not throw. With
        /// no account it returns false without subscribing, even though the client has already been
        /// built.
        /// </summary>
        public static bool PubSubSubscribe()
        {
            if (pubnub == null)
            {
                PNConfiguration pnConfiguration = new PNConfiguration();
                pnConfiguration.PublishKey = Settings.Default.PubSubPublishKey;
                pnConfiguration.SubscribeKey = Settings.Default.PubSubSubscribeKey;
                pnConfiguration.Secure = true;
                pubnub = new Pubnub(pnConfiguration);
                // The message payload is wrapped in a one-element array and serialized so that
                // PubSub_MessageCallback can read element 0. Presence events are ignored, and
                // status events are split into error, connected and disconnected log entries.
                pubnub.AddListener(new SubscribeCallbackExt(
                    (pubnubObj, message) => PubSub_MessageCallback(JsonConvert.SerializeObject(new[] { message.Message })),
                    (pubnubObj, presence) => { },
                    (pubnubObj, status) =>
                    {
                        if (status.Error)
                        {
                            PubSub_Error(status.ErrorData.Throwable);
                        }
                        else if (status.Category == PNStatusCategory.PNConnectedCategory)
                        {
                            PubSub_Connected(string.Join(", ", status.AffectedChannels));
                        }
                        else if (status.Category == PNStatusCategory.PNDisconnectedCategory)
                        {
                            PubSub_Disconnected(string.Join(", ", status.AffectedChannels));
                        }
                    }));
            }

            // The account is fetched again on every call, including when a channel is already
            // subscribed.
            Account account = GetAccount();

            if (account != null)
            {
                try
                {
                    pubsubChannel = account.Id;
                    UpdateDebugLog("DEBUG INFO", string.Concat("Subscribing to channel: ", pubsubChannel));
                    pubnub.Subscribe<string>().Channels(new string[] { pubsubChannel }).Execute();
                    UpdateDebugLog("DEBUG INFO", string.Concat("Subscribed to channel: ", pubsubChannel));
                    return true;
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not synchronize with Stratosphere");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false if subscribe never created the client or if the unsubscribe call throws;
        /// the exception is swallowed.
        /// </summary>
        public static bool PubSubUnsubscribe()
        {
            if (pubnub != null)
            {
                try
                {
                    UpdateDebugLog("DEBUG INFO", string.Concat("Unsubscribing from channel: ", pubsubChannel));
                    pubnub.Unsubscribe<string>().Channels(new string[] { pubsubChannel }).Execute();
                    UpdateDebugLog("DEBUG INFO", string.Concat("Unsubscribed from channel: ", pubsubChannel));
                    return true;
                }
                catch
                {

                }
            }
            return false;
        }

        /// <summary>
        /// The true result only means the publish request was issued. The outcome arrives later in
        /// the callback, which writes only to debug output. If subscribe has not run, pubnub is
        /// null, and the resulting exception is caught and gives false.
        /// </summary>
        public static bool PubSubPublish(object message)
        {
            Account account = GetAccount();

            if (account != null)
            {
                try
                {
                    pubnub.Publish()
                        .Channel(pubsubChannel)
                        .Message(message)
                        .Execute(new PNPublishResultExt((result, status) =>
                        {
                            if (!status.Error)
                            {
                                System.Diagnostics.Debug.WriteLine(string.Format("DateTime {0}, In Publish Example, Timetoken: {1}", DateTime.UtcNow, result.Timetoken));
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine(status.Error);
                                System.Diagnostics.Debug.WriteLine(status.ErrorData.Information);
                            }
                        }));
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return false;
            
        }

        static void DisplayReturnMessage(string publishResult)
        {
            Console.WriteLine(publishResult);
        }
    
        static void DisplayErrorMessage(PNException pubnubError)
        {
            Console.WriteLine(pubnubError.ToString());
        }

        /// <summary>
        /// Returns null when no cached workbook has the id.
        /// </summary>
        public static Workbook FindWorkbook(string workbookId)
        {
            return activeWorkbooks.Find((Workbook w) => w.Id == workbookId);
        }

        /// <summary>
        /// A missing workbook or project both come back as null, so callers cannot tell which level
        /// failed.
        /// </summary>
        public static Project FindProject(string workbookId, string projectId)
        {
            Workbook workbook = FindWorkbook(workbookId);

            if (workbook == null)
            {
                return null;
            }

            return workbook.Projects.Find((Project p) => p.Id == projectId);
        }

        public static Layer FindLayer(string workbookId, string projectId, string layerId)
        {
            Project project = FindProject(workbookId, projectId);

            if (project == null)
            {
                return null;
            }

            return project.Layers.Find((Layer l) => l.Id == layerId);
        }

        /// <summary>
        /// Matches on the exact title and returns the first layer with that title.
        /// </summary>
        public static Layer FindLayerByTitle(string workbookId, string projectId, string layerTitle)
        {
            Project project = FindProject(workbookId, projectId);

            if (project == null)
            {
                return null;
            }

            return project.Layers.Find((Layer l) => l.Title == layerTitle);
        }

        /// <summary>
        /// Each entry looks like "[month/day/yy H:mm:ss][type]: message". The hour is 24-hour and
        /// unpadded, so a time at 9:05:12 appears as "9:05:12".
        /// </summary>
        public static void UpdateDebugLog(string eventType, string message)
        {
            debugLog = (debugLog + string.Concat("[", DateTime.Now.ToString("MM/dd/yy H:mm:ss"), "][", eventType, "]: ", message) + Environment.NewLine);
        }

        private static void PubSub_Error(PNException obj)
        {
            UpdateDebugLog("Error", obj.Message);
        }

        private static void PubSub_Connected(string obj)
        {
            UpdateDebugLog("Connected", obj);
        }

        private static void PubSub_Disconnected(string obj)
        {
            UpdateDebugLog("Disconnected", obj);
        }

        /// <summary>
        /// Unwraps the one-element array built by the listener and parses element 0 as a
        /// PubSubMessage. Only layer add and update actions change state; any other action is just
        /// logged.
        /// </summary>
        private static void PubSub_MessageCallback(string response)
        {
            object[] jsonObjects = JsonConvert.DeserializeObject<object[]>(response);
            PubSubMessage message = JsonConvert.DeserializeObject<PubSubMessage>(jsonObjects[0].ToString());
            UpdateDebugLog("PubSub Callback", jsonObjects[0].ToString().Replace(Environment.NewLine, ""));
            UpdateDebugLog("message.action = ", message.action);

            if (message.action == "layer_updated" || message.action == "layer_added")
            {
                // The values entries projectId, id, title, area, count and length are all read
                // before the cache is touched.
                string projectId = message.values["projectId"].ToString();
                string layerId = message.values["id"].ToString();
                string layerTitle = message.values["title"].ToString();
                decimal layerFeatureArea = (decimal)message.values["area"];
                int layerFeatureCount = (int)message.values["count"];
                decimal layerFeatureLength = (decimal)message.values["length"];
                // The lookup uses currentWorkbookId. A new layer is added only if its project is
                // already cached in that workbook; otherwise the message is dropped.
                Layer layer = FindLayer(currentWorkbookId, projectId, layerId);

                if (layer == null)
                {
                    Project project = FindProject(currentWorkbookId, projectId);

                    if (project == null)
                    {
                        // Project Was Deleted
                        return;
                    }

                    layer = new Layer
                    {
                        Id = layerId,
                        ProjectId = projectId
                    };
                    project.Layers.Add(layer);
                }
                layer.Title = layerTitle;
                layer.Area = layerFeatureArea;
                layer.Count = layerFeatureCount;
                layer.Length = layerFeatureLength;
                
                // Recalculates only after every field is assigned, so formulas that call
                // MeasurementValue pick up the new numbers.
                Globals.ThisAddIn.Application.CalculateFull();
            }

        }

        /// <summary>
        /// The first call decides the answer by attempting a REST account fetch. Later calls return
        /// the stored value, which only this method sets.
        /// </summary>
        public static bool IsLoggedIn()
        {
            if (!isLoggedIn.HasValue)
            {
                isLoggedIn = (GetAccount() != null);
            }
            return isLoggedIn.Value;
        }

        /// <summary>
        /// An empty token returns null without a network call. A failed request shows the exception
        /// in a message box, logs it and also returns null.
        /// </summary>
        public static Account GetAccount()
        {
            if (Settings.Default.ApiJsonWebToken == string.Empty)
            {
                UpdateDebugLog("DEBUG INFO", "API token not configured");
                return null;
            }

            StratosphereRestClient client = GetRestClient();
            Account account = null;

            try
            {
                account = client.GetAccount();
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                UpdateDebugLog("DEBUG INFO", "Failed to authenticate with Stratosphere: " + ex.ToString());
            }

            return account;
        }

        /// <summary>
        /// Clearing the cached client makes the next GetRestClient build a new one with this token.
        /// </summary>
        public static void SetJsonWebToken(string token)
        {
            Settings.Default.ApiJsonWebToken = token;
            Settings.Default.Save();
            _stratosphereClient = null;
        }

        public static StratosphereRestClient GetRestClient()
        {
            if (_stratosphereClient == null)
            {
                _stratosphereClient = new StratosphereRestClient(Settings.Default.ApiJsonWebToken);
            }
            return _stratosphereClient;
        }
    }

    /// <summary>
    /// Exposed to COM through IMeasurementData only; ClassInterfaceType.None generates no class
    /// interface of its own.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class MeasurementDataInterface : IMeasurementData
    {
        /// <summary>
        /// If the project is not cached but the current workbook is, it fetches the project and its
        /// layers, sorts the layers by title, adds the project to the workbook and re-sorts the
        /// projects by title. If the layer is still missing, it reloads the project's layers once
        /// and searches again. It returns null when the workbook is not cached or the project
        /// cannot be obtained.
        /// </summary>
        private Layer FindLayer(string projectId, string layerId)
        {
            Workbook workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            Project project = GlobalClass.FindProject(GlobalClass.currentWorkbookId, projectId);

            StratosphereRestClient client = GlobalClass.GetRestClient();

            if (project == null && workbook != null)
            {
                project = client.GetProject(projectId);

                if (project != null)
                {
                    project.Layers = client.GetLayers(projectId);
                    // CompareTo on strings uses the current culture's ordering.
                    project.Layers.Sort((Layer item1, Layer item2) => item1.Title.CompareTo(item2.Title));

                    workbook.Projects.Add(project);
                    workbook.Projects.Sort((Project item1, Project item2) => item1.Title.CompareTo(item2.Title));
                }
            }

            if (project == null)
            {
                return null;
            }

            Layer layer = GlobalClass.FindLayer(GlobalClass.currentWorkbookId, projectId, layerId);

            if (layer == null)
            {
                // Replaces the whole cached layer list with the server's list. Any values set
                // earlier by PubNub messages give way to the fetched ones.
                project.Layers = client.GetLayers(project.Id);
                layer = GlobalClass.FindLayer(GlobalClass.currentWorkbookId, projectId, layerId);
            }

            return layer;
        }

        public string LayerTitle(string projectId, string layerId)
        {
            Layer layer = FindLayer(projectId, layerId);

            return layer?.Title;
        }

        /// <summary>
        /// Returns 0 when the layer cannot be found and for any measurement type not handled in the
        /// switch. Count is an int and is widened to decimal without loss.
        /// </summary>
        public decimal MeasurementValue(string projectId, string layerId, MeasurementTypes measurementType)
        {
            Layer layer = FindLayer(projectId, layerId);

            decimal value = 0;

            if (layer == null)
            {
                return value;
            }

            switch (measurementType)
            {
                case MeasurementTypes.Area: value = layer.Area; break;
                case MeasurementTypes.Count: value = layer.Count; break;
                case MeasurementTypes.Length: value = layer.Length; break;
            }

            return value;
        }
    }

    /// <summary>
    /// Holds the id, title and checked state for one project row in a list view.
    /// </summary>
    class ProjectListViewItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsChecked { get; set; }

        public ProjectListViewItem(string id, string title, bool isChecked)
        {
            this.Id = id;
            this.Title = title;
            this.IsChecked = isChecked;
        }
    }
}
