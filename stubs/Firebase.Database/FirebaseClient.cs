// Stand-in for FirebaseDatabase.net (no registry here serves it): the REST calls the app makes,
// POST {base}/{path}.json and GET {base}/{path}.json, over HttpClient.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        internal static readonly HttpClient Http = new HttpClient();
        internal readonly string BaseUrl;

        public FirebaseClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
        }

        public ChildQuery Child(string resourceName) => new ChildQuery(this, resourceName);
    }

    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }
        public T Object { get; }
    }
}

namespace Firebase.Database.Query
{
    public abstract class FirebaseQuery
    {
        protected FirebaseQuery(FirebaseClient client, string path)
        {
            Client = client;
            Path = path;
        }

        public FirebaseClient Client { get; }
        public string Path { get; }

        string Url => Client.BaseUrl + Path + ".json";

        /// <summary>
        /// generateKeyOffline is ignored, so the key always comes from the server's reply.
        /// FirebaseDatabase.net instead makes the key on the client when it is true.
        /// </summary>
        public async Task<FirebaseObject<T>> PostAsync<T>(T obj, bool generateKeyOffline = true)
        {
            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            var response = await FirebaseClient.Http.PostAsync(Url, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            return new FirebaseObject<T>((string)body["name"], obj);
        }

        public async Task<T> OnceSingleAsync<T>()
        {
            var body = await FirebaseClient.Http.GetStringAsync(Url).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(body);
        }
    }

    public class ChildQuery : FirebaseQuery
    {
        public ChildQuery(FirebaseClient client, string path) : base(client, path) { }
    }

    public static class QueryExtensions
    {
        public static ChildQuery Child(this ChildQuery query, string path) =>
            new ChildQuery(query.Client, query.Path + "/" + path);
    }
}
