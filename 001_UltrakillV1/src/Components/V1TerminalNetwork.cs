using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

// Networking for the weapon terminal (see V1WeaponTerminal): clients ask to use a terminal,
// the server alone keeps track of who holds it, and weapons are bought with gold. A buy names
// only the weapon; the server reads price and item from its own catalog.

namespace UltrakillV1.Components
{
    public static class V1TerminalNetwork
    {
        // an occupant that has not renewed its use for this many seconds loses the terminal
        public const float HeartbeatTimeout = 3f;

        public static void Init()
        {
            NetworkingAPI.RegisterMessageType<TerminalUse>();
            NetworkingAPI.RegisterMessageType<TerminalOccupant>();
            NetworkingAPI.RegisterMessageType<TerminalBuy>();
            NetworkingAPI.RegisterMessageType<TerminalBuyResult>();
            RoR2Application.onFixedUpdate += ServerFixedUpdate;
            // Terminal ids are only meaningful within one stage, so records from the previous
            // stage are dropped.
            Stage.onStageStartGlobal += _ => States.Clear();
        }

        // the server's record of who holds each terminal
        private static readonly Dictionary<int, ServerState> States = new Dictionary<int, ServerState>();

        private sealed class ServerState
        {
            public GameObject Occupant;
            public float LastHeartbeat;
        }

        // ------------------------------------------------------------------ client side

        // How far a using body can be from the terminal.
        public const float MaxUseDistance = 2.6f * 3f;

        private static float _nextCheck;

        private static GameObject Find(NetworkInstanceId id)
        {
            // An unknown or Invalid id yields null. ServerUse then returns early, and TryPurchase
            // refuses with "not at the screen".
            return id == NetworkInstanceId.Invalid ? null : Util.FindNetworkObject(id);
        }

        private static NetworkInstanceId IdOf(GameObject go)
        {
            var ni = go ? go.GetComponent<NetworkIdentity>() : null;
            return ni ? ni.netId : NetworkInstanceId.Invalid;
        }

        // ------------------------------------------------------------------ use

        // Called by a client when its body starts or stops using a terminal. On the host the
        // request is handled directly, elsewhere it is sent to the server.
        public static void RequestUse(V1WeaponTerminal terminal, CharacterBody body, bool use)
        {
            if (!terminal || !body)
                return;
            if (NetworkServer.active)
                ServerUse(terminal.Id, body.gameObject, use);
            else
                new TerminalUse
                {
                    Terminal = terminal.Id,
                    Body = IdOf(body.gameObject),
                    Use = use
                }.Send(NetworkDestination.Server);
        }

        // server only: the state change, the checks of the state change, the broadcast
        private static void ServerUse(int id, GameObject body, bool use)
        {
            if (!V1WeaponTerminal.Instances.TryGetValue(id, out var terminal) || !terminal || !body)
                return;
            // The entry is created even for a stop request. Such an entry has a null occupant and
            // is skipped by ServerFixedUpdate.
            if (!States.TryGetValue(id, out var state))
                States[id] = state = new ServerState();
            if (use)
            {
                // held by someone else: refused
                if (state.Occupant && state.Occupant != body)
                    return;
                // the body must be alive, able to use weapons and close to a landed terminal
                if (!CanUse(terminal, body))
                    return;
                // The occupant is broadcast only when it changes. A repeat request from the same
                // body only refreshes LastHeartbeat, so heartbeats cause no network traffic.
                bool fresh = state.Occupant != body;
                state.Occupant = body;
                state.LastHeartbeat = Time.time;
                if (fresh)
                    BroadcastOccupant(terminal, body);
                // a repeated use by the same occupant only renews it
            }
            else if (state.Occupant == body)
            {
                state.Occupant = null;
                BroadcastOccupant(terminal, null);
            }
        }

        private static bool CanUse(V1WeaponTerminal terminal, GameObject bodyObject)
        {
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return terminal.Landed
                && body
                && body.healthComponent
                && body.healthComponent.alive
                && body.GetComponent<V1WeaponManager>()
                && (body.corePosition - terminal.transform.position).sqrMagnitude <= MaxUseDistance * MaxUseDistance;
        }

        // server only, twice a second: an occupant that is gone, out of range, dead or has
        // stopped renewing its use loses the terminal
        private static void ServerFixedUpdate()
        {
            if (!NetworkServer.active || Time.time < _nextCheck || States.Count == 0)
                return;
            // With checks every 0.5 s and a 3 s timeout, a silent occupant is released between 3
            // and 3.5 s after its last renewal.
            _nextCheck = Time.time + 0.5f;
            // Only fields of the stored ServerState objects change inside this loop, never the
            // dictionary itself, so enumerating it stays valid.
            foreach (var pair in States)
            {
                var state = pair.Value;
                // The first test is Unity's null check, which is also true for a destroyed object;
                // the second is a plain reference check. An entry is skipped only when its
                // occupant was never set or was cleared. A destroyed occupant still falls through,
                // so it is released and the release is broadcast.
                if ((Object)state.Occupant == null && (object)state.Occupant == null)
                    continue;
                V1WeaponTerminal.Instances.TryGetValue(pair.Key, out var terminal);
                // A terminal missing from Instances leaves terminal null. Its occupant is then
                // released without a broadcast, because there is no terminal to update.
                var alive = terminal && state.Occupant && CanUse(terminal, state.Occupant)
                    && Time.time - state.LastHeartbeat <= HeartbeatTimeout;
                if (alive)
                    continue;
                state.Occupant = null;
                if (terminal)
                {
                    terminal.Log("user released (gone, away or silent)");
                    BroadcastOccupant(terminal, null);
                }
            }
        }

        // sets the terminal's occupant and tells the clients
        private static void BroadcastOccupant(V1WeaponTerminal terminal, GameObject body)
        {
            // The server sets Occupant itself, so TerminalOccupant.OnReceived skips the server. A
            // null body becomes NetworkInstanceId.Invalid, which clients read as nobody.
            terminal.Occupant = IdOf(body);
            terminal.Log("used by " + (body ? body.name : "nobody"));
            if (!V1Network.Alone)
                new TerminalOccupant { Terminal = terminal.Id, Body = terminal.Occupant }.Send(NetworkDestination.Clients);
        }

        // ------------------------------------------------------------------ purchasing

        // Called by the buyer's client to buy a weapon. On the host the purchase is handled
        // directly, elsewhere it is sent to the server.
        public static void RequestPurchase(V1WeaponTerminal terminal, CharacterBody body, V1WeaponManager.WeaponType weapon)
        {
            if (!terminal || !body)
                return;
            if (NetworkServer.active)
                ServerPurchase(terminal.Id, body.gameObject, weapon);
            else
                new TerminalBuy
                {
                    Terminal = terminal.Id,
                    Body = IdOf(body.gameObject),
                    Weapon = (byte)weapon
                }.Send(NetworkDestination.Server);
        }

        // server only: tries the purchase, logs it, reports the result locally and to the clients
        private static void ServerPurchase(int id, GameObject bodyObject, V1WeaponManager.WeaponType weapon)
        {
            if (!V1WeaponTerminal.Instances.TryGetValue(id, out var terminal) || !terminal)
                return;
            var done = TryPurchase(terminal, bodyObject, weapon, out var reason);
            terminal.Log($"purchase of {weapon} by {(bodyObject ? bodyObject.name : "?")}: {(done ? "done" : "refused, " + reason)}");
            // The host reports its result here. TerminalBuyResult.OnReceived therefore returns
            // early on the server so the result is not reported twice.
            terminal.OnPurchaseResult(bodyObject, weapon, done);
            if (!V1Network.Alone)
                new TerminalBuyResult
                {
                    Terminal = id,
                    Body = IdOf(bodyObject),
                    Weapon = (byte)weapon,
                    Success = done
                }.Send(NetworkDestination.Clients);
        }

        // server only: checks the purchase, then takes the gold and gives the weapon's item;
        // a refusal comes with a reason
        private static bool TryPurchase(V1WeaponTerminal terminal, GameObject bodyObject, V1WeaponManager.WeaponType weapon, out string reason)
        {
            reason = null;
            // The weapon arrives as an arbitrary byte cast to the enum, so any value 0–255 can
            // reach this point.
            if (!System.Enum.IsDefined(typeof(V1WeaponManager.WeaponType), weapon))
            {
                reason = "unknown weapon";
                return false;
            }
            if (!terminal.Landed)
            {
                reason = "not landed";
                return false;
            }
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            if (!body || !CanUse(terminal, bodyObject))
            {
                reason = "not at the screen";
                return false;
            }
            // Buying does not require holding the terminal. It is refused only while another body
            // holds it; a missing entry or an empty terminal allows it.
            if (States.TryGetValue(terminal.Id, out var state) && state.Occupant && state.Occupant != bodyObject)
            {
                reason = "someone else is using it";
                return false;
            }
            var master = body.master;
            var inventory = master ? master.inventory : null;
            var item = ModItems.ItemFor(weapon);
            if (!master || !inventory || !item || !V1TerminalCatalog.IsForSale(weapon))
            {
                reason = "not for sale";
                return false;
            }
            var manager = body.GetComponent<V1WeaponManager>();
            // Either a permanent item or an unlocked weapon counts as already owning it.
            if (inventory.GetItemCountPermanent(item) > 0 || (manager && manager.IsWeaponUnlocked(weapon)))
            {
                reason = "already owned";
                return false;
            }
            var price = V1TerminalCatalog.Price(weapon, terminal.PriceMultiplier);
            if (master.money < price)
            {
                reason = $"{master.money} < {price} gold";
                return false;
            }
            // The check above guarantees money >= price here, so the subtraction cannot go below
            // zero. The gold is taken only after every check has passed.
            master.money -= price;
            inventory.GiveItem(item.itemIndex, 1);
            return true;
        }

        // ------------------------------------------------------------------ the wire

        // client -> server: Body starts or stops (Use) using terminal N
        public class TerminalUse : INetMessage
        {
            public int Terminal;
            public NetworkInstanceId Body;
            public bool Use;

            public void Serialize(NetworkWriter writer)
            {
                // Write order must match the read order in Deserialize.
                writer.Write(Terminal);
                writer.Write(Body);
                writer.Write(Use);
            }

            public void Deserialize(NetworkReader reader)
            {
                Terminal = reader.ReadInt32();
                Body = reader.ReadNetworkId();
                Use = reader.ReadBoolean();
            }

            public void OnReceived()
            {
                if (NetworkServer.active)
                    ServerUse(Terminal, Find(Body), Use);
            }
        }

        // server -> clients: who uses terminal N now (NetworkInstanceId.Invalid: nobody)
        public class TerminalOccupant : INetMessage
        {
            public int Terminal;
            public NetworkInstanceId Body;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Terminal);
                writer.Write(Body);
            }

            public void Deserialize(NetworkReader reader)
            {
                Terminal = reader.ReadInt32();
                Body = reader.ReadNetworkId();
            }

            public void OnReceived()
            {
                if (NetworkServer.active)
                    return; // the host has already set it
                if (V1WeaponTerminal.Instances.TryGetValue(Terminal, out var terminal) && terminal)
                    terminal.Occupant = Body;
            }
        }

        // client -> server: 'buy Weapon at terminal N for Body'
        public class TerminalBuy : INetMessage
        {
            public int Terminal;
            public NetworkInstanceId Body;
            public byte Weapon;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Terminal);
                writer.Write(Body);
                writer.Write(Weapon);
            }

            public void Deserialize(NetworkReader reader)
            {
                Terminal = reader.ReadInt32();
                Body = reader.ReadNetworkId();
                Weapon = reader.ReadByte();
            }

            public void OnReceived()
            {
                if (NetworkServer.active)
                    ServerPurchase(Terminal, Find(Body), (V1WeaponManager.WeaponType)Weapon);
            }
        }

        // server -> clients: how the buy at terminal N for Body went
        public class TerminalBuyResult : INetMessage
        {
            public int Terminal;
            public NetworkInstanceId Body;
            public byte Weapon;
            public bool Success;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Terminal);
                writer.Write(Body);
                writer.Write(Weapon);
                writer.Write(Success);
            }

            public void Deserialize(NetworkReader reader)
            {
                Terminal = reader.ReadInt32();
                Body = reader.ReadNetworkId();
                Weapon = reader.ReadByte();
                Success = reader.ReadBoolean();
            }

            public void OnReceived()
            {
                if (NetworkServer.active)
                    return; // the host has already reported its own result
                if (V1WeaponTerminal.Instances.TryGetValue(Terminal, out var terminal) && terminal)
                    terminal.OnPurchaseResult(Find(Body), (V1WeaponManager.WeaponType)Weapon, Success);
            }
        }
    }
}
