using HarmonyLib;
using UnityEngine;

namespace MHz176;

[HarmonyPatch]
static class Patches
{
    // before the director's own Awake, where it walks its own enemy lists
    [HarmonyPatch(typeof(EnemyDirector), "Awake")]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.VeryHigh)]
    static void BuildBeforeDirector(EnemyDirector __instance)
    {
        // A failure is logged instead of thrown, so the director's Awake still runs.
        try { Builder.BuildAndRegister(__instance); }
        catch (System.Exception e) { Plugin.Log.LogError("Failed to build 1.76 MHz: " + e); }
    }

    // when the settings ask for it, the giant takes the current slot of the
    // level's enemy list, or is appended if the list is already used up
    [HarmonyPatch(typeof(EnemyDirector), "AmountSetup")]
    [HarmonyPostfix]
    static void Force(EnemyDirector __instance)
    {
        if (!Plugin.AlwaysSpawn.Value || !Builder.Setup) return;
        System.Collections.Generic.List<EnemySetup> list = __instance.enemyList;
        int i = __instance.enemyListIndex;
        // Appending also raises totalAmount, so the extra enemy is counted.
        if (i < list.Count) list[i] = Builder.Setup;
        else { list.Add(Builder.Setup); __instance.totalAmount++; }
    }
}

// one tell line at a time, cleared after its time runs out
static class Tell
{
    static string? showing;
    static float until;

    /// <summary>
    /// Null once the time runs out, so callers can tell the HUD line is free.
    /// </summary>
    internal static string? ShowingNow =>
        showing != null && Time.time < until ? showing : null;

    internal static void Local(string text, float seconds = 3f)
    {
        if (!ItemInfoUI.instance) return;
        showing = text; until = Time.time + seconds;
        ItemInfoUI.instance.ItemInfoText(null, text);
    }

    // re-offer each frame while ours: the item HUD clears on its own
    internal static void Tick()
    {
        string? s = ShowingNow;
        if (s != null && ItemInfoUI.instance)
            ItemInfoUI.instance.ItemInfoText(null, s);
    }
}
