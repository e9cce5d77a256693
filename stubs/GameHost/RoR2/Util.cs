// Stand-in for the game (RoR2): Util helpers; sounds play nothing (id 0), rolls use UnityEngine.Random, authority is this process's.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;

        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null) =>
            percentChance > 0f && Random.Range(0f, 100f) <= percentChance;
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, 0f, effectOriginMaster);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);

        // One process is server and client, so every object it holds is under its authority.
        public static bool HasEffectiveAuthority(GameObject gameObject) =>
            gameObject && HasEffectiveAuthority(gameObject.GetComponent<NetworkIdentity>());
        public static bool HasEffectiveAuthority(NetworkIdentity networkIdentity) =>
            !networkIdentity || networkIdentity.hasAuthority || NetworkServer.active && !networkIdentity.localPlayerAuthority;

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) =>
            NetworkServer.active ? NetworkServer.FindLocalObject(networkInstanceId) : ClientScene.FindLocalObject(networkInstanceId);
    }
}
