/*
 * Wraps a RestSharp client that calls a JSON API for the current user, projects and layers. The
 * constructor fixes the headers, the base URL from settings and a timeout. Each typed helper
 * builds a relative request and passes it to Execute<T>, which shares the lastRequest and IsOnline
 * state across calls. After a transport failure the client reports offline and, for the next 60
 * seconds, returns default(T) without sending anything. Responses with status 400 or above are
 * rewritten so their body deserializes into the RestException property.
 */
namespace Stratosphere.Api
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using Newtonsoft.Json;
    using Properties;
    using RestSharp;
    using RestSharp.Extensions;

    public class StratosphereRestClient
    {
        /// <summary>
        /// The single underlying client; Proxy reads and writes it, and every request goes through
        /// it.
        /// </summary>
        private RestClient _client;

        /// <summary>
        /// Starts at MinValue, so the first call is never held back by the 60-second offline
        /// window.
        /// </summary>
        private DateTime lastRequest = DateTime.MinValue;

        public string BaseUrl { get; private set; }

        public bool IsOnline { get; private set; }

        public IWebProxy Proxy
        {
            get { return this._client.Proxy; }
            set { this._client.Proxy = value; }
        }

        /// <summary>
        /// Passes an empty token, so no Authorization header is added.
        /// </summary>
        public StratosphereRestClient() : this("")
        {
        }

        public StratosphereRestClient(string accessToken)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var assemblyName = new AssemblyName(assembly.FullName);
            var version = assemblyName.Version;

            this.IsOnline = true;

            this._client = new RestClient();
            this._client.UserAgent = "twilio-csharp/" + version?.ToString() + " (.NET " + Environment.Version.ToString() + ")";

            // Any token other than the empty string is sent as a bearer token on every request.
            if (accessToken != string.Empty)
            {
                this._client.AddDefaultHeader("Authorization", string.Format("Bearer {0}", accessToken));
            }

            this._client.AddDefaultHeader("Accept-charset", "utf-8");
            // Resource paths in the methods below are relative to this URL from the ApiUrl
            // setting.
            this._client.BaseUrl = new Uri(Settings.Default.ApiUrl);
            // Milliseconds, so a request gives up after 10 seconds.
            this._client.Timeout = 10000;
        }

        public virtual Account GetAccount()
        {
            var request = new RestRequest();
            request.Resource = "users/me";

            return this.Execute<Account>(request);
        }

        public virtual T Execute<T>(RestRequest request) where T : new()
        {
            // Example: if the last attempt failed 30 seconds ago, this returns null for a model
            // type without calling out; at 61 seconds it tries again.
            var sinceLastRequest = DateTime.Now - this.lastRequest;
            if (!this.IsOnline && sinceLastRequest.TotalSeconds < 60)
            {
                return default(T);
            }

            // Runs after the response arrives and before its body is turned into T.
            request.OnBeforeDeserialization = resp =>
            {
                if ((int)resp.StatusCode >= 400)
                {
                    // Braces are doubled for string.Format; a body {"code":"x"} becomes
                    // {"RestException": {"code":"x"}}, which fills RestException on a
                    // ModelBase-derived T.
                    const string restException = "{{ \"RestException\" : {0} }}";
                    var content = resp.RawBytes.AsString();
                    var json = string.Format(restException, content);

                    // The original body is dropped and RawBytes replaced, so the deserializer
                    // reads the wrapped text instead.
                    resp.Content = null;
                    resp.RawBytes = Encoding.UTF8.GetBytes(json);
                }
            };

            // Stamped before sending, so the offline window is measured from the start of the
            // failed attempt.
            this.lastRequest = DateTime.Now;
            var response = this._client.Execute<T>(request);

            // Any received response, including an HTTP error, counts as online; only a request
            // that did not complete sets IsOnline to false.
            this.IsOnline = true;
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                this.IsOnline = false;
                // Modal, so the calling thread waits until the user dismisses it.
                System.Windows.Forms.MessageBox.Show("Failed to connect to Stratosphere. Check network connectivity.", "Stratosphere");
            }

            return response.Data;
        }

        /// <summary>
        /// Unlike Execute&lt;T&gt;, this skips the offline window, the error rewriting and the
        /// lastRequest stamp.
        /// </summary>
        public virtual IRestResponse Execute(IRestRequest request)
        {
            return this._client.Execute(request);
        }

        public virtual List<Layer> GetLayers(string projectId)
        {
            var request = new RestRequest();
            request.Resource = "projects/{projectId}/layers";
            // Replaces the {projectId} placeholder in the resource path.
            request.AddUrlSegment("projectId", projectId);

            return this.Execute<List<Layer>>(request);
        }

        public virtual Layer NewLayer(string projectId, string title)
        {
            var request = new RestRequest(Method.POST);
            request.Resource = "projects/{projectId}/layers";
            request.AddUrlSegment("projectId", projectId);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");

            // The anonymous object takes its property name from the variable, giving
            // {"title":"..."}.
            var body = JsonConvert.SerializeObject(new { title });
            request.AddParameter("application/json", body, ParameterType.RequestBody);

            return this.Execute<Layer>(request);
        }

        public virtual Project GetProject(string id)
        {
            var request = new RestRequest();
            request.Resource = "projects/{id}";
            request.AddUrlSegment("id", id);

            return this.Execute<Project>(request);
        }

        public virtual Project NewProject(string title)
        {
            var request = new RestRequest(Method.POST);
            request.Resource = "projects";
            request.AddHeader("Content-Type", "application/json; charset=utf-8");

            // For the title Roof the body is {"title":"Roof","type":"project"}.
            var body = JsonConvert.SerializeObject(new { title, type = "project" });
            request.AddParameter("application/json", body, ParameterType.RequestBody);

            return this.Execute<Project>(request);
        }

        public virtual List<Project> GetProjects()
        {
            var request = new RestRequest();
            request.Resource = "projects";

            return this.Execute<List<Project>>(request);
        }
    }
}
