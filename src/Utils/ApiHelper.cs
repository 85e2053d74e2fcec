using System.Net.Http;

namespace QuabeRio.Utils
{
    /// <summary>
    /// One HttpClient for the whole app; its caller sets the base address and authorisation. An
    /// HttpClient takes its base address only before its first request, so a caller that points at
    /// another backend sets a new client here.
    /// </summary>
    public static class ApiHelper
    {
        public static HttpClient ApiClient { get; set; } = new HttpClient();
    }
}
