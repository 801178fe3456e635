/*
 * Network profile records exposing display-ready Title and Subtitle, plus a smaller details type
 * holding only address and hostname.
 */
namespace SSHBridgeNetwork
{
    public class NetworkProfile
    {
        public string Id { get; set; } = "";
        public string Tailnet { get; set; } = "";
        public string LoginName { get; set; } = "";
        public string IPAddress { get; set; } = "";
        public string Hostname { get; set; } = "";
        public bool IsCurrent { get; set; }

        /// <summary>
        /// Whitespace-only counts as missing, so a Hostname of "  " shows LoginName; Subtitle
        /// likewise falls back to Tailnet.
        /// </summary>
        public string Title =>
            string.IsNullOrWhiteSpace(Hostname) ? LoginName : Hostname;
        public string Subtitle =>
            string.IsNullOrWhiteSpace(IPAddress) ? Tailnet : IPAddress;
    }

    public class NetworkProfileDetails
    {
        public string IPAddress { get; set; } = "";
        public string Hostname { get; set; } = "";
    }
}
