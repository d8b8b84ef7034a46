using System.Collections.Generic;
using UnityEngine;

namespace MHz176;

// Particle materials, one per texture, made once and shared by every giant.
internal static class Fx
{
	private static readonly Dictionary<string, Material> mats = new();

	internal static Material Mat(string tex)
	{
		if (mats.TryGetValue(tex, out var cached) && cached) return cached;
		return mats[tex] = new Material(Shader.Find("Particles/Standard Unlit")) { name = "1.76 MHz " + tex, mainTexture = Assets.LoadTexture(tex) };
	}
}
