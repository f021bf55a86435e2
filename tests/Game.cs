// The host's part for the tests: BepInEx loading the plug-in once, and the stand-in game played through its own methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BrutalREPO.Core;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrutalREPO.Tests
{
    /// <summary>
    /// State shared by every test class. The assembly attribute above keeps tests sequential
    /// because they all share it, the redirected console and the current directory.
    /// </summary>
    internal static class Game
    {
        public static readonly string ConfigPath;
        public static readonly string ConfigAtLoad;
        public static readonly string LoadOutput;
        private static readonly StringWriter Output = new StringWriter();
        private static readonly Dictionary<ConfigEntryBase, Action> Restore = new Dictionary<ConfigEntryBase, Action>();

        static Game()
        {
            // A fresh directory for each test process, so a config left by an earlier run cannot
            // change what the plug-in loads.
            var dir = Path.Combine(Path.GetTempPath(), "BrutalREPO.Tests." + Guid.NewGuid().ToString("N"));
            ConfigPath = Path.Combine(dir, "BepInEx", "config", Plugin.PluginGuid + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            Directory.SetCurrentDirectory(dir);
            // A value the user edited before the game starts.
            File.WriteAllText(ConfigPath, "[TrickOrTreat]\nIntervalSeconds = 30\n");
            // Redirected before the plug-in is added, so its load-time log ends up in LoadOutput.
            Console.SetOut(Output);

            var loader = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(loader);
            loader.AddComponent<Plugin>();
            // Read after the plug-in is added, so it holds the file as the plug-in left it, next
            // to the edited IntervalSeconds.
            ConfigAtLoad = File.ReadAllText(ConfigPath);
            RunManager.StartRun();
            Engine.Step();
            LoadOutput = TakeOutput();
        }

        /// <summary>Each test starts in single player, with the config as loaded, the local player whole and no key held.</summary>
        public static void Begin()
        {
            foreach (var undo in Restore.Values) undo();
            Restore.Clear();
            // Force sets DebugModeEnabled directly rather than through Set, so it is reset here.
            // DebugForceEventId stays as the last test left it but has no effect while debug mode
            // is off.
            Plugin.DebugModeEnabled.Value = false;
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.IsMasterClient = false;
            var player = PlayerAvatar.instance;
            player.deadSet = false;
            player.playerHealth.health = player.playerHealth.maxHealth;
            player.playerHealth.invincibleTimer = 0f;
            PhysGrabber.instance.grabbed = false;
            StatsManager.instance.itemsPurchased.Clear();
            Engine.Release(KeyCode.K);
            Engine.SetAxis("Mouse X", 0f);
            // Drops output left by the previous test.
            TakeOutput();
        }

        public static void Set<T>(ConfigEntry<T> entry, T value)
        {
            // Only the value held before the first Set in a test is kept, so several Sets on one
            // entry still restore that value.
            if (!Restore.ContainsKey(entry))
            {
                var old = entry.Value;
                Restore[entry] = () => entry.Value = old;
            }
            entry.Value = value;
        }

        /// <summary>The way a user forces an event: DebugModeEnabled and DebugForceEventId in the config.</summary>
        public static void Force(string id)
        {
            Plugin.DebugForceEventId.Value = id;
            Plugin.DebugModeEnabled.Value = true;
        }

        /// <summary>The next level: the game's own level change, its generation, and the first frame of what it spawned.</summary>
        public static void EnterLevel(string forcedId = null, Action beforeGeneration = null)
        {
            if (forcedId != null) Force(forcedId);
            RunManager.instance.ChangeLevel(false, false);
            // Runs before any frame is stepped. LevelGenerator.Generate reads the enemy pools and
            // amounts only after its first yield, so changes made here reach AmountSetup.
            beforeGeneration?.Invoke();
            Engine.Step();
            Engine.Step();
        }

        public static void EnterShop(string forcedId = null)
        {
            // The shop is entered from a level, so a level is entered first when the run is not in
            // one.
            if (!SemiFunc.RunIsLevel()) EnterLevel();
            if (forcedId != null) Force(forcedId);
            RunManager.instance.ChangeLevel(true, false);
            Engine.Step();
        }

        /// <summary>The events of the given ids, as a guest's ChaosNetworking builds them before EventState.SetActive.</summary>
        public static List<ChaosEvent> Events(params string[] ids) => ids.Select(id => { EventTable.TryGetById(id, out var e); return e; }).ToList();

        public static string[] ActiveIds => EventState.Active.Select(e => e.Id).ToArray();

        public static string TakeOutput()
        {
            var text = Output.ToString();
            // Clearing the buffer makes the next call return only newer text.
            Output.GetStringBuilder().Clear();
            return text;
        }
    }
}
