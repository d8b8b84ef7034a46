/*
 * An enemy that lies dormant, wakes when hurt or once half the level's extraction points are done,
 * and then reaches a growing number of nearby rooms. The host makes every decision (trigger, wake,
 * spreading, calming) and sends it as an RPC to every client. Each client then rebuilds the same
 * set of rooms from the shared count and wake point, and wraps those rooms in static meshes. Each
 * client also hurts its own player while that player stands inside the static, and grows the hum,
 * particles and glow. Quiet ties it together: it clears the rooms and then calls Shells, so the
 * static meshes go when the giant is calmed, killed or despawned. The nested Screen adds a
 * full-screen snow overlay while any instance reports the local player inside.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace MHz176;

public class MhzAI : MonoBehaviour
{
    /// <summary>
    /// The hum, glow, murmurs and awake jitter all attach to this transform; At falls back to the
    /// component's own transform when it is unset.
    /// </summary>
    [SerializeField] internal Transform model;

    /// <summary>
    /// These emitters are indexed in step with Rates and AwakeMore, so only the first four have
    /// their rate and size scaled. parts[0] also receives the cycling static materials.
    /// </summary>
    [SerializeField] internal ParticleSystem[] parts;
    /// <summary>
    /// Created on the first flicker tick in Visuals and parented to model.
    /// </summary>
    Light glow;

    // how big it grows once awake
    const float AwakeSize = 1.8f;
    // how far the static shell sits inside a room volume's faces
    const float Inset = 0.15f;
    /// <summary>
    /// World units per texture repeat in AddFace: a face 6 units wide (|du| = 3) gets u running
    /// from 0 to 2.
    /// </summary>
    const float Tile = 3f;
    // each emitter's shape radius and start size at grow 1
    float[] baseRadius;
    /// <summary>
    /// For an emitter with 3D start size, only the X axis is captured and scaled.
    /// </summary>
    ParticleSystem.MinMaxCurve[] baseSize;
    Enemy enemy;
    PhotonView view;
    bool awake;
    /// <summary>
    /// Set from the host's RPC; Rooms takes this many of the sorted candidate modules.
    /// </summary>
    int spread;                 // how many rooms it has reached
    Vector3 center;             // where it woke and spreads from
    /// <summary>
    /// Read by Shells to build meshes and by InStatic to decide damage.
    /// </summary>
    readonly HashSet<Module> rooms = new();
    /// <summary>
    /// Rebuilt on every Rooms call and used only to order the candidates.
    /// </summary>
    readonly Dictionary<Module, Vector3> roomMid = new();

    // rebuilds one static mesh per reached room over the faces of its room
    // volumes, leaving out faces that open onto another reached volume
    void Shells()
    {
        // Meshes made with new Mesh are objects of their own, so each one is destroyed alongside
        // its GameObject before the rebuild.
        foreach (GameObject g in shells.Values)
        {
            if (g) { Destroy(g.GetComponent<MeshFilter>().sharedMesh); Destroy(g); }
        }
        shells.Clear();
        if (rooms.Count == 0) return;
        // Every collider of every reached module goes in here, so a face that opens onto a
        // neighbouring reached module is dropped, while a face onto an unreached module is kept.
        List<Collider> volumes = new();
        foreach (Module m in rooms)
        {
            if (!m) continue;
            foreach (RoomVolume r in m.GetComponentsInChildren<RoomVolume>())
            {
                foreach (Collider c in r.GetComponentsInChildren<Collider>())
                    volumes.Add(c);
            }
        }
        // each volume gives its four walls and its ceiling
        int faces = 0;
        foreach (Module m in rooms)
        {
            if (!m) continue;
            // One object per module, even if every face ends up culled; it is stored in shells at
            // the end of the loop.
            GameObject s = new("1.76 MHz Room Static");

            List<Vector3> v = new();
            List<Vector2> u = new();
            List<int> t = new();
            foreach (RoomVolume r in m.GetComponentsInChildren<RoomVolume>())
            {
                foreach (Collider c in r.GetComponentsInChildren<Collider>())
                {
                    // a box gives its own rotated half-extents, anything
                    // else its world bounds
                    Vector3 volumeCenter;
                    Vector3 ax, ay, az;
                    // Transforming the half-extents makes a rotated or scaled box give its true
                    // axes. Any other collider uses axis-aligned world bounds.
                    if (c is BoxCollider bc)
                    {
                        Transform tr = bc.transform;
                        volumeCenter = tr.TransformPoint(bc.center);
                        ax = tr.TransformVector(new(bc.size.x * 0.5f, 0, 0));
                        ay = tr.TransformVector(new(0, bc.size.y * 0.5f, 0));
                        az = tr.TransformVector(new(0, 0, bc.size.z * 0.5f));
                    }
                    else
                    {
                        Vector3 e = c.bounds.extents;
                        volumeCenter = c.bounds.center;
                        ax = new(e.x, 0, 0);
                        ay = new(0, e.y, 0);
                        az = new(0, 0, e.z);
                    }
                    // Each tuple is a face normal n (a half-extent, so volumeCenter + n is the
                    // face centre) and the two half-extents spanning that face. Only the ceiling
                    // is listed, not the floor.
                    foreach ((Vector3 n, Vector3 du, Vector3 dv) in new[]
                    {
                        (ax, az, ay), (-ax, az, ay),
                        (az, ax, ay), (-az, ax, ay),
                        (ay, ax, az),
                    })
                    {
                        Vector3 wn = n.normalized;
                        // another reached volume just past this face means
                        // it opens onto more room, not a wall
                        Vector3 probe = volumeCenter + n + wn * 0.5f;
                        bool covered = false;
                        foreach (Collider oc in volumes)
                        {
                            if (oc && oc != c
                                && (oc.ClosestPoint(probe) - probe).sqrMagnitude < 1e-4f)
                            {
                                covered = true;
                                break;
                            }
                        }
                        if (covered) continue;
                        // pulled in by the inset; walls also reach a little
                        // below the volume's floor
                        Vector3 u2 = du - du.normalized * Inset;
                        Vector3 v2 = dv - dv.normalized * Inset;
                        Vector3 mid = volumeCenter + n - wn * Inset;
                        // Only walls have the vertical half-extent ay as dv. For half = 2: hi =
                        // 1.85, lo = -2.6, the new half-height is 2.225, and mid moves by -0.375,
                        // so the wall spans from 2.6 below to 1.85 above the face centre.
                        if (n != ay)
                        {
                            float half = dv.magnitude;
                            float hi = half - Inset;
                            float lo = -half - 0.6f;
                            v2 = dv.normalized * (hi - lo) * 0.5f;
                            mid += dv.normalized * (hi + lo) * 0.5f;
                        }
                        AddFace(v, u, t, mid, u2, v2);
                        faces++;
                    }
                }
            }

            Mesh mesh = new();
            mesh.name = "1.76 MHz Room Static";
            // large rooms can exceed a 16-bit index buffer
            if (v.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(v);
            mesh.SetUVs(0, u);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            s.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = s.AddComponent<MeshRenderer>();
            // Every shell shares this one material, so each FlickerNoise change shows on all of
            // them at once.
            mr.sharedMaterial = NoiseMat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;

            shells[m] = s;
        }
        Plugin.Log.LogInfo($"1.76 MHz: {rooms.Count} room(s) reached, wrapped in {faces} face(s) of static.");
    }
    // one double-sided quad, its uvs tiling once every 3 units
    static void AddFace(List<Vector3> v, List<Vector2> u, List<int> t,
        Vector3 c, Vector3 du, Vector3 dv)
    {
        // The full width is twice the half-extent: |du| = 4.5 gives 9 units, or 3 repeats.
        float ru = du.magnitude * 2f / Tile;
        float rv = dv.magnitude * 2f / Tile;
        int b = v.Count;
        v.Add(c - du - dv); v.Add(c + du - dv); v.Add(c + du + dv); v.Add(c - du + dv);
        u.Add(new(0, 0)); u.Add(new(ru, 0)); u.Add(new(ru, rv)); u.Add(new(0, rv));
        // The first six indices wind the quad one way and the second six the other, so it shows
        // from both sides.
        t.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2,
                           b, b + 1, b + 2, b, b + 2, b + 3 });
    }

    // the shared noise material over the reached rooms' walls
    static Material? noiseMat;
    static Material NoiseMat
    {
        get
        {
            // Cached in a static, so every instance and every later level reuses it; Unity's null
            // check rebuilds it if it has been destroyed.
            if (noiseMat) return noiseMat;
            Texture2D tex = Assets.LoadTexture("mhz_noise");
            tex.wrapMode = TextureWrapMode.Repeat;
            // A copy, so the offset, scale and colour changes made in FlickerNoise leave the
            // source material alone.
            Material m = new(Fx.Mat("mhz_fleck"));
            m.name = "1.76 MHz Room Noise";
            m.mainTexture = tex;
            noiseMat = m;
            // Whichever of the two texture names the shader actually has gets the texture.
            foreach (string t in new[] { "_MainTex", "_BaseMap" })
            {
                if (noiseMat.HasProperty(t)) noiseMat.SetTexture(t, tex);
            }
            return noiseMat;
        }
    }

    // the noise visibly blinks and re-tiles, never steady
    static float nextNoise;
    /// <summary>
    /// The static timer caps updates at one per 0.05 s, however many instances call this each
    /// frame.
    /// </summary>
    static void FlickerNoise()
    {
        if (!noiseMat || Time.time < nextNoise) return;
        nextNoise = Time.time + 0.05f;
        Vector2 o = new(Random.value, Random.value);
        // A random sign on x mirrors the noise horizontally on about half the updates.
        Vector2 s = new Vector2(Random.value < 0.5f ? 1 : -1, 1) * 0.6f;
        Color c = new(1, 1, 1, Random.Range(0.3f, 0.55f));
        foreach (string t in new[] { "_MainTex", "_BaseMap" })
        {
            if (noiseMat.HasProperty(t)) { noiseMat.SetTextureOffset(t, o); noiseMat.SetTextureScale(t, s); }
        }
        if (noiseMat.HasProperty("_Color")) noiseMat.SetColor("_Color", c);
        if (noiseMat.HasProperty("_TintColor")) noiseMat.SetColor("_TintColor", c * 0.5f);
    }

    /// <summary>
    /// Per-emitter rates at grow 1. Awake at full grow, emitter 1 emits 45 × 3 × 1.8 × 1.5 = 364.5
    /// per second, or 72.9 during a dip.
    /// </summary>
    static readonly float[] Rates = { 30f, 45f, 10f, 30f };
    static readonly float[] AwakeMore = { 1.3f, 3f, 3f, 1f };
    float grow = 1f;
    readonly Dictionary<Module, GameObject> shells = new();

    float awakeSince;
    float nextFlicker;
    float nextMurmur;
    int murmurs;
    int frame;          // which of the four static materials is showing
    /// <summary>
    /// Rolled in OnEnable, OnSpawn and after calming, but only checked once triggered is set.
    /// </summary>
    float wakeAt;       // when it wakes on its own once triggered
    float nextSpread;
    float holding;      // seconds it has been held
    bool triggered;     // past half the extraction points

    // the host decides, every client gets the state
    void Awake()
    {
        // The listeners are added once per component, while OnEnable runs again on each spawn.
        enemy = GetComponent<Enemy>();
        view = GetComponent<PhotonView>();
        EnemyStateSpawn s = GetComponent<EnemyStateSpawn>();
        if (s) s.OnSpawn.AddListener(OnSpawn);
        EnemyHealth h = GetComponent<EnemyHealth>();
        if (h)
        {
            h.onDeath.AddListener(OnDeath);
            // hurting it wakes it
            h.onHurt.AddListener(OnHurt);
        }
    }

    void OnEnable()
    {
        // Lets the view's RPC lookup find this component again after it is re-enabled.
        if (view) view.RefreshRpcMonoBehaviourCache();
        // Clears any awake state, shells and hum left from an earlier spawn.
        Quiet();
        // a fresh level rolls its own wake point and murmur clock
        triggered = false;
        wakeAt = Time.time + Random.Range(Plugin.WakeMin.Value, Plugin.WakeMax.Value);
        nextMurmur = Time.time + 30f;
    }

    // despawned rather than destroyed
    void OnDisable() { Quiet(); Screen.Remove(this); }

    public void OnSpawn()
    {
        // Clients get their state through RPCs, so only the host rolls and spawns.
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        SemiFunc.EnemySpawn(enemy); // runs the game's own spawn bookkeeping
        wakeAt = Time.time + Random.Range(Plugin.WakeMin.Value, Plugin.WakeMax.Value);
    }

    public void OnHurt()
    {
        // Only the first hurt wakes it; hurting it while awake changes nothing.
        if (!SemiFunc.IsMasterClientOrSingleplayer() || awake) return;
        Wake();
    }

    /// <summary>
    /// Every machine that sees the death sends the calm, but only the host despawns.
    /// </summary>
    public void OnDeath()
    {
        // the calming has to reach everyone
        Send(nameof(Mhz_CalmRPC), RpcTarget.All);
        if (SemiFunc.IsMasterClientOrSingleplayer() && enemy.EnemyParent)
            enemy.EnemyParent.Despawn();
    }

    // the giant's position in the world
    Vector3 At => model ? model.position : transform.position;

    // the host runs the trigger and the spreading; every client runs the rest
    void Update()
    {
        // In singleplayer Send calls the RPC directly, so a wake decided in Host is already
        // visible to Local in the same frame.
        if (SemiFunc.IsMasterClientOrSingleplayer()) Host();
        Local();
        Visuals();
        FlickerNoise();
    }

    void Host()
    {
        if (!SemiFunc.RunIsLevel() || !LevelGenerator.Instance ||
            !LevelGenerator.Instance.Generated) return;
        float now = Time.time;
        // triggered latches until the next OnEnable. With 4 points, completing 2 triggers it.
        if (!triggered && Halfway())
        {
            triggered = true;
            RoundDirector rd = RoundDirector.instance;
            // With a single extraction point, Halfway is true from the start (1 / 2 = 0), so the
            // wake waits SingleDelay instead of happening at once.
            if (rd && rd.extractionPoints == 1)
                wakeAt = now + Plugin.SingleDelay.Value;
            else if (!awake) Wake();
        }
        // This also re-wakes the giant after a calm, since triggered stays set and wakeAt is
        // re-rolled at 306.
        if (triggered && !awake && now >= wakeAt) Wake();
        // spreading events: while awake the giant keeps reaching further
        if (awake && now >= nextSpread)
        {
            nextSpread = now + Plugin.SpreadSeconds.Value;
            // RpcTarget.All includes the host, so the host's own spread counter advances, one
            // module per event. The first event comes 1 s after Wake.
            Send(nameof(Mhz_SpreadRPC), RpcTarget.All, spread + 1, center);
        }
        // being held long enough calms it
        PhysGrabObject grab = enemy && enemy.Rigidbody
            ? enemy.Rigidbody.physGrabObject : null;
        // A grab by any player counts, measured on the host.
        bool held = grab && grab.playerGrabbing.Count > 0;
        holding = held ? holding + Time.deltaTime : 0f;
        if (awake && holding >= Plugin.AppeaseSeconds.Value)
        {
            holding = 0f;
            Plugin.Log.LogInfo("1.76 MHz: calmed.");
            Send(nameof(Mhz_CalmRPC), RpcTarget.All);
            wakeAt = now + Random.Range(Plugin.WakeMin.Value, Plugin.WakeMax.Value);
        }
    }

    /// <summary>
    /// Integer division: 3 points need 1 completed, 5 need 2.
    /// </summary>
    static bool Halfway()
    {
        RoundDirector rd = RoundDirector.instance;
        return rd && rd.extractionPoints > 0
            && rd.extractionPointsCompleted >= rd.extractionPoints / 2;
    }

    void Wake()
    {
        Plugin.Log.LogInfo("1.76 MHz: wakes.");
        nextSpread = Time.time + 1f;
        Send(nameof(Mhz_WakeRPC), RpcTarget.All, At);
    }

    // multiplayer goes through the view; otherwise the method is called locally
    void Send(string rpc, RpcTarget to, params object[] args)
    {
        // On the local path the public method is found by name, and the arguments must match its
        // parameter types exactly.
        if (SemiFunc.IsMultiplayer() && view)
            view.RPC(rpc, to, args);
        else
            GetType().GetMethod(rpc).Invoke(this, args);
    }

    [PunRPC]
    public void Mhz_WakeRPC(Vector3 from)
    {
        // The rooms are emptied here, and the shells are rebuilt at the next spread's Rooms call.
        awake = true;
        awakeSince = Time.time;
        spread = 0;
        center = from;
        rooms.Clear();
        // its hum: one source at its position, growing louder and further
        if (!broadcast)
            broadcast = Assets.Loop(Assets.LoadSound("mhz_active"),
                model ? model : transform, 0.15f * Plugin.Volume.Value, 12f);
    }

    [PunRPC]
    public void Mhz_SpreadRPC(int n, Vector3 from)
    {
        // A spread that arrives while dormant wakes first, so the hum starts too.
        if (!awake) Mhz_WakeRPC(from);
        spread = n;
        center = from;
        // Rooms is recomputed from scratch, so the result depends only on n and the wake point.
        Rooms();
    }

    [PunRPC]
    public void Mhz_CalmRPC()
    {
        // Captured before Quiet clears it, so the message shows only when it really was awake and
        // the player is within 8 units.
        bool wasAwake = awake;
        Quiet();
        PlayerAvatar p = PlayerAvatar.instance;
        if (wasAwake && p && model &&
            Vector3.Distance(p.transform.position, model.position) < 8f)
            Tell.Local("The voice falls silent.", 3f);
    }

    void Quiet()
    {
        awake = false;
        spread = 0;
        rooms.Clear();
        Shells();   // the static leaves with it
        if (broadcast) { Destroy(broadcast.gameObject); broadcast = null; }
        holding = 0f;
    }

    // reaches the `spread` nearest modules, the one it stands in first,
    // never the truck
    void Rooms()
    {
        rooms.Clear();
        List<Module> cand = new();
        roomMid.Clear();
        HashSet<Module> home = new();
        // Every Module in the scene is scanned on each spread.
        foreach (Module m in Object.FindObjectsOfType<Module>())
        {
            if (!m) continue;
            bool skip = false, any = false;
            // Replaced by the first collider's bounds; a module with no colliders keeps its own
            // position as its midpoint.
            Bounds rb = new Bounds(m.transform.position, Vector3.zero);
            foreach (RoomVolume r in m.GetComponentsInChildren<RoomVolume>())
            {
                // A single truck volume excludes the whole module.
                if (r.Truck) skip = true;
                foreach (Collider c in r.GetComponentsInChildren<Collider>())
                {
                    if (!any) { rb = c.bounds; any = true; }
                    else rb.Encapsulate(c.bounds);
                    // A module whose volume contains the wake point is its home room.
                    if ((c.ClosestPoint(center) - center).sqrMagnitude < 1e-4f)
                        home.Add(m);
                }
            }
            if (skip) continue;
            cand.Add(m);
            roomMid[m] = rb.center;
        }
        // Home modules come first, then distance from the wake point to each bounds centre. Exact
        // ties fall back to x and then z, so every client gets the same order; two modules both 10
        // away with x = 3 and x = -2 put -2 first.
        cand.Sort((a, b) =>
        {
            int k = home.Contains(b).CompareTo(home.Contains(a));
            if (k != 0) return k;
            k = Vector3.Distance(roomMid[a], center).CompareTo(Vector3.Distance(roomMid[b], center));
            if (k != 0) return k;
            k = roomMid[a].x.CompareTo(roomMid[b].x);
            if (k == 0) k = roomMid[a].z.CompareTo(roomMid[b].z);
            return k;
        });
        // A spread larger than the candidate count simply takes them all.
        for (int i = 0; i < spread && i < cand.Count; i++) rooms.Add(cand[i]);
        Shells();
    }

    // its hum while awake
    AudioSource? broadcast;

    /// <summary>
    /// The shells are scene objects of their own, so they and their meshes are removed here too.
    /// </summary>
    void OnDestroy()
    {
        foreach (GameObject g in shells.Values)
            if (g) { Destroy(g.GetComponent<MeshFilter>().sharedMesh); Destroy(g); }
        shells.Clear();
    }

    // a player standing in one of the modules the giant reached
    bool InStatic(PlayerAvatar p)
    {
        if (!p || !p.RoomVolumeCheck || rooms.Count == 0) return false;
        foreach (RoomVolume r in p.RoomVolumeCheck.CurrentRooms)
        {
            if (r && r.Module && rooms.Contains(r.Module)) return true;
        }
        return false;
    }

    float hurtTimer;    // seconds since the last tick, while inside the static

    void Local()
    {
        Tell.Tick();
        PlayerAvatar p = PlayerAvatar.instance;
        // Only the local avatar is checked, so each client hurts its own player.
        bool inStatic = awake && p && !p.deadSet && !p.isDisabled
            && SemiFunc.RunIsLevel() && InStatic(p);
        // Called every frame, adding this instance to the holders or removing it.
        Screen.Set(this, inStatic);
        if (inStatic)
        {
            hurtTimer += Time.deltaTime;
            // With DamageSeconds = 2, one Hurt lands every 2 s; stepping out resets the count.
            if (hurtTimer >= Plugin.DamageSeconds.Value)
            {
                hurtTimer = 0;
                // A damage setting of 0 or less turns the hurting off.
                if (Plugin.Damage.Value > 0 && p.playerHealth)
                    p.playerHealth.Hurt(Plugin.Damage.Value,
                        false, -1, false);
            }
        }
        else hurtTimer = 0;
        PhysGrabObject grab = enemy && enemy.Rigidbody ? enemy.Rigidbody.physGrabObject : null;
        // a hint while you hold it
        if (awake && grab && grab.grabbedLocal && ItemInfoUI.instance
            && Tell.ShowingNow == null)
            ItemInfoUI.instance.ItemInfoText(null, "Hold on to it...");
        // while dormant it murmurs on a slow clock, every third time twice
        if (!awake && Time.time >= nextMurmur && model)
        {
            nextMurmur = Time.time + 30f;
            murmurs++;
            Assets.Play(Assets.LoadSound("mhz_default"), model, 0.6f * Plugin.Volume.Value, 12f);
            // The second sound plays on every third murmur: the 3rd, 6th and so on.
            if (murmurs % 3 == 0)
                Assets.Play(Assets.LoadSound("mhz_default2"), model, 0.6f * Plugin.Volume.Value, 14f);
        }
    }

    // the hum, the particles and the glow grow with it
    void Visuals()
    {
        if (broadcast)
        {
            // growing: louder and further
            float t = Time.time - awakeSince;
            // At t = 20 s the volume factor is 0.4; it reaches 1 at 60 s. maxDistance reaches its
            // cap of 80 at 68 s.
            broadcast.volume = Mathf.Min(1f, 0.1f + 0.015f * t) * Plugin.Volume.Value;
            broadcast.maxDistance = Mathf.Min(80f, 12f + t);
        }

        // Without emitters this return also skips growth, jitter and glow, since they all sit
        // below.
        if (parts == null || parts.Length == 0) return;
        // the static frame advances one or two steps at a time, so the
        // timing never settles into a steady cadence
        if (Time.time >= nextFlicker)
        {
            // Every visual change below runs at this rate: 20 times a second awake, 10 dormant.
            nextFlicker = Time.time + (awake ? 0.05f : 0.1f);
            // The integer Random.Range excludes its max, so the frame moves 1 or 2 steps: from 3
            // to 0 or 1.
            frame = (frame + 1 + Random.Range(0, 2)) % 4;
            if (parts[0])
            {
                ParticleSystemRenderer pr = parts[0].GetComponent<ParticleSystemRenderer>();
                if (pr) pr.sharedMaterial = Fx.Mat("mhz_static" + frame);
            }
            // At 0.05 per tick, growing from 1 to 1.8 takes 16 ticks, 0.8 s while awake.
            grow = Mathf.MoveTowards(grow, awake ? AwakeSize : 1f, 0.05f);
            // Read once, before any scaling, so each tick multiplies the original values instead
            // of compounding.
            if (baseRadius == null)
            {
                baseRadius = new float[parts.Length];
                baseSize = new ParticleSystem.MinMaxCurve[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!parts[i]) continue;
                    baseRadius[i] = parts[i].shape.radius;
                    ParticleSystem.MainModule mm = parts[i].main;
                    baseSize[i] = mm.startSize3D ? mm.startSizeX : mm.startSize;
                }
            }
            for (int i = 0; i < parts.Length && i < Rates.Length; i++)
            {
                if (!parts[i]) continue;
                ParticleSystem.EmissionModule em = parts[i].emission;
                em.rateOverTime = Rates[i] * (awake ? AwakeMore[i] : 1f) * grow * 1.5f
                    * (Random.value < 0.15f ? 0.2f : 1f); // occasional dips
                ParticleSystem.ShapeModule sh = parts[i].shape;
                sh.radius = baseRadius[i] * grow;
                ParticleSystem.MainModule mainm = parts[i].main;
                // Scaled in place, so a single constant (its max) or a curve keeps its mode.
                ParticleSystem.MinMaxCurve s = baseSize[i];
                s.constantMin *= grow; s.constantMax *= grow; s.curveMultiplier *= grow;
                if (mainm.startSize3D) mainm.startSizeX = s;
                else mainm.startSize = s;
            }
            if (model)
                model.localPosition = awake ? Random.insideUnitSphere * 0.04f : Vector3.zero;
            if (!glow && model)
            {
                glow = new GameObject("1.76 MHz Glow").AddComponent<Light>();
                glow.transform.SetParent(model, false);
                glow.type = LightType.Point;
                glow.range = 5f;
                glow.shadows = LightShadows.None;
            }
            if (glow)
            {
                // A random entry of Builder.Glitch on every tick.
                glow.color = Builder.Glitch[Random.Range(0, Builder.Glitch.Length)];
                glow.range = awake ? 9f : 5f;
                glow.intensity = (awake ? 4f : 1.2f) * Random.Range(0.6f, 1f);
            }
        }
    }

    // full-screen snow and hiss while the local player stands in the static
    class Screen : MonoBehaviour
    {
        /// <summary>
        /// One hidden instance, created by the first Set and kept across scene loads.
        /// </summary>
        static Screen instance;
        static Texture2D[] frames;
        /// <summary>
        /// Any one instance reporting the local player inside is enough to show the overlay.
        /// </summary>
        static readonly HashSet<MhzAI> holders = new();
        AudioSource hiss;
        float strength;
        float nextFrame;
        int f;

        internal static void Set(MhzAI m, bool on)
        {
            if (on) holders.Add(m);
            else holders.Remove(m);
            if (!instance)
            {
                GameObject g = new("MHz176 Screen");
                DontDestroyOnLoad(g);
                g.hideFlags = HideFlags.HideAndDontSave;
                instance = g.AddComponent<Screen>();
            }
        }

        internal static void Remove(MhzAI m) { holders.Remove(m); }

        void Update()
        {
            // Drops destroyed instances that never called Remove.
            holders.RemoveWhere(m => !m);
            bool on = holders.Count > 0;
            // Fades at 1.5 per second, so fully in or out in about 0.67 s.
            strength = Mathf.MoveTowards(strength, on ? 1f : 0f, Time.deltaTime * 1.5f);
            if (on && !hiss && PlayerAvatar.instance)
                hiss = Assets.Loop(Assets.LoadSound("mhz_static"), PlayerAvatar.instance.transform, 0f, 5f);
            if (hiss)
            {
                hiss.volume = 0.35f * strength * Plugin.Volume.Value;
                if (strength <= 0f) { Destroy(hiss.gameObject); hiss = null; }
            }
        }

        void OnGUI()
        {
            // ScreenStatic scales the overlay's alpha, and 0 turns it off.
            if (strength <= 0.01f || Plugin.ScreenStatic.Value <= 0f) return;
            if (frames == null)
            {
                frames = new Texture2D[4];
                for (int i = 0; i < 4; i++)
                {
                    frames[i] = Assets.LoadTexture("mhz_screen" + i);
                    frames[i].wrapMode = TextureWrapMode.Repeat;
                }
            }
            if (Time.time >= nextFrame)
            {
                nextFrame = Time.time + 0.06f;
                f = Random.Range(0, 4);
            }
            Color old = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, strength * Plugin.ScreenStatic.Value * Random.Range(0.6f, 1f));
            // A random UV offset with 3 repeats across the width, and the height scaled by the
            // aspect ratio so the noise keeps its shape: at 1920 × 1080 that is 3 × 1.6875.
            GUI.DrawTextureWithTexCoords(
                new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height), frames[f],
                new Rect(Random.value, Random.value, 3f, 3f * UnityEngine.Screen.height / UnityEngine.Screen.width));
            GUI.color = old;
        }
    }
}
