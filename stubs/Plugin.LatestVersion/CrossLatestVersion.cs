// Stand-in for Plugin.LatestVersion: an app store that holds the installed version unless a test sets another.
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public class LatestVersionImplementation : ILatestVersion
    {
        public string InstalledVersion { get; } = "1.0.0";
        public string StoreVersion { get; set; }
        public bool StoreOpened { get; set; }

        public LatestVersionImplementation() => StoreVersion = InstalledVersion;

        /// <summary>
        /// Compares against the settable StoreVersion instead of querying the app store as the
        /// plugin does.
        /// </summary>
        public Task<bool> IsUsingLatestVersion() =>
            Task.FromResult(System.Version.Parse(InstalledVersion) >= System.Version.Parse(StoreVersion));

        public Task OpenAppInStore()
        {
            StoreOpened = true;
            return Task.CompletedTask;
        }
    }

    public static class CrossLatestVersion
    {
        public static LatestVersionImplementation Current { get; } = new LatestVersionImplementation();
    }
}
