// Stand-in for Unity Gaming Services (Unity.Services.Core, Unity.Services.Authentication,
// Unity.Services.Lobbies, Unity.Services.Lobbies.Models, Unity.Services.Relay and
// Unity.Services.Relay.Models): plain, one process, no network. Only what src/
// calls. Lobbies and relay allocations live in memory for the run; every call answers a
// completed task, and a refused or unknown request answers null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public class InitializationOptions { }

    public enum ServicesInitializationState { Uninitialized, Initialized }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync(InitializationOptions options)
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        /// <summary>Null until signed in; then one new id for the rest of the run.</summary>
        public string PlayerId { get; private set; }
        public bool IsSignedIn => PlayerId != null;

        public Task SignInAnonymouslyAsync()
        {
            PlayerId ??= Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public bool IsPrivate { get; set; }
        public string Password { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class JoinLobbyByIdOptions { public string Password { get; set; } }

    public class QueryLobbiesOptions
    {
        public int Count { get; set; }
        public List<QueryFilter> Filters { get; set; }
        public List<QueryOrder> Order { get; set; }
    }

    public class UpdateLobbyOptions { public Dictionary<string, DataObject> Data { get; set; } }

    public class UpdatePlayerOptions { public Dictionary<string, PlayerDataObject> Data { get; set; } }

    /// <summary>
    /// The lobbies of the run, in memory. The caller is the signed-in player
    /// (AuthenticationService.Instance.PlayerId). Each answer is a copy, as a fetched lobby would be,
    /// so changing it changes nothing here.
    /// </summary>
    public class LobbyService
    {
        public static LobbyService Instance { get; } = new LobbyService();

        private readonly List<Lobby> lobbies = new List<Lobby>();

        private static string Caller => AuthenticationService.Instance.PlayerId;

        private Lobby Find(string lobbyId) => lobbies.FirstOrDefault(l => l.Id == lobbyId);

        /// <summary>The caller is the host and first player; a password makes HasPassword true.</summary>
        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                HostId = Caller,
                password = string.IsNullOrEmpty(options?.Password) ? null : options.Password,
                Data = options?.Data == null ? new Dictionary<string, DataObject>() : new Dictionary<string, DataObject>(options.Data),
                Players = new List<Player> { new Player { Id = Caller } },
            };
            lobbies.Add(lobby);
            return Task.FromResult(lobby.Copy());
        }

        /// <summary>
        /// Filters on name (EQ or CONTAINS, ignoring case), orders by name as the first order asks
        /// (else in the order made), answers at most Count.
        /// </summary>
        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options)
        {
            List<QueryFilter> filters = options.Filters ?? new List<QueryFilter>();
            IEnumerable<Lobby> found = lobbies.Where(l => filters.All(f => f.Matches(l)));
            QueryOrder order = options.Order?.FirstOrDefault();
            if (order != null)
            {
                found = order.ascending ? found.OrderBy(l => l.Name, StringComparer.OrdinalIgnoreCase) : found.OrderByDescending(l => l.Name, StringComparer.OrdinalIgnoreCase);
            }
            if (options.Count > 0)
            {
                found = found.Take(options.Count);
            }
            return Task.FromResult(new QueryResponse { Results = found.Select(l => l.Copy()).ToList() });
        }

        /// <summary>
        /// Refused (null) when the id is unknown, the password is wrong (the lobby has one and it is
        /// not given) or the lobby is full; else the caller is added as a player.
        /// </summary>
        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options)
        {
            Lobby lobby = Find(lobbyId);
            if (lobby == null || (lobby.HasPassword && options?.Password != lobby.password) || lobby.Players.Count >= lobby.MaxPlayers)
            {
                return Task.FromResult<Lobby>(null);
            }
            lobby.Players.Add(new Player { Id = Caller });
            return Task.FromResult(lobby.Copy());
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Task.FromResult(Find(lobbyId)?.Copy());

        /// <summary>Sets the given data entries on the lobby.</summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            Lobby lobby = Find(lobbyId);
            if (lobby != null && options?.Data != null)
            {
                foreach (KeyValuePair<string, DataObject> entry in options.Data)
                {
                    lobby.Data[entry.Key] = entry.Value;
                }
            }
            return Task.FromResult(lobby?.Copy());
        }

        /// <summary>
        /// Sets the given data entries on the player with that id (one process has one signed-in
        /// id, so when it is in the lobby twice the latest entry is the one meant).
        /// </summary>
        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            Lobby lobby = Find(lobbyId);
            Player player = lobby?.Players.LastOrDefault(p => p.Id == playerId);
            if (player != null && options?.Data != null)
            {
                foreach (KeyValuePair<string, PlayerDataObject> entry in options.Data)
                {
                    player.Data[entry.Key] = entry.Value;
                }
            }
            return Task.FromResult(lobby?.Copy());
        }

        /// <summary>Removes the player with that id (the latest entry, as for UpdatePlayerAsync).</summary>
        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            Lobby lobby = Find(lobbyId);
            Player player = lobby?.Players.LastOrDefault(p => p.Id == playerId);
            if (player != null)
            {
                lobby.Players.Remove(player);
            }
            return Task.CompletedTask;
        }

        public Task DeleteLobbyAsync(string lobbyId)
        {
            lobbies.RemoveAll(l => l.Id == lobbyId);
            return Task.CompletedTask;
        }

        /// <summary>Lobbies never expire here, so a heartbeat has nothing to keep alive.</summary>
        public Task SendHeartbeatPingAsync(string lobbyId) => Task.CompletedTask;
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        internal string password;

        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string HostId { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool HasPassword => password != null;
        public List<Player> Players { get; internal set; }
        public Dictionary<string, DataObject> Data { get; internal set; }

        internal Lobby Copy() => new Lobby
        {
            password = password,
            Id = Id,
            Name = Name,
            HostId = HostId,
            MaxPlayers = MaxPlayers,
            Players = Players.Select(p => new Player { Id = p.Id, Data = new Dictionary<string, PlayerDataObject>(p.Data) }).ToList(),
            Data = new Dictionary<string, DataObject>(Data),
        };
    }

    public class Player
    {
        public string Id { get; internal set; }
        public Dictionary<string, PlayerDataObject> Data { get; internal set; } = new Dictionary<string, PlayerDataObject>();
    }

    /// <summary>A lobby data entry; the visibility is not enforced (one process has one player).</summary>
    public class DataObject
    {
        public enum VisibilityOptions { Public, Member }
        public DataObject(VisibilityOptions visibility, string value) { Value = value; }
        public string Value { get; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions { Member }
        public PlayerDataObject(VisibilityOptions visibility, string value) { Value = value; }
        public string Value { get; }
    }

    public class QueryFilter
    {
        public enum FieldOptions { Name }

        public enum OpOptions { EQ, CONTAINS }

        internal readonly FieldOptions field;
        internal readonly string value;
        internal readonly OpOptions op;

        public QueryFilter(FieldOptions field, string value, OpOptions op) { this.field = field; this.value = value; this.op = op; }

        /// <summary>The name equals, or contains, the value, ignoring case.</summary>
        internal bool Matches(Lobby lobby)
        {
            string name = lobby.Name ?? "";
            return op == OpOptions.EQ
                ? string.Equals(name, value, StringComparison.OrdinalIgnoreCase)
                : name.IndexOf(value ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>An order on a field, A to Z when ascending; the only field is the name.</summary>
    public class QueryOrder
    {
        public enum FieldOptions { Name }
        internal readonly bool ascending;
        internal readonly FieldOptions field;
        public QueryOrder(bool ascending, FieldOptions field) { this.ascending = ascending; this.field = field; }
    }

    public class QueryResponse { public List<Lobby> Results { get; internal set; } }
}

namespace Unity.Services.Relay
{
    /// <summary>Relay allocations of the run, in memory; the relay server is 127.0.0.1.</summary>
    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();

        private readonly List<Allocation> allocations = new List<Allocation>();
        private int nextPort = 7777;

        private static byte[] NewBytes() => Guid.NewGuid().ToByteArray();

        /// <summary>A new allocation: new id, bytes, and the server 127.0.0.1 on a port of its own.</summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            Guid id = Guid.NewGuid();
            var allocation = new Allocation
            {
                AllocationId = id, AllocationIdBytes = id.ToByteArray(), Key = NewBytes(), ConnectionData = NewBytes(),
                RelayServer = new RelayServer { IpV4 = "127.0.0.1", Port = nextPort++ },
            };
            allocations.Add(allocation);
            return Task.FromResult(allocation);
        }

        /// <summary>The allocation's join code (the same one when asked again); null for an unknown allocation.</summary>
        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            Allocation allocation = allocations.FirstOrDefault(a => a.AllocationId == allocationId);
            while (allocation != null && (allocation.joinCode == null || allocations.Any(a => a != allocation && a.joinCode == allocation.joinCode)))
            {
                allocation.joinCode = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            }
            return Task.FromResult(allocation?.joinCode);
        }

        /// <summary>The joining side of the allocation with that code; null for an unknown code.</summary>
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            Allocation allocation = allocations.FirstOrDefault(a => a.joinCode != null && a.joinCode == joinCode);
            return Task.FromResult(allocation == null ? null : new JoinAllocation
            {
                AllocationIdBytes = allocation.AllocationIdBytes, Key = allocation.Key, ConnectionData = NewBytes(),
                HostConnectionData = allocation.ConnectionData, RelayServer = allocation.RelayServer,
            });
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class RelayServer
    {
        public string IpV4 { get; internal set; }
        public int Port { get; internal set; }
    }

    public class Allocation
    {
        internal string joinCode;
        public Guid AllocationId { get; internal set; }
        public byte[] AllocationIdBytes { get; internal set; }
        public byte[] Key { get; internal set; }
        public byte[] ConnectionData { get; internal set; }
        public RelayServer RelayServer { get; internal set; }
    }

    public class JoinAllocation
    {
        public byte[] AllocationIdBytes { get; internal set; }
        public byte[] Key { get; internal set; }
        public byte[] ConnectionData { get; internal set; }
        public byte[] HostConnectionData { get; internal set; }
        public RelayServer RelayServer { get; internal set; }
    }
}
