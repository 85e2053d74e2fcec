using System.Net.Http;

namespace QuabeRio.Utils
{
    /// <summary>
    /// One HttpClient for the whole app; its caller sets the base address and authorisation.
    /// </summary>
    public static class ApiHelper
    {
        public static HttpClient ApiClient { get; } = new HttpClient();
    }
}
