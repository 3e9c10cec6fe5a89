// Stand-in for Unity Transport (Unity.Networking.Transport and Unity.Networking.Transport.Relay):
// plain, one process, no network. Only what src/ calls. Drivers,
// connections, settings, end points and relay data hold state only (created, bound, listening,
// connected, disposed) and send nothing.
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;

namespace Unity.Networking.Transport
{
    /// <summary>Any IPv4 address, no port: holds nothing.</summary>
    public struct NetworkEndPoint { public static NetworkEndPoint AnyIpv4 => default; }

    /// <summary>Driver settings: holds the relay parameters it is given.</summary>
    public class NetworkSettings
    {
        internal RelayServerData relayServerData;
        internal int relayConnectionTimeMS;

        public NetworkSettings WithRelayParameters(ref RelayServerData serverData, int relayConnectionTimeMS)
        {
            relayServerData = serverData;
            this.relayConnectionTimeMS = relayConnectionTimeMS;
            return this;
        }
    }

    /// <summary>
    /// What ScheduleUpdate answers (the engine's job handle, which src/ never names): there is no
    /// job, so Complete returns at once.
    /// </summary>
    public struct JobHandle { public void Complete() { } }

    /// <summary>A driver: created by Create, then bound, listening; Dispose ends it. Answers 0 for success.</summary>
    public class NetworkDriver
    {
        internal NetworkSettings settings;
        internal bool listening;

        public bool IsCreated { get; private set; }
        public bool Bound { get; private set; }

        public static NetworkDriver Create(NetworkSettings settings) => new NetworkDriver { IsCreated = true, settings = settings };

        public int Bind(NetworkEndPoint endpoint)
        {
            Bound = IsCreated;
            return Bound ? 0 : -1;
        }

        public int Listen()
        {
            listening = Bound;
            return listening ? 0 : -1;
        }

        /// <summary>A new connection, marked connected (when this driver is created); nothing is sent.</summary>
        public NetworkConnection Connect() => new NetworkConnection(IsCreated);

        public int Disconnect(NetworkConnection connection)
        {
            if (connection == null || !connection.connected) { return -1; }
            connection.connected = false;
            return 0;
        }

        public JobHandle ScheduleUpdate() => default;

        public void Dispose()
        {
            IsCreated = false;
            Bound = false;
            listening = false;
        }
    }

    /// <summary>A connection: created by a driver's Connect; Disconnect marks it no longer connected.</summary>
    public class NetworkConnection
    {
        internal bool connected;

        public NetworkConnection() { }
        internal NetworkConnection(bool created) { IsCreated = connected = created; }

        public bool IsCreated { get; }

        public int Disconnect(NetworkDriver driver) => driver == null ? -1 : driver.Disconnect(this);
    }
}

namespace Unity.Networking.Transport.Relay
{
    /// <summary>The relay server's address and the allocation's bytes, taken from an allocation.</summary>
    public struct RelayServerData
    {
        internal string address;
        internal ushort port;
        internal byte[] allocationIdBytes;
        internal byte[] key;
        internal byte[] connectionData;
        internal byte[] hostConnectionData;
        internal string connectionType;

        public RelayServerData(Allocation allocation, string connectionType)
            : this(allocation.RelayServer, allocation.AllocationIdBytes, allocation.Key, allocation.ConnectionData, allocation.ConnectionData, connectionType) { }

        public RelayServerData(JoinAllocation allocation, string connectionType)
            : this(allocation.RelayServer, allocation.AllocationIdBytes, allocation.Key, allocation.ConnectionData, allocation.HostConnectionData, connectionType) { }

        private RelayServerData(RelayServer server, byte[] allocationIdBytes, byte[] key, byte[] connectionData, byte[] hostConnectionData, string connectionType)
        {
            address = server.IpV4;
            port = (ushort)server.Port;
            this.allocationIdBytes = allocationIdBytes;
            this.key = key;
            this.connectionData = connectionData;
            this.hostConnectionData = hostConnectionData;
            this.connectionType = connectionType;
        }
    }
}
