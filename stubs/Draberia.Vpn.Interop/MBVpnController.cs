// Stand-in for the VPN controller of the VPN service's COM interop. Plain in-memory: settings are
// held in fields, the server list is read from servers.json, and connecting or disconnecting
// passes through the connecting or disconnecting state and raises the state event from another
// thread, as the service does. No tunnel is made.
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Draberia.Vpn.Interop
{
    public delegate void ConnectionStateChangedHandler(_MBVpnConnectionState newState, _MBVpnStatusCode statusCode);

    public delegate void KillSwitchStatusChangedHandler(bool newVal);

    public interface MBVpnController
    {
        bool AllowLocalTraffic { get; set; }
    }

    public interface IMBVpnControllerV5
    {
        /// <summary>
        /// The rules as JSON: {"rules":[{"action":..,"target":..,"type":..}]}.
        /// </summary>
        string GetConnectionRules();

        void SetConnectionRules(string jsonRules);
    }

    public class MBVpnControllerClass : MBVpnController, IMBVpnControllerV5
    {
        private const int TransitionMilliseconds = 300;
        private readonly object _lock = new object();
        private _MBVpnConnectionState _state = _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTED;
        private _MBVpnConnectionMode _connectionMode = _MBVpnConnectionMode.MBVpnConnectionMode_SingleHop;
        private _MBVpnDriverType _driverType = _MBVpnDriverType.MBVpnDriverType_MBtun;
        private string _connectionRules = "{\"rules\":[]}";
        private bool _killSwitchEnabled;

        public event ConnectionStateChangedHandler ConnectionStateChanged;

        public event KillSwitchStatusChangedHandler KillSwitchStatusChanged;

        public bool AllowLocalTraffic { get; set; } = true;

        public bool AutoConnect { get; set; }

        public bool AutoConnectInsecureNetworks { get; set; }

        public string DNSServerOverride { get; set; } = string.Empty;

        public string ExitServerId { get; set; }

        public string EntryServerId { get; set; }

        public bool KillSwitchEnabled
        {
            get => _killSwitchEnabled;
            set
            {
                _killSwitchEnabled = value;
                KillSwitchStatusChanged?.Invoke(value);
            }
        }

        public _MBVpnConnectionState GetConnectionState()
        {
            lock (_lock)
            {
                return _state;
            }
        }

        public void Connect()
        {
            Move(_MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTED,
                _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTING,
                _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED);
        }

        public void Disconnect()
        {
            Move(_MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED,
                _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTING,
                _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTED);
        }

        /// <summary>
        /// The servers of servers.json as a JSON array of id, country, city, latitude, longitude,
        /// multiHop and ip; the first two letters of an id are its country's id.
        /// </summary>
        public string GetServerList()
        {
            using (var stream = typeof(MBVpnControllerClass).Assembly.GetManifestResourceStream("Draberia.Vpn.Interop.servers.json"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// While connected, the exit server's address; otherwise this machine's own address.
        /// </summary>
        public string GetIpAddress()
        {
            if (GetConnectionState() == _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED)
            {
                var servers = JArray.Parse(GetServerList());
                var server = servers.FirstOrDefault(s => (string)s["id"] == ExitServerId) ?? servers.First();
                return (string)server["ip"];
            }

            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
        }

        public _MBVpnConnectionMode GetConnectionMode() => _connectionMode;

        public void SetConnectionMode(_MBVpnConnectionMode connectionMode) => _connectionMode = connectionMode;

        public _MBVpnDriverType GetDriverConfiguration() => _driverType;

        public void SetDriverConfiguration(_MBVpnDriverType driverType) => _driverType = driverType;

        public bool IsDriverAvailable(_MBVpnDriverType driverType) => true;

        public string GetConnectionRules() => _connectionRules;

        public void SetConnectionRules(string jsonRules) => _connectionRules = jsonRules;

        private void Move(_MBVpnConnectionState from, _MBVpnConnectionState through, _MBVpnConnectionState to)
        {
            lock (_lock)
            {
                if (_state != from)
                    return;
                _state = through;
            }

            Task.Run(() =>
            {
                ConnectionStateChanged?.Invoke(through, _MBVpnStatusCode.MBVPN_STATUS_OK);
                Thread.Sleep(TransitionMilliseconds);
                lock (_lock)
                {
                    _state = to;
                }
                ConnectionStateChanged?.Invoke(to, _MBVpnStatusCode.MBVPN_STATUS_OK);
            });
        }
    }
}
