/*
 * Carries V1 multiplayer state as R2API messages: each V1 body's movement flags and held weapon,
 * the spawn and later events of projectiles that other machines mirror, orders to charge back a
 * coin on its owner's machine, and parry results. A client sends to the server, and the server
 * sends to clients. For the movement and mirror messages, the server re-sends a client's message
 * once, guarded by the Relayed flag. Receivers look objects up by netId and skip work for bodies
 * this machine controls, since those already act locally. Init must run before any message is
 * sent.
 */
using UltrakillV1.Components;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Modules
{
    // Network traffic between V1 bodies: movement state, mirrored projectiles and their events, coin
    // chargebacks and parry feedback. The body side of the traffic lives in V1MovementController and
    // V1WeaponManager.
    public static class V1Network
    {
        /// <summary>
        /// The counter behind NextId, shared by every caller on this machine. It starts at 0 and is
        /// pre-incremented, so the first id is 1 and 0 never comes out, which MirrorEventFor treats
        /// as no id. Ids are only unique per machine, so receivers match on owner plus id.
        /// </summary>
        private static int _nextId;

        // The id that names a mirrored thing on both sides. It travels with the owner's netId.
        public static int NextId() => ++_nextId;

        /// <summary>
        /// Sent as a byte in MirrorSpawn.Kind and cast back on arrival, so both sides need the same
        /// member order.
        /// </summary>
        public enum MirrorKind : byte
        {
            Coin,
            Nail,
            NailHeated,
            Magnet,
            Saw,
            SawOverheat,
            SawHeated,
            Pellet,
            PelletBoosted,
            Rocket,
            Cannonball,
        }

        // What happened to a mirrored projectile.
        public enum MirrorEventType : byte
        {
            Remove,
            Stop,
            Stick,
            Break,
            Redirect,
        }

        public static void Init()
        {
            NetworkingAPI.RegisterMessageType<MovementState>();
            NetworkingAPI.RegisterMessageType<MirrorSpawn>();
            NetworkingAPI.RegisterMessageType<MirrorEvent>();
            NetworkingAPI.RegisterMessageType<ChargebackOrder>();
            NetworkingAPI.RegisterMessageType<ParryFeedback>();
        }

        // True when at most one player is in the session.
        public static bool Alone => NetworkUser.readOnlyInstancesList.Count <= 1;

        private static bool NetworkRunning => NetworkServer.active || NetworkClient.active;

        /// <summary>
        /// Returns false, with Invalid as the id, when the owner is null or has no NetworkIdentity;
        /// callers bail out then.
        /// </summary>
        private static bool TryGetNetId(GameObject owner, out NetworkInstanceId id)
        {
            NetworkIdentity identity = owner ? owner.GetComponent<NetworkIdentity>() : null;
            id = identity ? identity.netId : NetworkInstanceId.Invalid;
            return identity;
        }

        // The server sends to clients, a client sends to the server. The server relays a client's
        // message to the other clients once; Relayed marks a message that already went out.
        private static void Broadcast(INetMessage message)
        {
            if (NetworkServer.active) message.Send(NetworkDestination.Clients);
            else message.Send(NetworkDestination.Server);
        }

        /// <summary>
        /// Only the server relays, and only MovementState, MirrorSpawn and MirrorEvent. A message
        /// whose Relayed is already set, including one the server created itself, is not sent
        /// again, so each relayed message goes out to clients a single time.
        /// </summary>
        private static void Relay(INetMessage message)
        {
            if (!NetworkServer.active) return;

            switch (message)
            {
                case MovementState state when !state.Relayed:
                    state.Relayed = true;
                    state.Send(NetworkDestination.Clients);
                    break;
                case MirrorSpawn spawn when !spawn.Relayed:
                    spawn.Relayed = true;
                    spawn.Send(NetworkDestination.Clients);
                    break;
                case MirrorEvent mirrorEvent when !mirrorEvent.Relayed:
                    mirrorEvent.Relayed = true;
                    mirrorEvent.Send(NetworkDestination.Clients);
                    break;
            }
        }

        private static GameObject Find(NetworkInstanceId id) => Util.FindNetworkObject(id);

        // True when this machine has authority over the body.
        private static bool IsOwnBody(GameObject body) => body && Util.HasEffectiveAuthority(body);

        // Sliding, slamming and dashing flags, the held weapon and the slide direction in one message.
        public static void SendMovementState(GameObject body, bool sliding, bool slamming, bool dashing,
                                             V1WeaponManager.WeaponType weapon, Vector3 slideDirection)
        {
            // Does nothing quietly when no network is running or the body has no NetworkIdentity.
            if (!NetworkRunning || !TryGetNetId(body, out NetworkInstanceId id)) return;

            // Flags pack sliding as 1, slamming as 2 and dashing as 4, so sliding while dashing
            // gives 5. MovementState.OnReceived unpacks them with the same masks.
            var message = new MovementState
            {
                Body = id,
                Flags = (byte)((sliding ? 1 : 0) | (slamming ? 2 : 0) | (dashing ? 4 : 0)),
                Weapon = (byte)weapon,
                SlideDirection = slideDirection,
            };

            // The server marks its own message as relayed and sends nothing when alone. A client
            // always sends to the server, which applies the message and relays it.
            if (NetworkServer.active) { message.Relayed = true; if (!Alone) message.Send(NetworkDestination.Clients); }
            else message.Send(NetworkDestination.Server);
        }

        // Announces a new projectile, with where it is and how it moves, so the other machines mirror it.
        public static void SpawnMirror(GameObject owner, int id, MirrorKind kind, Vector3 position, Vector3 velocity)
        {
            // Skipped when alone, since no other machine would mirror the projectile.
            if (!NetworkRunning || Alone || !TryGetNetId(owner, out NetworkInstanceId ownerId)) return;

            // Relayed is set on the server so a spawn the server created is not relayed a second
            // time. A client's message arrives unrelayed, and the server forwards it.
            Broadcast(new MirrorSpawn
            {
                Relayed = NetworkServer.active,
                Owner = ownerId,
                Id = id,
                Kind = (byte)kind,
                Position = position,
                Velocity = velocity,
            });
        }

        // A later event of a mirrored projectile — a stop, a stick, a break — named by its owner and id.
        public static void MirrorEventFor(GameObject owner, int id, MirrorEventType type, Vector3 position,
                                          Vector3 velocity = default)
        {
            // An id of 0 means the projectile was never given a mirror id by NextId, so there is
            // nothing to name.
            if (id == 0 || !NetworkRunning || Alone || !TryGetNetId(owner, out NetworkInstanceId ownerId)) return;

            Broadcast(new MirrorEvent
            {
                Relayed = NetworkServer.active,
                Owner = ownerId,
                Id = id,
                Type = (byte)type,
                Position = position,
                Velocity = velocity,
            });
        }

        // A mirrored coin was shot here. The coin's owner is ordered to charge back its own copy of it.
        public static void OrderChargeback(V1RemoteProjectile coin, GameObject shooter, float damage)
        {
            // Needs the coin's owner to exist here and the shooter to be networked. The local
            // mirror is marked as shot before the order is sent.
            if (!Find(coin.Owner) || !TryGetNetId(shooter, out NetworkInstanceId shooterId)) return;

            coin.MarkShot();
            // Sent to clients; each one checks in ChargebackOrder.OnReceived whether it owns the
            // coin.
            new ChargebackOrder
            {
                Owner = coin.Owner,
                Id = coin.Id,
                Shooter = shooterId,
                Damage = damage,
            }.Send(NetworkDestination.Clients);
        }

        public static void SendParryFeedback(GameObject owner, bool parried)
        {
            if (!TryGetNetId(owner, out NetworkInstanceId id)) return;
            // Goes to every client; ParryFeedback.OnReceived keeps it only on the owning client
            // that is not the server.
            new ParryFeedback { Owner = id, Parried = parried }.Send(NetworkDestination.Clients);
        }

        public class MovementState : INetMessage
        {
            public bool Relayed;
            public NetworkInstanceId Body;
            public byte Flags;
            public byte Weapon;
            public Vector3 SlideDirection;

            /// <summary>
            /// The field order here must match Deserialize exactly, as in every message below.
            /// </summary>
            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Relayed);
                writer.Write(Body);
                writer.Write(Flags);
                writer.Write(Weapon);
                writer.Write(SlideDirection);
            }

            public void Deserialize(NetworkReader reader)
            {
                Relayed = reader.ReadBoolean();
                Body = reader.ReadNetworkId();
                Flags = reader.ReadByte();
                Weapon = reader.ReadByte();
                SlideDirection = reader.ReadVector3();
            }

            public void OnReceived()
            {
                // State is applied only to bodies this machine does not control, because the
                // owner's own movement is already authoritative.
                GameObject body = Find(Body);
                if (body && !IsOwnBody(body))
                {
                    var controller = body.GetComponent<V1MovementController>();
                    if (controller)
                        controller.ApplyRemoteState((Flags & 1) != 0, (Flags & 2) != 0, (Flags & 4) != 0,
                            SlideDirection);

                    var weapons = body.GetComponent<V1WeaponManager>();
                    if (weapons) weapons.SetRemoteWeapon((V1WeaponManager.WeaponType)Weapon);
                }

                // Relay runs even when the body is not found here, so other clients still receive
                // the state.
                Relay(this);
            }
        }

        public class MirrorSpawn : INetMessage
        {
            public bool Relayed;
            public NetworkInstanceId Owner;
            public int Id;
            public byte Kind;
            public Vector3 Position;
            public Vector3 Velocity;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Relayed);
                writer.Write(Owner);
                writer.Write(Id);
                writer.Write(Kind);
                writer.Write(Position);
                writer.Write(Velocity);
            }

            public void Deserialize(NetworkReader reader)
            {
                Relayed = reader.ReadBoolean();
                Owner = reader.ReadNetworkId();
                Id = reader.ReadInt32();
                Kind = reader.ReadByte();
                Position = reader.ReadVector3();
                Velocity = reader.ReadVector3();
            }

            public void OnReceived()
            {
                // The owner's machine already has the real projectile, so it neither spawns a
                // mirror nor relays. An owner object that cannot be found does not count as own,
                // so the mirror still spawns.
                if (IsOwnBody(Find(Owner))) return;

                V1RemoteProjectile.Spawn(Owner, Id, (MirrorKind)Kind, Position, Velocity);
                Relay(this);
            }
        }

        public class MirrorEvent : INetMessage
        {
            public bool Relayed;
            public NetworkInstanceId Owner;
            public int Id;
            public byte Type;
            public Vector3 Position;
            public Vector3 Velocity;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Relayed);
                writer.Write(Owner);
                writer.Write(Id);
                writer.Write(Type);
                writer.Write(Position);
                writer.Write(Velocity);
            }

            public void Deserialize(NetworkReader reader)
            {
                Relayed = reader.ReadBoolean();
                Owner = reader.ReadNetworkId();
                Id = reader.ReadInt32();
                Type = reader.ReadByte();
                Position = reader.ReadVector3();
                Velocity = reader.ReadVector3();
            }

            public void OnReceived()
            {
                if (IsOwnBody(Find(Owner))) return;

                // Events are matched by owner netId and id, the same pair MirrorSpawn used.
                V1RemoteProjectile.HandleEvent(Owner, Id, (MirrorEventType)Type, Position, Velocity);
                Relay(this);
            }
        }

        // Handled on the machine that owns the coin: the coin with the matching mirror id is charged back
        // against the shooter with the given damage.
        public class ChargebackOrder : INetMessage
        {
            public NetworkInstanceId Owner;
            public int Id;
            public NetworkInstanceId Shooter;
            public float Damage;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Owner);
                writer.Write(Id);
                writer.Write(Shooter);
                writer.Write(Damage);
            }

            public void Deserialize(NetworkReader reader)
            {
                Owner = reader.ReadNetworkId();
                Id = reader.ReadInt32();
                Shooter = reader.ReadNetworkId();
                Damage = reader.ReadSingle();
            }

            public void OnReceived()
            {
                // Only the machine controlling the owner body acts.
                if (!IsOwnBody(Find(Owner))) return;

                // The first live coin with the matching mirror id is charged back, then the search
                // stops; with no match, nothing happens. A shooter that cannot be found here is
                // passed as null.
                foreach (CoinController coin in CoinController.ActiveCoins)
                {
                    if (!coin || coin.MirrorId != Id) continue;
                    coin.Chargeback(Find(Shooter), Damage);
                    return;
                }
            }
        }

        // Tells the owning client whether its parry landed; clients only.
        public class ParryFeedback : INetMessage
        {
            public NetworkInstanceId Owner;
            public bool Parried;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Owner);
                writer.Write(Parried);
            }

            public void Deserialize(NetworkReader reader)
            {
                Owner = reader.ReadNetworkId();
                Parried = reader.ReadBoolean();
            }

            public void OnReceived()
            {
                // Ignored on the server, including a host, so only remote owning clients play the
                // feedback.
                if (NetworkServer.active) return;

                GameObject body = Find(Owner);
                if (!IsOwnBody(body)) return;

                ParryZone.PlayOwnerFeedback(body, Parried, true);
            }
        }
    }
}
