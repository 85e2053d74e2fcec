// Stand-in for Jarvis.Connections.Http's HttpAdapter: JSON REST calls through one HttpClient, sent to API_URL when that is set.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Jarvis.Connections.Http
{
    public static class HttpAdapter
    {
        static readonly HttpClient client = new HttpClient();

        public static string Token { get; set; }
        public static string HeaderTokenName { get; set; } = "Authorization";

        public static Task<T> GetAsync<T>(string url, string path, string token) =>
            EnviarAsync<T>(HttpMethod.Get, url, path, null, default, token);

        public static Task<T> GetAsync<T>(string url, string path, CancellationToken cancellation = default, string token = null) =>
            EnviarAsync<T>(HttpMethod.Get, url, path, null, cancellation, token);

        public static Task<T> PostAsync<T>(string url, string path, object body, string token) =>
            EnviarAsync<T>(HttpMethod.Post, url, path, body, default, token);

        public static Task<T> PostAsync<T>(string url, string path, object body, CancellationToken cancellation = default, string token = null) =>
            EnviarAsync<T>(HttpMethod.Post, url, path, body, cancellation, token);

        public static Task<T> PutAsync<T>(string url, string path, object body, string token) =>
            EnviarAsync<T>(HttpMethod.Put, url, path, body, default, token);

        public static Task<T> PutAsync<T>(string url, string path, object body, CancellationToken cancellation = default, string token = null) =>
            EnviarAsync<T>(HttpMethod.Put, url, path, body, cancellation, token);

        public static Task<T> DeleteAsync<T>(string url, string path, object body, CancellationToken cancellation = default, string token = null) =>
            EnviarAsync<T>(HttpMethod.Delete, url, path, body, cancellation, token);

        static async Task<T> EnviarAsync<T>(HttpMethod metodo, string url, string path, object body, CancellationToken cancellation, string token)
        {
            var endereco = new Uri(new Uri(url), path);
            var api = Environment.GetEnvironmentVariable("API_URL");
            if (!string.IsNullOrEmpty(api))
            {
                var destino = new Uri(api);
                endereco = new UriBuilder(endereco) { Scheme = destino.Scheme, Host = destino.Host, Port = destino.Port }.Uri;
            }

            var request = new HttpRequestMessage(metodo, endereco);
            if (token != null)
                request.Headers.TryAddWithoutValidation(HeaderTokenName, token);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            try
            {
                using (var response = await client.SendAsync(request, cancellation))
                {
                    if (!response.IsSuccessStatusCode)
                        return default(T);
                    var json = await response.Content.ReadAsStringAsync();
                    cancellation.ThrowIfCancellationRequested();
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (HttpRequestException)
            {
                return default(T);
            }
            finally
            {
                request.Dispose();
            }
        }
    }
}
