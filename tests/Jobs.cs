/*
 * Tests that drive the plug-in through a scripted game and check what it logs, prints and leaves
 * in the scene. Each class derives from Run, which gives every test a fresh scene, default
 * settings and captured console output. Play builds a level and feeds it commands such as "wait",
 * "extract", "enter", "hit" and "grab". Most assertions then search that output or query
 * components and meshes found in the scene.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using HarmonyLib;
using MHz176;
using UnityEngine;
using Xunit;

namespace Tests;

public class Loading : Run
{
	[Fact]
	public void TheLoaderBindsTheSettingsFromTheConfigFileAndPatchesTheDirector()
	{
		// 40 is the value from the config file that Run writes before loading.
		Assert.Equal(40, Plugin.Health.Value);
		var file = File.ReadAllLines("BepInEx/config/MHz176.cfg");
		// Run wrote one setting, so the other twelve of the thirteen entries here were written out
		// by binding, with their defaults.
		Assert.Equal(13, file.Count(l => l.Contains(" = ")));
		Assert.Contains("SpreadSeconds = 10", file);
		// Both patches must be owned by the plug-in's Guid: a prefix on Awake and a postfix on
		// AmountSetup.
		Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyDirector), "Awake")).Prefixes.Select(p => p.owner));
		Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyDirector), "AmountSetup")).Postfixes.Select(p => p.owner));
	}

	[Fact]
	public void AdpcmCodesStepThePredictorLowNibbleFirst()
	{
		// Adpcm is private and static, so reflection is the only way to reach it.
		var decode = typeof(Plugin).Assembly.GetType("MHz176.Assets").GetMethod("Adpcm", BindingFlags.NonPublic | BindingFlags.Static);
		// Code 5 at step 7 adds 8 and moves the index to 4; code 7 at step 11 adds 19 and moves it to 12;
		// code 8, the sign bit alone, takes off step 23 / 8.
		var samples = (float[])decode.Invoke(null, new object[] { new byte[] { 3, 0, 0, 0, 0x75, 0x08 } });
		// Scaling by 32768 gives back the running predictor: 0+8=8, 8+19=27, 27-2=25.
		Assert.Equal(new[] { 8, 27, 25 }, samples.Select(s => (int)(s * 32768)));
	}
}

public class Registering : Run
{
	[Fact]
	public void TheWakingDirectorBuildsTheGiantFromTheRobeAndRegistersIt()
	{
		// With the tier set to 5, the setup lands in enemiesDifficulty3, and the log reports tier
		// 5.
		Plugin.Difficulty.Value = 5;
		var director = Game.Wake(Game.Enemy("Robe"), Game.Enemy("Shade"));
		var setup = Assert.Single(director.enemiesDifficulty3);
		Assert.Equal("Enemy - 1.76 MHz", setup.name);
		Assert.Contains("[Info : 1.76 MHz] Registered 1.76 MHz (difficulty tier 5).", Output);
		var prefab = setup.spawnObjects[0].Prefab;
		// The copy keeps none of the Robe's AI; it has exactly one sphere collider and one grab
		// collider.
		Assert.Empty(prefab.GetComponentsInChildren<EnemyRobe>(true));
		Assert.Single(prefab.GetComponentsInChildren<SphereCollider>(true));
		Assert.Single(prefab.GetComponentsInChildren<PhysGrabObjectCollider>(true));
		var ai = prefab.GetComponentInChildren<MhzAI>(true);
		Assert.True(ai.model);
		Assert.Equal(4, ai.parts.Length);
		// Health comes from the config file's 40, not from the Robe.
		Assert.Equal(40, prefab.GetComponentInChildren<EnemyHealth>(true).health);
		// Built once; directors that wake later are given it too.
		Assert.Contains(setup, Game.Wake(Game.Enemy("Crawler")).enemiesDifficulty3);
	}

	[Fact]
	public void WithoutARobeTheErrorIsLoggedAndTheDirectorStillWakes()
	{
		var director = Game.Wake(Game.Enemy("Shade"), Game.Enemy("Crawler"));
		// The exception text is logged at Error level, and waking goes on.
		Assert.Contains("[Error: 1.76 MHz] Failed to build 1.76 MHz: System.Exception: Could not find REPO's Robe enemy", Output);
		// AmountSetup still picks a single vanilla setup.
		Assert.StartsWith("Enemy - ", Assert.Single(director.enemyList).name);
		Assert.DoesNotContain(director.enemyList, s => s.name.Contains("1.76"));
	}

	[Fact]
	public void AlwaysSpawnTakesTheCurrentSlotOrIsAppended()
	{
		var director = Game.Wake(Game.Enemy("Robe"), Game.Enemy("Shade"));
		Assert.Equal(new[] { "Enemy - 1.76 MHz" }, director.enemyList.Select(s => s.name));
		// AlwaysSpawn is on by default, so the giant takes the one slot and the total stays at 1.
		Assert.Equal(1, director.totalAmount);
		// With the tier-2 pool emptied, there is no vanilla pick left, so the giant is appended
		// rather than taking a slot; the list and the total are unchanged.
		director.enemiesDifficulty2.Clear();
		director.AmountSetup();
		Assert.Equal(new[] { "Enemy - 1.76 MHz" }, director.enemyList.Select(s => s.name));
		Assert.Equal(1, director.totalAmount);
		Plugin.AlwaysSpawn.Value = false;
		director.AmountSetup();
		// With AlwaysSpawn off and the pool still empty, nothing is added.
		Assert.Empty(director.enemyList);
	}
}

public class Waking : Run
{
	[Fact]
	public void TheDormantGiantMurmursEveryThirtySecondsEveryThirdTimeTwice()
	{
		// Murmurs at 30, 60 and 90 s give three plays of mhz_default, and the third also plays
		// mhz_default2.
		Play("wait 91");
		Assert.Equal(3, Count("sound mhz_default"));
		Assert.Equal(1, Count("sound mhz_default2"));
		Assert.DoesNotContain("wakes", Output);
	}

	[Fact]
	public void ItWakesAtHalfTheExtractionPointsAndItsHumGrows()
	{
		// One of four points is not yet half, so the second extract is what wakes it.
		var game = Play(4, "extract", "wait 1");
		Assert.DoesNotContain("wakes", Output);
		game.Command("extract");
		game.Command("wait 1");
		Assert.Contains("[Info : 1.76 MHz] 1.76 MHz: wakes.", Output);
		// The hum is the AudioSource playing mhz_active; its volume and maxDistance are captured
		// here and must both be larger ten seconds later.
		var hum = Object.FindObjectsOfType<AudioSource>().Single(s => s.clip.name == "mhz_active");
		var (volume, reach) = (hum.volume, hum.maxDistance);
		game.Command("wait 10");
		Assert.True(hum.volume > volume && hum.maxDistance > reach);
	}

	[Fact]
	public void WithOneExtractionPointItWakesAfterSingleDelay()
	{
		Plugin.SingleDelay.Value = 20f;
		// At 19 s it is still dormant; by 21 s it has passed the 20 s delay.
		var game = Play(1, "wait 19");
		Assert.DoesNotContain("wakes", Output);
		game.Command("wait 2");
		Assert.Contains("wakes", Output);
	}

	[Fact]
	public void HurtingItWakesIt()
	{
		Play("hit 1", "wait 1");
		Assert.Contains("wakes", Output);
		Assert.Contains("sound mhz_active", Output);
	}

	[Fact]
	public void AwakeItReachesOneMoreModuleEverySpreadSecondsNearestFirstNeverTheTruck()
	{
		Plugin.SpreadSeconds.Value = 10f;
		// A module is reached at waking and another after 10 s, so two are reached by 12 s.
		var game = Play("extract", "wait 12");
		// The last two modules, with no face between them.
		Assert.Contains("1.76 MHz: 2 room(s) reached, wrapped in 8 face(s) of static.", Output);
		Assert.All(Static(), v => Assert.True(v.x > 15f));
		game.Command("wait 40");
		Assert.Contains("1.76 MHz: 4 room(s) reached, wrapped in 14 face(s) of static.", Output);
		// After 52 s more would be due, but it stops at four of the five modules; every vertex
		// lies beyond x 5, so the remaining module gets no static.
		Assert.All(Static(), v => Assert.True(v.x > 5f));
	}
}

public class Static : Run
{
	[Fact]
	public void InsideTheStaticThePlayerIsHurtAndSeesSnowUntilSteppingOut()
	{
		var game = Play("extract", "wait 2", "enter 4", "wait 5");
		// Five seconds in module 4 take health from 100 to 90, and stepping into module 0 stops
		// the loss.
		Assert.Equal(90, game.Player.playerHealth.health);
		Assert.Contains("snow on", Output);
		Assert.Contains("sound mhz_static", Output);
		game.Command("enter 0");
		game.Command("wait 5");
		Assert.Equal(90, game.Player.playerHealth.health);
		Assert.Equal("snow off", Output.Split('\n').Last(l => l.StartsWith("snow")).TrimEnd());
	}

	[Fact]
	public void DamageZeroHurtsNobodyAndScreenStaticZeroShowsNoSnow()
	{
		Plugin.Damage.Value = 0;
		Plugin.ScreenStatic.Value = 0f;
		var game = Play("extract", "wait 2", "enter 4", "wait 5");
		Assert.Equal(100, game.Player.playerHealth.health);
		Assert.DoesNotContain("snow on", Output);
	}

	[Fact]
	public void HeldWithoutABreakForAppeaseSecondsItFallsSilentAndWakesLater()
	{
		Plugin.AppeaseSeconds.Value = 5f;
		Plugin.WakeMin.Value = Plugin.WakeMax.Value = 10f;
		// The drop breaks the hold, so only the final 4 s count against the 5 s needed.
		var game = Play("extract", "wait 2", "enter 4", "grab", "wait 3", "drop", "wait 0.5", "grab", "wait 4");
		Assert.Contains("hud \"Hold on to it...\"", Output);
		Assert.DoesNotContain("calmed", Output);
		game.Command("wait 1.5");
		Assert.Contains("[Info : 1.76 MHz] 1.76 MHz: calmed.", Output);
		Assert.Contains("hud \"The voice falls silent.\"", Output);
		Assert.Contains("static in 0 module(s); hum off; giant active", game.Status());
		// WakeMin equal to WakeMax makes the re-wake delay exactly 10 s, so 11 s is enough for a
		// second "wakes" line.
		game.Command("wait 11");
		Assert.Equal(2, Count("[Info : 1.76 MHz] 1.76 MHz: wakes."));
	}

	[Fact]
	public void KilledItCalmsAndTheHostDespawnsIt()
	{
		// A hit of 40 matches the configured health, so the giant is killed.
		var game = Play("extract", "wait 2", "hit 40", "wait 1");
		Assert.Contains("static in 0 module(s); hum off; giant despawned", game.Status());
	}

	[Fact]
	public void InMultiplayerTheChangesGoThroughThePhotonView()
	{
		// With multiplayer on, waking and spreading are sent as RPCs to All.
		SemiFunc.multiplayer = true;
		var game = Play("extract", "wait 2");
		Assert.Contains("rpc Mhz_WakeRPC All", Output);
		Assert.Contains("rpc Mhz_SpreadRPC All", Output);
		Assert.Contains("static in 1 module(s); hum on", game.Status());
	}
}
