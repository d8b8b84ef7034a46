/*
 * Reads named resources embedded in the assembly and turns them into Unity meshes, textures and
 * mono audio clips, then builds spatial audio sources and plain, matte materials from them. Every
 * loader reads its data through Bytes, which adds the "MHz176." prefix to the name. Meshes and
 * clips are kept in two dictionaries keyed by base name. Textures are not cached, so each call
 * makes a new one. Audio sources send their sound to a mixer group that is looked up from the
 * game's AudioManager and kept once it is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

namespace MHz176;

// Pulled out of the assembly's resources. Meshes and sounds are loaded once and shared from then on.
internal static class Assets
{
	/// <summary>
	/// Every clip is created at this rate, and both decoders output mono samples. Data recorded at
	/// any other rate would play at the wrong pitch and speed.
	/// </summary>
	private const int SoundRate = 24000;

	// SFX output group, found off REPO's own mixer so it honours the game's volume settings
	// rather than coming out at full regardless.
	private static AudioMixerGroup mixer;

	/// <summary>
	/// The `&amp;&amp; cached` checks in the loaders use Unity's null test, so a mesh or clip that
	/// has been destroyed is rebuilt instead of being handed back.
	/// </summary>
	private static readonly Dictionary<string, Mesh> meshes = new();
	private static readonly Dictionary<string, AudioClip> sounds = new();

	private static readonly int[] AdpcmSteps =
	{
		7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
		50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253,
		279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166,
		1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026,
		4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635,
		13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767,
	};

	/// <summary>
	/// Indexed by the three magnitude bits of a code. Magnitudes 0–3 lower the step index by one,
	/// and 4–7 raise it by 2, 4, 6 or 8.
	/// </summary>
	private static readonly int[] AdpcmIndex = { -1, -1, -1, -1, 2, 4, 6, 8 };

	internal static byte[] Bytes(string name)
	{
		// For example, LoadMesh("x") reads the resource "MHz176.x.mesh".
		using var stream = typeof(Assets).Assembly.GetManifestResourceStream("MHz176." + name);
		if (stream == null) throw new System.IO.FileNotFoundException("Embedded asset missing: " + name);
		var buffer = new byte[stream.Length];
		// Read can return fewer bytes than were asked for, so it is called until the buffer is
		// full.
		var read = 0;
		while (read < buffer.Length) read += stream.Read(buffer, read, buffer.Length - read);
		return buffer;
	}

	internal static Mesh LoadMesh(string name)
	{
		if (meshes.TryGetValue(name, out var cached) && cached) return cached;
		var bytes = Bytes(name + ".mesh");
		// Layout: vertex count, index count, then positions (12 bytes each), normals (12), UVs (8)
		// and indices (4). With 3 vertices and 3 indices the data takes 8+36+36+24+12 = 116 bytes.
		var count = BitConverter.ToInt32(bytes, 0);
		var indices = BitConverter.ToInt32(bytes, 4);
		var offset = 8;
		var verts = new Vector3[count];
		var normals = new Vector3[count];
		var uvs = new Vector2[count];
		var tris = new int[indices];

		for (int i = 0; i < count; i++) { verts[i] = new Vector3(F(bytes, offset), F(bytes, offset + 4), F(bytes, offset + 8)); offset += 12; }
		for (int i = 0; i < count; i++) { normals[i] = new Vector3(F(bytes, offset), F(bytes, offset + 4), F(bytes, offset + 8)); offset += 12; }
		for (int i = 0; i < count; i++) { uvs[i] = new Vector2(F(bytes, offset), F(bytes, offset + 4)); offset += 8; }
		for (int i = 0; i < indices; i++) { tris[i] = BitConverter.ToInt32(bytes, offset); offset += 4; }

		var mesh = new Mesh { name = name };
		// A 16-bit index buffer cannot address vertices past 65535. The format is set here, before
		// the triangles are assigned.
		if (count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = tris;
		// Only the bounds are derived. The normals come from the file as they are.
		mesh.RecalculateBounds();
		return meshes[name] = mesh;
	}

	private static float F(byte[] b, int o) => BitConverter.ToSingle(b, o);

	internal static Texture2D LoadTexture(string name)
	{
		// LoadImage resizes the texture to the PNG's own dimensions and fills in the mip levels.
		var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: true) { name = name, wrapMode = TextureWrapMode.Clamp };
		ImageConversion.LoadImage(tex, Bytes(name + ".png"));
		return tex;
	}

	// A 1-D ramp: point-filtered, so each colour keeps its own band instead of bleeding into the next.
	internal static Texture2D LoadPalette(string name)
	{
		// Without mipmaps, distant sampling cannot average neighbouring bands together.
		var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false) { name = name, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Point };
		ImageConversion.LoadImage(tex, Bytes(name + ".png"));
		return tex;
	}

	internal static AudioClip LoadSound(string name)
	{
		if (sounds.TryGetValue(name, out var cached) && cached) return cached;
		float[] samples;
		// The ADPCM version is used when it exists. Otherwise the loader falls back to raw 16-bit
		// PCM.
		if (Has(name + ".adpcm"))
		{
			samples = Adpcm(Bytes(name + ".adpcm"));
		}
		else
		{
			var raw = Bytes(name + ".pcm");
			samples = new float[raw.Length / 2];
			// Each byte pair is one signed sample scaled into [-1, 1). For example, 16384 becomes
			// 0.5 and -32768 becomes -1. An odd trailing byte is dropped.
			for (int i = 0; i < samples.Length; i++) samples[i] = BitConverter.ToInt16(raw, i * 2) / 32768f;
		}
		var clip = AudioClip.Create(name, samples.Length, 1, SoundRate, stream: false);
		clip.SetData(samples, 0);
		return sounds[name] = clip;
	}

	private static bool Has(string name) => typeof(Assets).Assembly.GetManifestResourceInfo("MHz176." + name) != null;

	// IMA ADPCM, low nibble first.
	private static float[] Adpcm(byte[] bytes)
	{
		// A sample count comes first, then two codes per byte. The predictor and step index both
		// start at zero.
		var n = BitConverter.ToInt32(bytes, 0);
		var output = new float[n];
		int predictor = 0, index = 0;
		for (int i = 0; i < n; i++)
		{
			// Sample i uses byte 4 + i/2: the low nibble for even i and the high nibble for odd i.
			// For example, i=3 reads byte 5 shifted right by 4.
			var code = (bytes[4 + (i >> 1)] >> ((i & 1) * 4)) & 0xF;
			var step = AdpcmSteps[index];
			// For step 16 and code 5: 2 + 16 (bit 4) + 4 (bit 1) = 22.
			var diff = step >> 3;
			if ((code & 4) != 0) diff += step;
			if ((code & 2) != 0) diff += step >> 1;
			if ((code & 1) != 0) diff += step >> 2;
			// Bit 8 is the sign. The clamp keeps the result within 16-bit range.
			predictor = Mathf.Clamp((code & 8) != 0 ? predictor - diff : predictor + diff, -32768, 32767);
			// Keeps the index within 0..88, so it never falls outside AdpcmSteps.
			index = Mathf.Clamp(index + AdpcmIndex[code & 7], 0, 88);
			output[i] = predictor / 32768f;
		}
		return output;
	}

	// Spatial, with a linear falloff out to the given distance.
	private static AudioSource Source(string label, AudioClip clip, Transform parent, float volume, float maxDistance)
	{
		var go = new GameObject("MHz176 " + label + " " + (clip ? clip.name : "?"));
		// With false, the source stays at the parent's local origin and moves with it.
		go.transform.SetParent(parent, false);
		var s = go.AddComponent<AudioSource>();
		s.clip = clip;
		s.volume = volume;
		s.spatialBlend = 1f;
		s.rolloffMode = AudioRolloffMode.Linear;
		// Full volume within 1.5 units, falling linearly to silence at maxDistance.
		s.minDistance = 1.5f;
		s.maxDistance = maxDistance;
		s.dopplerLevel = 0f;
		// Null until AudioManager exists, in which case the sound plays without a mixer group.
		s.outputAudioMixerGroup = Mixer;
		return s;
	}

	private static AudioMixerGroup Mixer
	{
		get
		{
			// Only a group that was found gets cached. A null result is looked up again on the
			// next call.
			if (mixer) return mixer;
			if (AudioManager.instance && AudioManager.instance.SoundMasterGroup)
			{
				// The "Sound Effects" group if the mixer has one, otherwise the master group.
				var matches = AudioManager.instance.SoundMasterGroup.audioMixer.FindMatchingGroups("Sound Effects");
				mixer = matches.Length > 0 ? matches[0] : AudioManager.instance.SoundMasterGroup;
			}
			return mixer;
		}
	}

	internal static void Play(AudioClip clip, Transform follow, float volume = 1f, float maxDistance = 15f)
	{
		// No object is created for a null or destroyed clip.
		if (!clip) return;
		var source = Source("Sound", clip, follow, volume, maxDistance);
		source.Play();
		// The extra 0.2 s gives the clip time to finish before its object is removed.
		Object.Destroy(source.gameObject, clip.length + 0.2f);
	}

	// Something that carries until told otherwise, started at a random point in the clip.
	internal static AudioSource Loop(AudioClip clip, Transform follow, float volume = 1f, float maxDistance = 15f)
	{
		// Unlike Play, the source is created and returned even with no clip. The caller owns it
		// and has to destroy it.
		var source = Source("Loop", clip, follow, volume, maxDistance);
		source.loop = true;
		if (clip)
		{
			// A random start keeps several loops of the same clip from sounding in step.
			source.time = UnityEngine.Random.Range(0f, clip.length);
			source.Play();
		}
		return source;
	}

	// A copy of the game's material with our texture on it, minus anything shiny or glowing:
	// normal, metallic and gloss maps are cleared and emission turned off.
	internal static Material MakeMaterial(Material baseMat, string name, Texture2D albedo, float smoothness = 0.15f)
	{
		// Copying keeps the game's shader and settings. Standard is used only when no base
		// material is given.
		var m = baseMat ? new Material(baseMat) : new Material(Shader.Find("Standard"));
		m.name = name;

		// Shaders name these slots differently. Only the names a shader has get set.
		foreach (var slot in new[] { "_BaseTexture", "_MainTex", "_BaseMap", "_AlbedoTexture" })
			if (m.HasProperty(slot)) m.SetTexture(slot, albedo);

		foreach (var slot in new[] { "_NormalTexture", "_BumpMap" })
			if (m.HasProperty(slot)) m.SetTexture(slot, null);

		foreach (var slot in new[] { "_BaseColor", "_Color", "_AlbedoColor" })
			if (m.HasProperty(slot)) m.SetColor(slot, Color.white);

		foreach (var slot in new[] { "_MetallicTexture", "_SmoothnessTexture", "_MetallicGlossMap", "_SpecGlossMap" })
			if (m.HasProperty(slot)) m.SetTexture(slot, null);
		// Clearing the maps alone would leave the shader variants that sample them still enabled.
		m.DisableKeyword("_METALLICGLOSSMAP");
		m.DisableKeyword("_SPECGLOSSMAP");
		m.DisableKeyword("_NORMALMAP");

		if (m.HasProperty("_SmoothnessTextureChannel")) m.SetFloat("_SmoothnessTextureChannel", 0f);
		if (m.HasProperty("_GlossMapScale")) m.SetFloat("_GlossMapScale", 1f);
		if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
		foreach (var prop in new[] { "_Smoothness", "_Glossiness" })
			if (m.HasProperty(prop)) m.SetFloat(prop, smoothness);

		if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);
		if (m.HasProperty("_EmissionTexture")) m.SetTexture("_EmissionTexture", null);
		// Reset so the texture maps exactly once across the mesh's UVs.
		if (m.HasProperty("_TilingX")) { m.SetFloat("_TilingX", 1f); m.SetFloat("_TilingY", 1f); }
		if (m.HasProperty("_OffsetX")) { m.SetFloat("_OffsetX", 0f); m.SetFloat("_OffsetY", 0f); }
		return m;
	}
}
