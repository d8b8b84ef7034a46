// Stand-in for the game's own classes: the members the plug-in and the host's part use, doing plainly
// what the game does with them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class EnemyDirector : MonoBehaviour
{
	public List<EnemySetup> enemiesDifficulty1 = new(), enemiesDifficulty2 = new(), enemiesDifficulty3 = new();
	public List<EnemySetup> enemyList = new();
	public int enemyListIndex, totalAmount;

	// Plug-ins patch these two, so they are never inlined.
	[MethodImpl(MethodImplOptions.NoInlining)]
	void Awake() { }

	// The level's enemies: one from each difficulty list, picked by the chance of its rarity preset.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void AmountSetup()
	{
		enemyList.Clear();
		foreach (var list in new[] { enemiesDifficulty1, enemiesDifficulty2, enemiesDifficulty3 })
		{
			var roll = Random.Range(0f, list.Sum(s => s.rarityPreset.chance));
			var pick = list.FirstOrDefault(s => (roll -= s.rarityPreset.chance) < 0f) ?? list.LastOrDefault();
			if (pick) enemyList.Add(pick);
		}
		totalAmount = enemyList.Count;
		enemyListIndex = 0;
	}
}

public class EnemySetup : ScriptableObject
{
	public List<PrefabRef> spawnObjects = new();
	public RarityPreset rarityPreset;
}

public class PrefabRef
{
	public GameObject Prefab;
}

public class RarityPreset : ScriptableObject
{
	public float chance;
}

public class EnemyParent : MonoBehaviour
{
	public enum Difficulty { Difficulty1, Difficulty2, Difficulty3 }

	public string enemyName, enemyNameLocalized;
	public Difficulty difficulty;
	public float SpawnedTimeMin, SpawnedTimeMax, DespawnedTimeMin, DespawnedTimeMax;
	public Enemy Enemy;

	// The enemy leaves the level: its object is switched off.
	public void Despawn() => Enemy.gameObject.SetActive(false);
}

public class Enemy : MonoBehaviour
{
	public EnemyParent EnemyParent;
	public EnemyRigidbody Rigidbody;
}

public class EnemyRigidbody : MonoBehaviour
{
	public Enemy enemy;
	public PhysGrabObject physGrabObject;
	public Collider playerCollision;
	public Transform followTarget;
	public bool gravity = true, stunFromFall = true, grabStun = true;
	public float grabTimeMax;
}

public class EnemyStateSpawn : MonoBehaviour
{
	public UnityEvent OnSpawn = new();
}

public class EnemyStateDespawn : MonoBehaviour
{
	public bool StuckDespawn = true, ChaseDespawn = true;
}

public class EnemyVision : MonoBehaviour
{
	public UnityEvent onVisionTriggered = new();
}

public class EnemyStateInvestigate : MonoBehaviour
{
	public UnityEvent onInvestigateTriggered = new();
}

public class EnemyHealth : MonoBehaviour
{
	public int health = 100;
	public bool impactHurt;
	public int impactLightDamage, impactMediumDamage, impactHeavyDamage;
	public Transform meshParent;
	public UnityEvent onHurt = new(), onDeathStart = new(), onDeath = new(), onObjectHurt = new();

	// A dead enemy takes no more damage.
	public void Hurt(int damage)
	{
		if (health <= 0) return;
		health -= damage;
		onHurt.Invoke();
		if (health > 0) return;
		onDeathStart.Invoke();
		onDeath.Invoke();
	}
}

// The Robe's own AI.
public class EnemyRobe : MonoBehaviour { }

public class PhysGrabObject : MonoBehaviour
{
	public List<PlayerAvatar> playerGrabbing = new();
	public bool grabbedLocal;
}

public class PhysGrabObjectCollider : MonoBehaviour { }

// Answers from the flags the host sets.
public static class SemiFunc
{
	public static bool multiplayer, masterClient = true, runIsLevel;

	public static bool IsMultiplayer() => multiplayer;
	public static bool IsMasterClientOrSingleplayer() => !multiplayer || masterClient;
	public static bool RunIsLevel() => runIsLevel;

	// The game's own spawn bookkeeping, which nothing here reads.
	public static void EnemySpawn(Enemy enemy) { }
}

public class LevelGenerator : MonoBehaviour
{
	public static LevelGenerator Instance;
	public bool Generated;
	void Awake() => Instance = this;
}

public class RoundDirector : MonoBehaviour
{
	public static RoundDirector instance;
	public int extractionPoints, extractionPointsCompleted;
	void Awake() => instance = this;
}

public class Module : MonoBehaviour { }

public class RoomVolume : MonoBehaviour
{
	public bool Truck;
	public Module Module;
}

// The room volumes the player stands in.
public class RoomVolumeCheck : MonoBehaviour
{
	public List<RoomVolume> CurrentRooms => FindObjectsOfType<RoomVolume>()
		.Where(r => r.GetComponentsInChildren<Collider>().Any(c => c.bounds.Contains(transform.position))).ToList();
}

public class PlayerAvatar : MonoBehaviour
{
	public static PlayerAvatar instance;
	public RoomVolumeCheck RoomVolumeCheck;
	public PlayerHealth playerHealth;
	public bool deadSet, isDisabled;
	void Awake() => instance = this;
}

public class PlayerHealth : MonoBehaviour
{
	public int health = 100;
	public void Hurt(int damage, bool savingGrace, int enemyIndex, bool hurtByPlayer) => health = System.Math.Max(0, health - damage);
}

// The HUD line about the item in hand.
public class ItemInfoUI : MonoBehaviour
{
	public static ItemInfoUI instance;
	public string text = "";
	void Awake() => instance = this;
	public void ItemInfoText(object item, string message) => text = message;
}

public class AudioManager : MonoBehaviour
{
	public static AudioManager instance;
	public AudioMixerGroup SoundMasterGroup;
}
