/*
 * Calls the plug-in's modules directly in the test process, without a Launch, and checks each
 * registration through the API it was made with. Config values are read back from a temporary
 * .cfg, a token through Language, and damage types on a DamageInfo. Mirror messages sent to
 * clients are checked as they arrive at V1RemoteProjectile.
 */
using System.IO;
using BepInEx.Configuration;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace UltrakillV1.Tests
{
    // The plug-in's start-up registrations (config, tokens, damage types, network messages) as the
    // loader's host sees them.
    public class PluginHostTests
    {
        [Fact]
        public void ConfigEntriesReadTheCfgFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cfg");
            // HardDamage is left out of the file, so its default value, true, is what gets read.
            File.WriteAllText(path, "[Blood Mechanics]\nBloodHealMultiplier = 0.75\n\n[Controls]\nSlamKey = Q\n");
            try
            {
                ModConfig.Init(new ConfigFile(path, true));

                Assert.Equal(0.75f, ModConfig.BloodHealMultiplier.Value);
                Assert.Equal(KeyCode.Q, ModConfig.SlamKey.Value);
                Assert.True(ModConfig.HardDamage.Value);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void TokensResolveThroughLanguage()
        {
            Tokens.RegisterTokens();

            Assert.Equal("..and so it left, searching for more fuel.", Language.GetString("ULTRAKILL_V1_OUTRO_FLAVOR"));
        }

        [Fact]
        public void DamageTypesAreDistinctAndSeenOnTheirDamageInfo()
        {
            ModDamageTypes.Init();
            var types = new[]
            {
                ModDamageTypes.BloodSiphonDamageType, ModDamageTypes.ParryReflectDamageType,
                ModDamageTypes.CoinRicochetDamageType, ModDamageTypes.ProjectileBoostDamageType,
                ModDamageTypes.ShotgunBloodDamageType, ModDamageTypes.NailBloodDamageType,
                ModDamageTypes.NoHardDamageType,
            };
            // Equal counts mean no two of the seven types compare equal, and the next check shows
            // none is the default value.
            Assert.Equal(types.Length, new System.Collections.Generic.HashSet<DamageAPI.ModdedDamageType>(types).Count);
            Assert.DoesNotContain(default(DamageAPI.ModdedDamageType), types);

            var info = new DamageInfo();
            info.AddModdedDamageType(ModDamageTypes.NailBloodDamageType);
            Assert.True(info.HasModdedDamageType(ModDamageTypes.NailBloodDamageType));
            Assert.False(info.HasModdedDamageType(ModDamageTypes.ShotgunBloodDamageType));
        }

        [Fact]
        public void MirrorMessagesReachTheirHandler()
        {
            V1Network.Init();
            var owner = new NetworkInstanceId(9001);

            // Sending to clients from this process reaches the registered handler here, which
            // creates one coin mirror keyed by owner and id.
            new V1Network.MirrorSpawn { Owner = owner, Id = 5, Kind = (byte)V1Network.MirrorKind.Coin, Position = new Vector3(1f, 2f, 3f) }
                .Send(NetworkDestination.Clients);
            // The m && test skips destroyed mirrors through UnityEngine.Object's bool conversion.
            // Single fails if two live mirrors share this owner and id.
            V1RemoteProjectile mirror = Assert.Single(V1RemoteProjectile.Coins, m => m && m.Owner == owner && m.Id == 5);
            Assert.Equal(new Vector3(1f, 2f, 3f), mirror.transform.position);

            new V1Network.MirrorEvent { Owner = owner, Id = 5, Type = (byte)V1Network.MirrorEventType.Stop, Position = new Vector3(4f, 5f, 6f) }
                .Send(NetworkDestination.Clients);
            // A Stop event moves that same mirror to the event's position.
            Assert.Equal(new Vector3(4f, 5f, 6f), mirror.transform.position);

            new V1Network.MirrorEvent { Owner = owner, Id = 5, Type = (byte)V1Network.MirrorEventType.Remove }
                .Send(NetworkDestination.Clients);
            // Remove destroys the mirror, so it converts to false.
            Assert.False(mirror);
        }
    }
}
