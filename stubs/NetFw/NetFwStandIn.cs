// Plain stand-in for the Windows Firewall COM objects (HNetCfg.*) that ControlerFirewall creates: Mono has no COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NetFwTypeLib
{
    /// <summary>
    /// Type lookup for ControlerFirewall: the COM classes on Windows, the stand-in classes below elsewhere.
    /// </summary>
    public static class FirewallCom
    {
        private static readonly Dictionary<string, Type> Substitutos = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "{304CE942-6E39-40D8-943A-B913C40C9CD4}", typeof(NetFwMgr) },
            { "HNetCfg.FwAuthorizedApplication", typeof(NetFwAuthorizedApplication) },
            { "HNetCfg.FWOpenPort", typeof(NetFwOpenPort) },
            { "HNetCfg.FwPolicy2", typeof(NetFwPolicy2) }
        };

        private static bool Windows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        public static Type GetTypeFromCLSID(Guid clsid)
        {
            return Windows ? Type.GetTypeFromCLSID(clsid) : Substitutos["{" + clsid.ToString().ToUpperInvariant() + "}"];
        }

        public static Type GetTypeFromProgID(string progID)
        {
            // Off Windows an unknown ProgID throws KeyNotFoundException here, whereas
            // Type.GetTypeFromProgID gives null.
            return Windows ? Type.GetTypeFromProgID(progID) : Substitutos[progID];
        }
    }

    /// <summary>
    /// The firewall of this process: on, with the rules that the calls below add.
    /// </summary>
    public class NetFwMgr : INetFwMgr, INetFwPolicy, INetFwProfile
    {
        private static bool firewallEnabled = true, exceptionsNotAllowed = true;
        internal static readonly List<INetFwRule> Regras = new List<INetFwRule>();

        public INetFwPolicy LocalPolicy { get { return this; } }
        public INetFwProfile CurrentProfile { get { return this; } }
        public bool FirewallEnabled { get { return firewallEnabled; } set { firewallEnabled = value; } }
        public bool ExceptionsNotAllowed { get { return exceptionsNotAllowed; } set { exceptionsNotAllowed = value; } }
        public INetFwOpenPorts GloballyOpenPorts { get { return new NetFwLista(); } }
        public INetFwAuthorizedApplications AuthorizedApplications { get { return new NetFwLista(); } }
    }

    public class NetFwLista : INetFwAuthorizedApplications, INetFwOpenPorts, INetFwRules
    {
        /// <summary>
        /// Both Add methods put a rule holding only the name into one shared list, so every
        /// collection here lists every name added, unlike the Windows Firewall, which keeps
        /// applications, ports and rules apart.
        /// </summary>
        public void Add(INetFwAuthorizedApplication app) { lock (NetFwMgr.Regras) NetFwMgr.Regras.Add(new NetFwRule { Name = app.Name }); }
        public void Add(INetFwOpenPort port) { lock (NetFwMgr.Regras) NetFwMgr.Regras.Add(new NetFwRule { Name = port.Name }); }
        public IEnumerator GetEnumerator() { lock (NetFwMgr.Regras) return NetFwMgr.Regras.ToList().GetEnumerator(); }
    }

    public class NetFwRule : INetFwRule
    {
        public string Name { get; set; }
    }

    public class NetFwAuthorizedApplication : INetFwAuthorizedApplication
    {
        public string Name { get; set; }
        public string ProcessImageFileName { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
        public bool Enabled { get; set; }
    }

    public class NetFwOpenPort : INetFwOpenPort
    {
        public string Name { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
        public NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        public int Port { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
    }

    public class NetFwPolicy2 : INetFwPolicy2
    {
        public int CurrentProfileTypes { get { return 2; } }
        public INetFwRules Rules { get { return new NetFwLista(); } }
    }
}
