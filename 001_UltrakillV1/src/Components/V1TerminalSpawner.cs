/*
 * Spawns weapon terminals near charged teleporters on the server and replicates them to clients.
 * Init hooks teleporter charging, scene loads and stage starts. A charge must pass the config
 * switch, a once-per-teleporter check, a check that some player's body prefab carries
 * V1WeaponManager, a random roll and a placement search. Only then is a Spawned record stored,
 * built locally by Apply and broadcast by Send. The Terminals list is the shared state: Validate
 * reads it to space terminals apart, ResendAll replays it to players who load in later, and stage
 * start empties it. On clients, TerminalSpawn.OnReceived builds the terminal from the message.
 */
using System;
using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Navigation;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Every teleporter charge can offer a V1 weapon terminal.
    /// The server rolls, picks a spot, spawns it, and sends it to the clients.
    ///
    /// Players who finish loading a scene get the current terminals again via
    /// NetworkUser.onNetworkUserLoadedSceneServer.
    /// </summary>
    public static class V1TerminalSpawner
    {
        public static void Init()
        {
            // Registration has to happen before any TerminalSpawn is sent or received, which is
            // why it sits in Init ahead of the hooks.
            NetworkingAPI.RegisterMessageType<TerminalSpawn>();
            TeleporterInteraction.onTeleporterChargedGlobal += OnTeleporterCharged;
            // The lambda ignores which user loaded, so each time anyone finishes loading, every
            // client receives the whole stored list again.
            NetworkUser.onNetworkUserLoadedSceneServer += _ => ResendAll();
            // Clearing per stage stops spacing checks and the served set from carrying over to a
            // new stage. _nextId is not reset, so ids keep rising across stages.
            Stage.onStageStartGlobal += _ =>
            {
                Terminals.Clear();
                ServedTeleporters.Clear();
                V1WeaponTerminal.Instances.Clear();
            };
        }

        static void Log(string message)
        {
            if (ModConfig.TerminalDebugLog.Value) Debug.Log("[UltrakillV1] Terminal spawn: " + message);
        }

        /// <summary>
        /// The server-side record of one terminal holds exactly the fields TerminalSpawn carries,
        /// so the local Create and every later resend use identical values.
        /// </summary>
        sealed class Spawned
        {
            public int Id;
            public Vector3 Position;
            public float Yaw;
            public float SpawnTime;
            public float PriceMultiplier;
        }

        static readonly List<Spawned> Terminals = new List<Spawned>();
        /// <summary>
        /// Instance IDs of teleporters that have already had their single roll this stage.
        /// </summary>
        static readonly HashSet<int> ServedTeleporters = new HashSet<int>();
        /// <summary>
        /// Pre-incremented at spawn, so the first id is 1.
        /// </summary>
        static int _nextId;

        /// <summary>
        /// Min and max bound the node search in FindSpot, ideal is the ring radius and the sort
        /// target, and sky clearance is the reach of Validate's upward ray.
        /// </summary>
        public const float MinDistance = 8f;
        public const float MaxDistance = 30f;
        public const float IdealDistance = 12f;
        public const float SkyClearance = 60f;

        #region Spawning

        /// <summary>
        /// The teleporter is marked served before the V1, chance and placement checks. A failed
        /// roll or a lack of room is therefore final for that teleporter. The catch keeps any
        /// exception from escaping into the charge event.
        /// </summary>
        static void OnTeleporterCharged(TeleporterInteraction teleporter)
        {
            if (!NetworkServer.active || !teleporter || !Run.instance) return;
            try
            {
                if (!ModConfig.WeaponTerminal.Value) return;
                // HashSet.Add returns false for an id already present, so a repeat charge event
                // for the same teleporter exits here.
                if (!ServedTeleporters.Add(teleporter.GetInstanceID())) return;
                if (!AnyV1InRun())
                {
                    Log("no V1 in the run");
                    return;
                }
                // With a configured chance of 0.25, only rolls below 0.25 continue; a chance of 0
                // never spawns.
                if (UnityEngine.Random.value >= ModConfig.TerminalSpawnChance.Value)
                {
                    Log("chance roll failed");
                    return;
                }
                if (!FindSpot(teleporter.transform.position, out Vector3 position, out float yaw))
                {
                    Log("no room near the teleporter");
                    return;
                }

                // The id is fixed before Apply and Send so the host's terminal and the clients'
                // copies share it.
                var terminal = new Spawned
                {
                    Id = ++_nextId,
                    Position = position,
                    Yaw = yaw,
                    SpawnTime = Run.FixedTimeStamp.now.t,
                    PriceMultiplier = ModConfig.TerminalPriceMultiplier.Value,
                };
                Terminals.Add(terminal);
                Log($"terminal {terminal.Id} at {position}, facing {yaw:F0}°");
                Apply(terminal);
                Send(terminal);
            }
            catch (Exception e)
            {
                Debug.LogError("[UltrakillV1] Weapon terminal spawn failed: " + e);
            }
        }

        static bool AnyV1InRun()
        {
            foreach (var controller in PlayerCharacterMasterController.instances)
            {
                CharacterMaster master = controller ? controller.master : null;
                if (master && master.bodyPrefab && master.bodyPrefab.GetComponent<V1WeaponManager>()) return true;
            }
            return false;
        }

        /// <summary>Collects ground nodes in range of the teleporter plus a ring at the ideal distance,
        /// tries the ones closest to the ideal distance first, and returns the first valid spot.</summary>
        static bool FindSpot(Vector3 teleporter, out Vector3 position, out float yaw)
        {
            // Graph nodes are added first; with no SceneInfo or ground graph, only the 16 ring
            // points remain.
            var candidates = new List<Vector3>();
            NodeGraph graph = SceneInfo.instance ? SceneInfo.instance.groundNodes : null;
            if (graph)
            {
                // Golem hull and nodes flagged NoChestSpawn excluded.
                NodeGraph.NodeIndex[] nodes = graph.FindNodesInRangeWithFlagConditions(
                    teleporter, MinDistance, MaxDistance, HullMask.Golem,
                    NodeFlags.None, NodeFlags.NoChestSpawn, true);
                foreach (NodeGraph.NodeIndex index in nodes)
                {
                    if (graph.GetNodePosition(index, out Vector3 nodePosition)) candidates.Add(nodePosition);
                }
            }
            // Fallback / supplement: a ring at the ideal distance around the teleporter.
            for (int i = 0; i < 16; i++)
            {
                // Sixteen directions 22.5° apart cover the full circle. The 2 units of lift put
                // the ring point at teleporter height +2, so Validate's ray (3 above, reaching 8)
                // finds ground from 5 above to 3 below the teleporter.
                Vector3 direction = Quaternion.AngleAxis(i * 22.5f, Vector3.up) * Vector3.forward;
                candidates.Add(teleporter + direction * IdealDistance + Vector3.up * 2f);
            }
            // The score is the distance from 12: a node 10 away scores 2 and is tried before one
            // 25 away scoring 13. Ring points score about 0.17 because the lift stretches their
            // distance to roughly 12.17.
            candidates.Sort((a, b) =>
                Mathf.Abs(Vector3.Distance(a, teleporter) - IdealDistance)
                    .CompareTo(Mathf.Abs(Vector3.Distance(b, teleporter) - IdealDistance)));

            // Cave stages have no sky: after the sky requirement is met by nothing, accept an open spot
            // rather than spawning no terminal at all.
            foreach (bool needSky in new[] { true, false })
            {
                int iterated = 0;
                foreach (Vector3 candidate in candidates)
                {
                    // The cap counts per pass, so one charge makes at most 192 Validate calls.
                    if (++iterated > 96) break; // raycast-heavy checks, keep the charge frame cheap
                    if (Validate(candidate, teleporter, needSky, out position, out yaw)) return true;
                }
            }
            position = default;
            yaw = 0f;
            return false;
        }

        /// <summary>
        /// Finds the floor under the candidate, then rejects the spot for a steep slope, nearness
        /// to the teleporter, a blocked body box, a blocked or unsupported play zone, or nearby
        /// purchasables or terminals. When needSky is set, any roof also rejects it. The out values
        /// only matter on a true return.
        /// </summary>
        static bool Validate(Vector3 candidate, Vector3 teleporter, bool needSky, out Vector3 ground, out float yaw)
        {
            ground = default;
            yaw = 0f;
            int worldMask = (int)LayerIndex.world.mask;
            if (!Physics.Raycast(candidate + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 8f,
                    worldMask, QueryTriggerInteraction.Ignore)) return false;
            // A normal.y of 0.85 rejects slopes steeper than about 32°.
            if (hit.normal.y < 0.85f) return false; // not a floor
            ground = hit.point;

            Vector3 fromTeleporter = ground - teleporter;
            // The threshold is about 5.66 units, measured in 3D, so height difference counts.
            if (fromTeleporter.sqrMagnitude < 32f) return false;

            // Face the teleporter.
            Vector3 toTeleporter = teleporter - ground;
            toTeleporter.y = 0f;
            // A spot directly above or below the teleporter has no horizontal direction, so it
            // faces world forward instead.
            if (toTeleporter.sqrMagnitude < 0.01f) toTeleporter = Vector3.forward;
            Quaternion rotation = Quaternion.LookRotation(toTeleporter.normalized, Vector3.up);
            // Only the yaw is kept; Apply and clients rebuild the rotation as Euler(0, yaw, 0).
            yaw = rotation.eulerAngles.y;

            // Body box with a small allowance on each horizontal side.
            Vector3 bodyHalf = V1WeaponTerminal.BodySize * 0.5f + new Vector3(0.2f, 0f, 0.2f);
            // Character bodies are included here, so a player standing on the spot rejects it.
            var blockers = worldMask | (int)LayerIndex.CommonMasks.characterBodiesOrDefault;
            // The box is raised by its half height plus 0.25 so it does not touch the floor it
            // stands on.
            if (Physics.CheckBox(ground + Vector3.up * (bodyHalf.y + 0.25f), bodyHalf, rotation, blockers,
                    QueryTriggerInteraction.Ignore)) return false;

            // The play zone has to be clear and standable.
            Vector3 zoneHalf = new Vector3(0.7f, 0.9f, 0.7f) * 1.3f;
            // The zone center is rotated into the terminal's facing, and this check looks at world
            // geometry only.
            if (Physics.CheckBox(ground + rotation * V1WeaponTerminal.ZoneCenter + Vector3.up * 0.3f, zoneHalf,
                    rotation, worldMask, QueryTriggerInteraction.Ignore)) return false;
            // The probe starts 1.3 up and 1.56 along the terminal's forward, which faces the
            // teleporter. It needs floor no lower than 1.3 below the spot.
            if (!Physics.Raycast(ground + rotation * (new Vector3(0f, 1f, 1.2f) * 1.3f),
                    Vector3.down, 2.6f, worldMask, QueryTriggerInteraction.Ignore)) return false; // drop-off

            // Keep clear of other purchasables and of terminals already spawned.
            foreach (PurchaseInteraction other in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                if (other && (other.transform.position - ground).sqrMagnitude < 3f * 3f) return false;
            }
            foreach (Spawned existing in Terminals)
            {
                if ((existing.Position - ground).sqrMagnitude < 4f * 4f) return false;
            }

            // The ray starts just above the body's top. On the second pass, needSky is false and
            // the check is skipped.
            if (needSky && Physics.Raycast(ground + Vector3.up * (V1WeaponTerminal.BodySize.y + 0.5f),
                    Vector3.up, SkyClearance, worldMask, QueryTriggerInteraction.Ignore)) return false;
            return true;
        }

        #endregion

        #region Replication

        static void Apply(Spawned spawned)
        {
            // The server builds its own terminal from the same record it sends.
            V1WeaponTerminal.Create(spawned.Id, spawned.Position, Quaternion.Euler(0f, spawned.Yaw, 0f),
                spawned.SpawnTime, spawned.PriceMultiplier);
        }

        static void Send(Spawned spawned)
        {
            if (V1Network.Alone) return; // nobody else to tell
            new TerminalSpawn
            {
                Id = spawned.Id,
                Position = spawned.Position,
                Yaw = spawned.Yaw,
                SpawnTime = spawned.SpawnTime,
                PriceMultiplier = spawned.PriceMultiplier,
            }.Send(NetworkDestination.Clients);
        }

        static void ResendAll()
        {
            // Only the server holds records; each stored terminal goes to all clients.
            if (!NetworkServer.active) return;
            foreach (Spawned spawned in Terminals) Send(spawned);
        }

        /// <summary>
        /// Serialize and Deserialize must keep the same order: int, Vector3, then three floats.
        /// </summary>
        public class TerminalSpawn : INetMessage, ISerializableObject
        {
            public int Id;
            public Vector3 Position;
            public float Yaw;
            public float SpawnTime;
            public float PriceMultiplier;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Id);
                writer.Write(Position);
                writer.Write(Yaw);
                writer.Write(SpawnTime);
                writer.Write(PriceMultiplier);
            }

            public void Deserialize(NetworkReader reader)
            {
                Id = reader.ReadInt32();
                Position = reader.ReadVector3();
                Yaw = reader.ReadSingle();
                SpawnTime = reader.ReadSingle();
                PriceMultiplier = reader.ReadSingle();
            }

            public void OnReceived()
            {
                // A host already built the terminal in Apply, so it skips the message; messages
                // arriving with no run are dropped.
                if (NetworkServer.active || !Run.instance) return;
                V1WeaponTerminal.Create(Id, Position, Quaternion.Euler(0f, Yaw, 0f), SpawnTime, PriceMultiplier);
            }
        }

        #endregion
    }
}
