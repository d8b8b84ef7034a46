// Replacement for REPOLib, the library the plug-in registers its enemy through: a registered enemy
// spawns its content's prefabs, and joins the list of its difficulty in every enemy director that wakes.
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using REPOLib.Objects.Sdk;
using UnityEngine;

namespace REPOLib.Objects.Sdk
{
	public class EnemyContent : ScriptableObject
	{
#pragma warning disable CS0649 // filled by whoever makes the content
		[SerializeField] EnemySetup _setup;
		[SerializeField] List<GameObject> _spawnObjects;
#pragma warning restore CS0649

		public EnemySetup Setup => _setup;
		public IReadOnlyList<GameObject> SpawnObjects => _spawnObjects;
	}
}

namespace REPOLib.Modules
{
	public static class Enemies
	{
		static readonly List<EnemySetup> registered = new();

		// Directors that wake from now on are given the registered enemies.
		static Enemies() => new Harmony("REPOLib").Patch(AccessTools.Method(typeof(EnemyDirector), "Awake"), new HarmonyMethod(typeof(Enemies), nameof(AddTo)));

		public static void RegisterEnemy(EnemyContent content)
		{
			content.Setup.spawnObjects = content.SpawnObjects.Select(p => new PrefabRef { Prefab = p }).ToList();
			registered.Add(content.Setup);
			// The director waking now is past the point where the patch would reach it.
			foreach (var director in Object.FindObjectsOfType<EnemyDirector>()) AddTo(director);
		}

		static void AddTo(EnemyDirector __instance)
		{
			foreach (var setup in registered)
			{
				var list = setup.spawnObjects[0].Prefab.GetComponent<EnemyParent>().difficulty switch
				{
					EnemyParent.Difficulty.Difficulty1 => __instance.enemiesDifficulty1,
					EnemyParent.Difficulty.Difficulty2 => __instance.enemiesDifficulty2,
					_ => __instance.enemiesDifficulty3,
				};
				if (!list.Contains(setup)) list.Add(setup);
			}
		}
	}
}
