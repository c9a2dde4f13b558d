/*
 * Carries a player's Blazing Dash flames from client to host and burns enemies with them on the
 * host. On the client, LocalFlame sends the flame's ground x/z, radius, lifetime and per-tick
 * damage to the server as a string in a named message. On the host, OnReceived decodes the message
 * into a per-sender Remote that holds the flames and that sender's latest damage. HostScan drops
 * expired flames and matches senders to player identities by OwnerClientId. It then hits every
 * living enemy standing in a flame through Hitbox.Hit, as fire damage credited to that player.
 * Exceptions during send and receive are caught and logged at a throttled rate.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;
using SpellBrigadeDash.Core;

namespace SpellBrigadeDash.Game
{
    /// <summary>
    /// Blazing Dash client->host fire. A client sends each flame of its own dash to the host,
    /// along with the damage per tick. The host keeps the live flames per sender and burns the
    /// authority-side enemies standing in them, dealing that damage through the game's own
    /// <c>Hitbox.Hit</c>.
    /// </summary>
    internal static class BlazeNet
    {
        /// <summary>
        /// Sender and receiver must both use this exact name for the message to be delivered to the
        /// handler.
        /// </summary>
        public const string MessageName = "SpellBrigadeDash.Flame";
        /// <summary>
        /// Netcode reserves client id 0 for the server, so flames always go to the host.
        /// </summary>
        private const ulong ServerClientId = 0;
        private const float ScanSeconds = 0.1f;
        private const float MaxTargetRadius = 3f;

        private static CustomMessagingManager.HandleNamedMessageDelegate _handler;
        private static nint _registeredOn;
        private static float _nextScan;
        private static float _nextPlayers;
        private static bool _client;
        private static int _sent;

        // Host side
        private sealed class Remote
        {
            public readonly BlazeTicks Ticks = new(0.5f);
            public float PerTick;
            public int Hits;
        }

        private static readonly Dictionary<ulong, Remote> Remotes = new();
        private static readonly Dictionary<ulong, GameplayPlayerIdentity> Players = new();

        /// <summary>Client: this player's own dash just fired a Blazing Dash — tell the host so it can burn there too.</summary>
        public static void LocalFlame(Vector3 ground, float radius, float life, float perTick)
        {
            if (!_client || perTick <= 0f) return;
            try
            {
                var nm = NetworkManager.Singleton;
                if (nm == null || nm.CustomMessagingManager == null) return;
                var json = new FlameMessage(ground.x, ground.z, radius, life, perTick).Encode();
                // The string is written as two-byte characters, so the buffer gets twice its
                // length plus headroom: a 100-character payload reserves 264 bytes.
                using var writer = new FastBufferWriter(json.Length * 2 + 64, Allocator.Temp);
                writer.WriteValueSafe(json);
                nm.CustomMessagingManager.SendNamedMessage(MessageName, ServerClientId, writer, NetworkDelivery.ReliableSequenced);
                // The post-increment compares the old count, so only the very first send is
                // logged.
                if (_sent++ == 0) ModLog.Info("Co-op: sent the first Blazing Dash flame to the host (" + json + ").");
            }
            catch (System.Exception ex) { ModLog.ErrorThrottled("blaze-net-send", ex, Time.unscaledTime, 10f); }
        }

        /// <summary>Host: a client's flame arrived; remember it for that sender.</summary>
        private static void OnReceived(ulong sender, FastBufferReader reader)
        {
            try
            {
                reader.ReadValueSafe(out string json);
                var nm = NetworkManager.Singleton;
                // Only the server handles flames, and a message from its own client id is ignored.
                if (nm == null || !nm.IsServer || sender == nm.LocalClientId) return;
                var msg = FlameMessage.Decode(json);
                if (msg == null)
                {
                    ModLog.WarnOnce("blaze-net-payload",
                        "Co-op: ignored a Blazing Dash message this version doesn't understand ('" + json + "').");
                    return;
                }
                if (!Remotes.TryGetValue(sender, out var remote))
                {
                    remote = new Remote();
                    Remotes[sender] = remote;
                    ModLog.Info($"Co-op: player {sender}'s Blazing Dash fire now burns on the host ({json}).");
                }
                var flame = msg.Value;
                // When a sender reaches 400 flames, expired ones are pruned first. If 400 remain,
                // the new flame is dropped, so no sender ever holds more than 400.
                if (remote.Ticks.FlameCount >= 400) remote.Ticks.Prune(Time.time);
                if (remote.Ticks.FlameCount >= 400) return;
                // Each message overwrites PerTick, so all of a sender's live flames burn at the
                // damage from their latest message.
                remote.PerTick = flame.PerTick;
                // The relative lifetime becomes an absolute expiry on the host's clock.
                remote.Ticks.AddFlame(flame.X, flame.Z, flame.Radius, Time.time + flame.Life);
            }
            catch (System.Exception ex) { ModLog.ErrorThrottled("blaze-net-receive", ex, Time.unscaledTime, 10f); }
        }

        /// <summary>Host: burn the authority-side enemies standing in each remote player's live flames with that player's damage.</summary>
        private static void HostScan(float now)
        {
            bool any = false;
            foreach (var r in Remotes.Values)
            {
                // Every sender is pruned on each scan, so flames expire even for a sender with no
                // enemies nearby. When no sender has a live flame, the enemy and player lookups
                // below are skipped.
                r.Ticks.Prune(now);
                any |= r.Ticks.FlameCount > 0;
            }
            if (!any) return;
            var enemies = Enemy.AllEnemies;
            if (enemies == null || enemies.Count == 0) return;
            if (now >= _nextPlayers)
            {
                // The identity cache is rebuilt at most once per second. A player whose identity
                // has no stats is left out, so their flames don't burn.
                _nextPlayers = now + 1f;
                Players.Clear();
                var all = UnityEngine.Object.FindObjectsOfType(Il2CppInterop.Runtime.Il2CppType.Of<GameplayPlayerIdentity>());
                if (all != null)
                    foreach (var o in all)
                    {
                        var id = o?.TryCast<GameplayPlayerIdentity>();
                        if (id != null && id.stats != null) Players[id.OwnerClientId] = id;
                    }
            }
            foreach (var kv in Remotes)
            {
                var (owner, r) = (kv.Key, kv.Value);
                if (r.Ticks.FlameCount == 0 || r.PerTick <= 0f) continue;
                if (!Players.TryGetValue(owner, out var id) || id == null || id.WasCollected) continue;
                var stats = id.stats;
                if (stats == null) continue;
                var spells = stats.GetEquippedSpells();
                if (spells == null || spells.Count == 0) continue;
                // The player's first equipped spell is used as the hit's source spell. A player
                // with no equipped spells deals no fire damage.
                var spell = spells[0];
                for (int i = 0; i < enemies.Count; i++)
                {
                    var e = enemies[i];
                    if (e == null) continue;
                    var at = e.transform.position;
                    // The wide 3-unit test rejects far enemies before their hitbox and health are
                    // read. The 0.5 test below then decides the actual hit.
                    if (!r.Ticks.InFlame(at.x, at.z, MaxTargetRadius, now)) continue; // the hitbox reach
                    var hitbox = e.hitbox;
                    var hc = hitbox == null ? null : hitbox.HealthContainer;
                    if (hitbox == null || hc == null || hc.CurrentHealth <= 0f) continue;
                    if (!r.Ticks.InFlame(at.x, at.z, 0.5f, now)) continue; // the hit radius
                    // Hits are gated per enemy by its native pointer and the current time, so
                    // standing in overlapping flames doesn't multiply the damage.
                    if (!r.Ticks.TryHit(e.Pointer.ToInt64(), now)) continue;
                    // The game's own element-tagged hit on the host.
                    var info = new PlayerSpellDamageInfo(owner, spell, new IPlayerStats(stats.Pointer))
                    {
                        Damage = r.PerTick,
                        Element = ElementType.Fire,
                    };
                    hitbox.Hit(info);
                    // Only the first three hits of each sender are logged.
                    if (r.Hits++ < 3) ModLog.Info($"Co-op: player {owner}'s fire hit an enemy on the host for {r.PerTick:0.#}.");
                }
            }
        }
    }
}
