/*
 * Plain settable data holders for a daemon's reported state and the devices it lists, with
 * non-null defaults and two computed properties derived from the stored values.
 */
using System.Collections.Generic;

namespace SSHBridgeNetwork
{
    public class DeviceInfo
    {
        public string NodeKey { get; set; } = "";
        public string HostName { get; set; } = "";
        public string DnsName { get; set; } = "";
        public List<string> TailscaleIPs { get; set; } = new();
        public string Os { get; set; } = "";
        public bool Online { get; set; }

        /// <summary>
        /// Uses the first DNS label, so "box.example.ts.net" yields "box"; an empty DnsName or one
        /// without a dot falls back to HostName.
        /// </summary>
        public string DisplayName => (string.IsNullOrEmpty(DnsName) || !DnsName.Contains('.')) 
            ? HostName : DnsName.Split('.')[0];
    }

    public class DaemonStatus
    {
        public string State { get; set; } = "Stopped";
        public string IP { get; set; } = "";
        public string Hostname { get; set; } = "";
        public List<DeviceInfo> Devices { get; set; } = new();
        public bool SelfOnline { get; set; }
        public string Error { get; set; } = "";
        
        /// <summary>
        /// True only when State is exactly "Running" (case-sensitive) and SelfOnline is set; the
        /// "Stopped" default keeps it false.
        /// </summary>
        public bool IsConnected => State == "Running" && SelfOnline;
    }
}
