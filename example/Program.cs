// The hosts' part and no more: loads the plug-in as BepInEx does, sets up what the game would (an enemy
// director holding a Robe, a level of modules, the local player, the enemies spawned) and then drives
// frames from typed commands, printing what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MHz176;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example;

public class Game
{
	public const float Frame = 0.05f;

	static Transform prefabs;

	public readonly EnemyDirector Director;
	public readonly List<Module> Modules = new();
	public readonly PlayerAvatar Player;
	public readonly RoundDirector Round;
	public Enemy Giant;

	string hud = "";
	int drawn = GUI.drawn;
	bool snow;

	static Game()
	{
		AudioSource.Playing += s => Console.WriteLine("sound " + s.clip.name);
		PhotonView.Sending += (method, target) => Console.WriteLine($"rpc {method} {target}");
	}

	public static void Main(string[] args)
	{
		SemiFunc.multiplayer = args.Contains("--multiplayer");
		Load();
		var game = new Game(Option(args, "--modules", 5), Option(args, "--points", 3));
		for (string line; (line = Console.ReadLine()) != null;) game.Command(line);
	}

	static int Option(string[] args, string name, int fallback)
	{
		var i = Array.IndexOf(args, name);
		return i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : fallback;
	}

	// As BepInEx does it: the plug-in is a component on the loader's own object, woken as it is added.
	public static Plugin Load() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

	// A level: the director wakes and picks the enemies, the modules and the player are laid out, and every
	// picked enemy spawns.
	public Game(int modules, int points)
	{
		Director = Wake(Enemy("Robe"), Enemy("Shade"), Enemy("Crawler"));
		Console.WriteLine("enemies: " + string.Join(", ", Director.enemyList.Select(s => s.name)));

		SemiFunc.runIsLevel = true;
		new GameObject("Level Generator").AddComponent<LevelGenerator>().Generated = true;
		Round = new GameObject("Round Director").AddComponent<RoundDirector>();
		Round.extractionPoints = points;
		new GameObject("Item Info UI").AddComponent<ItemInfoUI>();
		// 10 x 4 x 10 each, in a row along x; module 0 is the truck.
		for (int i = 0; i < modules; i++)
		{
			var module = new GameObject("Module " + i).AddComponent<Module>();
			module.transform.position = new Vector3(i * 10, 0, 0);
			var volume = Child(module.gameObject, "Room Volume");
			var room = volume.AddComponent<RoomVolume>();
			room.Module = module;
			room.Truck = i == 0;
			var box = volume.AddComponent<BoxCollider>();
			box.center = new Vector3(0, 2, 0);
			box.size = new Vector3(10, 4, 10);
			Modules.Add(module);
		}
		var player = new GameObject("Player");
		Player = player.AddComponent<PlayerAvatar>();
		Player.RoomVolumeCheck = player.AddComponent<RoomVolumeCheck>();
		Player.playerHealth = player.AddComponent<PlayerHealth>();
		Enter(0);

		// Each enemy's prefab is copied into the level, the giant hovering in the last module.
		foreach (var setup in Director.enemyList)
		{
			var copy = Object.Instantiate(setup.spawnObjects[0].Prefab);
			var enemy = copy.GetComponentInChildren<Enemy>();
			if (enemy.GetComponent<MhzAI>())
			{
				Giant = enemy;
				copy.transform.position = Modules[^1].transform.position + Vector3.up * 1.5f;
			}
			enemy.GetComponent<EnemyStateSpawn>().OnSpawn.Invoke();
		}
	}

	// The director is set up with its enemy lists, then wakes (the plug-in's patch with it) and picks the
	// level's enemies.
	public static EnemyDirector Wake(params EnemySetup[] enemies)
	{
		var go = new GameObject("Enemy Director");
		go.SetActive(false);
		var director = go.AddComponent<EnemyDirector>();
		director.enemiesDifficulty2.AddRange(enemies);
		go.SetActive(true);
		director.AmountSetup();
		return director;
	}

	// An enemy as the game ships it: a setup with its rarity, and its prefab kept out of the level.
	public static EnemySetup Enemy(string name)
	{
		if (!prefabs)
		{
			prefabs = new GameObject("Prefabs").transform;
			prefabs.gameObject.SetActive(false);
		}
		var root = Child(prefabs.gameObject, "Enemy - " + name);
		var parent = root.AddComponent<EnemyParent>();
		parent.difficulty = EnemyParent.Difficulty.Difficulty2;

		var body = Child(root, "Enemy");
		var enemy = body.AddComponent<Enemy>();
		body.AddComponent<EnemyStateSpawn>();
		body.AddComponent<EnemyStateDespawn>();
		body.AddComponent<EnemyVision>();
		body.AddComponent<EnemyStateInvestigate>();
		body.AddComponent<EnemyHealth>();
		body.AddComponent<PhotonView>();
		body.AddComponent<Animator>();
		body.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
		if (name == "Robe") body.AddComponent<EnemyRobe>();

		var rigidbody = Child(root, "Rigidbody");
		var erb = rigidbody.AddComponent<EnemyRigidbody>();
		rigidbody.AddComponent<Rigidbody>();
		erb.physGrabObject = rigidbody.AddComponent<PhysGrabObject>();
		foreach (var part in new[] { "Grab Head", "Grab Robe" })
		{
			var grab = Child(rigidbody, part);
			grab.tag = "Phys Grab Object";
			grab.AddComponent<BoxCollider>();
			grab.AddComponent<PhysGrabObjectCollider>();
		}
		var collision = Child(rigidbody, "Player Collision");
		collision.tag = "Phys Grab Object";
		erb.playerCollision = collision.AddComponent<BoxCollider>();
		erb.enemy = enemy;
		erb.followTarget = Child(body, "Follow Target").transform;
		enemy.EnemyParent = parent;
		enemy.Rigidbody = erb;
		parent.Enemy = enemy;

		var setup = ScriptableObject.CreateInstance<EnemySetup>();
		setup.name = root.name;
		setup.spawnObjects.Add(new PrefabRef { Prefab = root });
		setup.rarityPreset = ScriptableObject.CreateInstance<RarityPreset>();
		setup.rarityPreset.chance = 100f;
		return setup;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	public void Enter(int module) => Player.transform.position = Modules[module].transform.position + Vector3.up;

	public void Command(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		if (!Giant && words[0] is "hit" or "grab" or "drop")
		{
			Console.WriteLine("no giant in this level");
			return;
		}
		switch (words[0])
		{
			case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
			case "extract": Round.extractionPointsCompleted++; break;
			case "enter": Enter(int.Parse(words[1])); break;
			case "hit": Giant.GetComponent<EnemyHealth>().Hurt(int.Parse(words[1])); break;
			case "grab": Grab(true); break;
			case "drop": Grab(false); break;
			case "status": Console.WriteLine(Status()); break;
			default: Console.WriteLine("commands: wait S, extract, enter M, hit N, grab, drop, status"); break;
		}
	}

	// Game time at 20 frames a second, with what the player sees printed as it changes.
	public void Wait(float seconds)
	{
		for (var t = 0f; t < seconds - Frame / 2; t += Frame)
		{
			Engine.Step(Frame);
			if (ItemInfoUI.instance.text != hud) Console.WriteLine($"hud \"{hud = ItemInfoUI.instance.text}\"");
			var drawing = GUI.drawn != drawn;
			drawn = GUI.drawn;
			if (drawing != snow) Console.WriteLine((snow = drawing) ? "snow on" : "snow off");
		}
	}

	void Grab(bool hold)
	{
		var grab = Giant.Rigidbody.physGrabObject;
		grab.playerGrabbing.Remove(Player);
		if (hold) grab.playerGrabbing.Add(Player);
		grab.grabbedLocal = hold;
	}

	public string Status()
	{
		var rooms = Object.FindObjectsOfType<MeshFilter>().Count(f => f.sharedMesh.name == "1.76 MHz Room Static");
		var hum = Object.FindObjectsOfType<AudioSource>().Any(s => s.clip.name == "mhz_active");
		var giant = !Giant ? "absent" : Giant.gameObject.activeInHierarchy ? "active" : "despawned";
		return $"player health {Player.playerHealth.health}; static in {rooms} module(s); hum {(hum ? "on" : "off")}; giant {giant}";
	}
}
