// The start: does the host's part (BepInEx and the game, both stand-ins from stubs/) and nothing more.
using System;
using System.Globalization;
using BrutalREPO;
using UnityEngine;

var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 30f;

// Like BepInEx: the plug-in on an object kept across scenes; its config under BepInEx/config/ here.
var loader = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(loader);
loader.AddComponent<Plugin>();

// Like the game: a single-player run with the local player, from the main menu to a level, the shop and a level.
var run = RunManager.StartRun();
Play("Main menu");
run.ChangeLevel(false, false);
Play("Level 1");
run.ChangeLevel(true, false);
Play("Shop");
run.ChangeLevel(false, false);
Play("Level 2");

void Play(string title)
{
    Engine.Run(seconds);
    Engine.Hold(KeyCode.K);
    Engine.Step();
    var panel = Array.Find(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.gameObject.name == "Text");
    Console.WriteLine($"--- {title}: panel while K is held ---");
    Console.WriteLine(panel?.text);
    Engine.Release(KeyCode.K);
    Engine.Step();
}
