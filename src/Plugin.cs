using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace MHz176;

// The start: BepInEx makes this when it loads the plug-in, and its Awake reads the settings and patches the game.
[BepInPlugin(Guid, "1.76 MHz", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
	public const string Guid = "MHz176";

	internal static ManualLogSource Log;

	internal static ConfigEntry<int> Health, Difficulty, Damage;
	internal static ConfigEntry<float> Rarity, WakeMin, WakeMax, SingleDelay, SpreadSeconds, AppeaseSeconds, DamageSeconds, Volume, ScreenStatic;
	internal static ConfigEntry<bool> AlwaysSpawn;

	private void Awake()
	{
		Log = Logger;
		Health = Config.Bind("General", "Health", 100, "Health of the giant.");
		Difficulty = Config.Bind("General", "Difficulty", 2, "The difficulty tier it spawns in, 1 to 3.");
		Rarity = Config.Bind("General", "Rarity", 30f, "Its chance of being picked among the enemies of its tier.");
		AlwaysSpawn = Config.Bind("General", "AlwaysSpawn", false, "Put it in every level.");
		WakeMin = Config.Bind("General", "WakeMin", 120f, "Fewest seconds before it wakes again on its own.");
		WakeMax = Config.Bind("General", "WakeMax", 300f, "Most seconds before it wakes again on its own.");
		SingleDelay = Config.Bind("General", "SingleDelay", 120f, "Seconds before it wakes in a level with a single extraction point.");
		SpreadSeconds = Config.Bind("General", "SpreadSeconds", 10f, "Seconds between the static reaching one more room.");
		AppeaseSeconds = Config.Bind("General", "AppeaseSeconds", 5f, "Seconds it must be held without a break to fall silent.");
		Damage = Config.Bind("General", "Damage", 5, "Damage to a player inside the static each tick; 0 turns it off.");
		DamageSeconds = Config.Bind("General", "DamageSeconds", 2f, "Seconds between damage ticks inside the static.");
		Volume = Config.Bind("General", "Volume", 1f, "Loudness of its sounds.");
		ScreenStatic = Config.Bind("General", "ScreenStatic", 0.5f, "Opacity of the snow on screen inside the static; 0 turns it off.");
		new Harmony(Guid).PatchAll();
		Log.LogInfo("Loaded.");
	}
}
