using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using MHz176;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Each test starts from an empty scene, with no giant built or registered yet and the settings back at
// their defaults. The plug-in is loaded once, as the loader does, from a config file that sets its health.
public abstract class Run
{
	readonly StringWriter output = new();

	static Run()
	{
		Directory.CreateDirectory("BepInEx/config");
		File.WriteAllText("BepInEx/config/MHz176.cfg", "[General]\nHealth = 40\n");
		Game.Load();
	}

	protected Run()
	{
		Engine.Clear();
		typeof(Builder).GetField("tried", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Builder.Setup = null;
		((IList)typeof(Enemies).GetField("registered", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		SemiFunc.multiplayer = false;
		Plugin.AlwaysSpawn.Value = true;
		Plugin.Difficulty.Value = 2;
		Plugin.Damage.Value = 5;
		Plugin.ScreenStatic.Value = 0.5f;
		Plugin.WakeMin.Value = 120f;
		Plugin.WakeMax.Value = 300f;
		Console.SetOut(output);
	}

	protected string Output => output.ToString();

	protected int Count(string line) => Output.Split('\n').Count(l => l.TrimEnd() == line);

	// A level of five modules with three extraction points, then the commands a user would type.
	protected static Game Play(params string[] commands) => Play(3, commands);

	protected static Game Play(int points, params string[] commands)
	{
		var game = new Game(5, points);
		foreach (var command in commands) game.Command(command);
		return game;
	}

	protected static Vector3[] Static() => UnityEngine.Object.FindObjectsOfType<MeshFilter>()
		.Where(f => f.sharedMesh.name == "1.76 MHz Room Static").SelectMany(f => f.sharedMesh.vertices).ToArray();
}
