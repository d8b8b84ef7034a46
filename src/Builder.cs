using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using REPOLib.Modules;
using REPOLib.Objects.Sdk;
using UnityEngine;
using UnityEngine.Events;

namespace MHz176;

// Built from a copy of the enemy REPO ships as the Robe, stripped of its AI, look and sounds,
// with a new grabbable body and a cloud of particles in their place.
internal static class Builder
{
	public const string PrefabName = "Enemy - 1.76 MHz";

	public static EnemySetup Setup;

	private static bool tried;

	// The body's collider, so that anything that grabs it (or just bumps into it, or stops it) has
	// something to work with.
	internal const float Radius = 0.65f;
	internal const float Hover = 1.5f;

	public static void BuildAndRegister(EnemyDirector director)
	{
		// Set before anything can throw, so a failed build is not retried for later directors and
		// config values are read only this once.
		if (tried) return;
		tried = true;

		var robe = director.enemiesDifficulty1.Concat(director.enemiesDifficulty2).Concat(director.enemiesDifficulty3)
			.FirstOrDefault(s => s && s.name.Contains("Robe"));
		if (robe == null) throw new System.Exception("Could not find REPO's Robe enemy to build on. The game may have been updated.");

		var robePrefab = robe.spawnObjects.Select(r => r?.Prefab).FirstOrDefault(p => p && p.GetComponent<EnemyParent>());
		if (robePrefab == null) throw new System.Exception("The Robe enemy has no prefab.");

		var holder = new GameObject("1.76 MHz Prefabs");
		// Cloned under an inactive parent, the copy's components do not wake while it is being
		// edited. Only the registered spawns come alive.
		holder.SetActive(false);
		// Survives scene loads, and stays out of the hierarchy and out of saves.
		holder.hideFlags = HideFlags.HideAndDontSave;
		Object.DontDestroyOnLoad(holder);

		var prefab = Object.Instantiate(robePrefab, holder.transform);
		prefab.name = PrefabName;

		var parent = prefab.GetComponent<EnemyParent>();
		var enemy = prefab.GetComponentInChildren<Enemy>(true);
		var erb = prefab.GetComponentInChildren<EnemyRigidbody>(true);
		if (!enemy || !erb) throw new System.Exception("The Robe prefab is missing its Enemy or EnemyRigidbody.");

		// Taken before renderers are disabled, skipping particle renderers. It may be null.
		var baseMaterial = prefab.GetComponentsInChildren<Renderer>(true)
			.Where(r => r is not ParticleSystemRenderer)
			.Select(r => r.sharedMaterial).FirstOrDefault(m => m);

		// The Robe's own AI.
		foreach (var c in prefab.GetComponentsInChildren<MonoBehaviour>(true))
			if (c && c.GetType().Name.StartsWith("EnemyRobe")) Object.DestroyImmediate(c);
		foreach (var a in prefab.GetComponentsInChildren<Animator>(true)) a.enabled = false;

		// And its own look and sounds, which would otherwise come through as well.
		foreach (var r in prefab.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
		foreach (var l in prefab.GetComponentsInChildren<Light>(true)) l.enabled = false;
		foreach (var s in prefab.GetComponentsInChildren<AudioSource>(true)) s.playOnAwake = false;

		// Things that would make the game do something to it on its own: despawn it when stuck or
		// chasing, and the Robe's own events on spawning, seeing, investigating and being hurt.
		var despawn = enemy.GetComponent<EnemyStateDespawn>();
		if (despawn) { despawn.StuckDespawn = false; despawn.ChaseDespawn = false; }

		var spawn = enemy.GetComponent<EnemyStateSpawn>();
		// A fresh empty event drops the listeners the Robe had wired to this one.
		if (spawn) spawn.OnSpawn = new UnityEvent();

		var vision = enemy.GetComponent<EnemyVision>();
		if (vision) vision.onVisionTriggered = new UnityEvent();

		var investigate = enemy.GetComponent<EnemyStateInvestigate>();
		if (investigate) investigate.onInvestigateTriggered = new UnityEvent();

		var health = enemy.GetComponent<EnemyHealth>();
		if (health)
		{
			health.onHurt = new UnityEvent();
			health.onDeathStart = new UnityEvent();
			health.onDeath = new UnityEvent();
			health.onObjectHurt = new UnityEvent();
			health.health = Plugin.Health.Value;
			health.impactHurt = true;
			health.impactLightDamage = 0;     // nothing you just pick up
			health.impactMediumDamage = 5;    // something thrown at it
			health.impactHeavyDamage = 20;    // dropped on it, or someone barging in
		}

		// And the rigidbody's own events.
		foreach (var field in typeof(EnemyRigidbody).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
			if (field.FieldType == typeof(UnityEvent)) field.SetValue(erb, new UnityEvent());

		RebuildBody(erb);
		var model = BuildModel(baseMaterial, erb.transform, out var particles);
		if (health) health.meshParent = model.transform;

		var ai = enemy.gameObject.AddComponent<MhzAI>();
		ai.model = model.transform;
		ai.parts = particles;

		parent.enemyName = "1.76 MHz";
		parent.enemyNameLocalized = null;
		// Config 1–3 maps to enum values 0–2, so 5 clamps to 3 and becomes 2.
		parent.difficulty = (EnemyParent.Difficulty)(Mathf.Clamp(Plugin.Difficulty.Value, 1, 3) - 1);
		// Spawned and despawned times set far out of reach.
		parent.SpawnedTimeMin = 99999f;
		parent.SpawnedTimeMax = 99999f;
		parent.DespawnedTimeMin = 99999f;
		parent.DespawnedTimeMax = 99999f;

		// A copy, so the new rarity preset does not touch the Robe's own setup.
		Setup = Object.Instantiate(robe);
		Setup.name = PrefabName;

		var preset = ScriptableObject.CreateInstance<RarityPreset>();
		preset.name = "Rarity - 1.76 MHz";
		preset.chance = Plugin.Rarity.Value;
		Setup.rarityPreset = preset;
		Object.DontDestroyOnLoad(Setup);
		Object.DontDestroyOnLoad(preset);

		var content = ScriptableObject.CreateInstance<EnemyContent>();
		// These private fields are filled by name through reflection and must match REPOLib's
		// EnemyContent.
		AccessTools.Field(typeof(EnemyContent), "_setup").SetValue(content, Setup);
		AccessTools.Field(typeof(EnemyContent), "_spawnObjects").SetValue(content, new List<GameObject> { prefab });
		Enemies.RegisterEnemy(content);

		Plugin.Log.LogInfo($"Registered 1.76 MHz (difficulty tier {Plugin.Difficulty.Value}).");
	}

	// Swaps the Robe's grabbable colliders for a single sphere, so the body can be grabbed and
	// pushed as one ball.
	private static void RebuildBody(EnemyRigidbody erb)
	{
		var root = erb.transform;

		var layer = -1;
		foreach (var c in root.GetComponentsInChildren<Collider>(true))
		{
			// Triggers, the player-collision collider and colliders without the grab tag stay as
			// they are.
			if (c.isTrigger || c == erb.playerCollision || !c.CompareTag("Phys Grab Object")) continue;
			// The new sphere takes the layer of the first grab collider removed, or the named
			// layer if none was found.
			if (layer < 0) layer = c.gameObject.layer;
			var go = c.gameObject;
			Object.DestroyImmediate(c);
			// A grab collider left without any collider goes as well.
			if (!go.GetComponent<Collider>() && go.GetComponent<PhysGrabObjectCollider>() is { } grabCollider)
				Object.DestroyImmediate(grabCollider);
		}
		if (layer < 0) layer = LayerMask.NameToLayer("PhysGrabObject");
		var body = new GameObject("1.76 MHz Body") { layer = layer, tag = "Phys Grab Object" };
		body.transform.SetParent(root, false);
		var sphere = body.AddComponent<SphereCollider>();
		sphere.radius = Radius;
		body.AddComponent<PhysGrabObjectCollider>();

		// No gravity, and no stun from falling or being grabbed.
		erb.gravity = false;
		erb.stunFromFall = false;
		erb.grabStun = false;
		erb.grabTimeMax = 60f;

		// The follow target lifted up off the ground.
		var enemyTransform = erb.enemy ? erb.enemy.transform : null;
		// Moved only when it belongs to the enemy, and then placed Hover (1.5) above it.
		if (erb.followTarget && enemyTransform && erb.followTarget.IsChildOf(enemyTransform))
			erb.followTarget.position = enemyTransform.position + Vector3.up * Hover;

		var rb = root.GetComponent<Rigidbody>();
		if (rb)
		{
			rb.linearDamping = 4f;
			// Setting this stops Unity recomputing it from the colliders. It stays at the origin,
			// where the sphere is centred.
			rb.centerOfMass = Vector3.zero;
		}
	}

	// The cloud of particles it is made of, hung off the body.
	private static GameObject BuildModel(Material baseMat, Transform body, out ParticleSystem[] parts)
	{
		var bodyLayer = body.gameObject.layer;
		var core = new GameObject("1.76 MHz Model") { layer = bodyLayer };
		core.transform.SetParent(body, false);

		// The order is rate, life range, size range and radius. About rate × mean life are alive
		// at once: Static 30 × 0.425 ≈ 13, Core 30 × 0.25 ≈ 7.5.
		parts = new[]
		{
			Particles(core.transform, "Static", "mhz_static0", 30, 0.25f, 0.60f, 0.10f, 0.24f, Radius, line: false, bodyLayer, grey: true),
			Particles(core.transform, "Pixels", "mhz_fleck", 45, 0.12f, 0.40f, 0.03f, 0.09f, Radius * 1.05f, line: false, bodyLayer, grey: false),
			Particles(core.transform, "Lines", "mhz_line", 10, 0.06f, 0.18f, 0.30f, 0.80f, Radius * 0.9f, line: true, bodyLayer, grey: false),
			Particles(core.transform, "Core", "mhz_static2", 30, 0.15f, 0.35f, 0.22f, 0.42f, Radius * 0.3f, line: false, bodyLayer, grey: true),
		};
		// The core a brighter white.
		var coreMain = parts[3].main;
		// parts[3] is Core, so this is tied to the order above.
		coreMain.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 1f, 0.95f), new Color(0.80f, 0.82f, 0.90f, 0.85f));

		return core;
	}

	// One layer of the particle cloud: short-lived particles scattered through a sphere.
	internal static ParticleSystem Particles(Transform parent, string name, string tex, float rate,
		float lifeMin, float lifeMax, float sizeMin, float sizeMax, float radius, bool line, int layer, bool grey)
	{
		var holder = new GameObject(name) { layer = layer };
		holder.transform.SetParent(parent, false);
		var p = holder.AddComponent<ParticleSystem>();

		// Stopped while it is set up, and started again at the end.
		p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

		var main = p.main;
		main.loop = true;
		main.playOnAwake = true;
		main.maxParticles = 400;
		main.startLifetime = new ParticleSystem.MinMaxCurve(lifeMin, lifeMax);
		main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.08f);
		// Local space, so the cloud moves with the body instead of trailing behind.
		main.simulationSpace = ParticleSystemSimulationSpace.Local;
		if (line)
		{
			// Startsize left to curves in 3D separately, for it to be long and thin
			main.startSize3D = true;
			main.startSizeX = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
			main.startSizeY = new ParticleSystem.MinMaxCurve(0.03f, 0.06f);
			main.startSizeZ = 1f;
		}
		else
		{
			main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
		}

		if (grey)
		{
			main.startColor = new ParticleSystem.MinMaxGradient(
				new Color(0.75f, 0.75f, 0.8f, 0.55f), new Color(0.45f, 0.45f, 0.5f, 0.35f));
		}
		else
		{
			// Each particle takes one of the glitch colours at random.
			var grad = new Gradient { mode = GradientMode.Fixed };
			var keys = new GradientColorKey[Glitch.Length];
			// In Fixed mode each key fills the band up to its time: 0–1/6, then 1/6–2/6, and so
			// on. Every colour is equally likely. A gradient holds at most 8 colour keys, so
			// Glitch must stay within 8.
			for (int i = 0; i < Glitch.Length; i++) keys[i] = new GradientColorKey(Glitch[i], (i + 1f) / Glitch.Length);
			grad.SetKeys(keys, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
			main.startColor = new ParticleSystem.MinMaxGradient(grad) { mode = ParticleSystemGradientMode.RandomColor };
		}

		var emission = p.emission;
		emission.rateOverTime = rate;

		// Burst out of the whole ball of them rather than only off its surface, which is what left
		// an empty space at the middle.
		var shape = p.shape;
		shape.shapeType = ParticleSystemShapeType.Sphere;
		shape.radius = radius;
		// A thickness of 1 emits through the whole volume; 0 would emit only from the surface.
		shape.radiusThickness = 1f;

		// Fades in, flickers, and fades out again.
		var col = p.colorOverLifetime;
		col.enabled = true;
		var fade = new Gradient();
		fade.SetKeys(
			new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
			new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, 0.10f), new GradientAlphaKey(0.2f, 0.4f), new GradientAlphaKey(1, 0.6f), new GradientAlphaKey(0, 1) });
		col.color = fade;

		var mat = Fx.Mat(tex);
		var renderer = holder.GetComponent<ParticleSystemRenderer>();
		renderer.sharedMaterial = mat;
		renderer.renderMode = ParticleSystemRenderMode.Billboard;
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		p.Play();
		return p;
	}

	// Red, green, blue, magenta, cyan and white.
	internal static readonly Color[] Glitch =
	{
		new(0.95f, 0.2f, 0.18f),
		new(0.25f, 0.9f, 0.45f),
		new(0.3f, 0.4f, 1f),
		new(0.9f, 0.3f, 0.85f),
		new(0.3f, 0.9f, 0.95f),
		new(0.9f, 0.9f, 0.9f),
	};
}
