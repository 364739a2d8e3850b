/*
 * Plays adaptive music for the current mode: a looping menu piece, a viking attack piece, or a
 * layered track whose layer volumes follow how built-up the area around the camera target is. Each
 * frame the mixer volume falls as the camera zooms out. Then one branch runs: the menu, an attack,
 * or density mixing. Buildings are summed inside a circle around Cam.inst.TrackingPos, the density
 * picks one of three mix presets, and each layer fades toward its preset volume. When the first
 * layer's clip ends, the next track in the list starts. StartVikingMusic and StopVikingMusic keep
 * a count of attacks.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;

public class MusicSystem : MonoBehaviour
{
    [Serializable]
    public class LayeredTrack
    {
        public AudioClip[] layer = new AudioClip[3];
        public float[] baseMixVolumes = new float[3];
        public float[] medMixVolumes = new float[3];
        public float[] fullMixVolumes = new float[3];

        /// <summary>
        /// The first three entries follow the density mix. The fourth moves with the season.
        /// </summary>
        internal float[] currVolumes = new float[4];
        internal float time = 0;
    }

    public AudioSource[] Layer;
    public AudioSource mainMenuMusic;

    // VIKING MUSIC
    public AudioSource vikingMusic;
    public AudioSource vikingStinger;
    int vikingsAttacking = 0;
    // END VIKING MUSIC

    public AudioMixer musicMixer;

    public AudioMixer menuMixer;

    public float RadiusMul = 0.45f;
    public float DensityForLayer2 = 0.35f;
    public float DensityForLayer3 = 0.6f;

    public LayeredTrack[] tracks = new LayeredTrack[1];
    public static MusicSystem inst;

    public float FadeInSpeed = 0.5f;
    public float FadeOutSpeed = 0.05f;

    int trackIdx = 0;

    void Start()
    {
        // Begins on a random track. inst is assigned after this.
        RestartLayers(RandomTrackIdx());
        inst = this;
    }

    float transitionCooldown = 0;
    float currVolumeT = 0;

    int volumePick = 0;
    public MinMax Volume = new MinMax(-80f, 0);

    void UpdateMasterVolumeForDist(float dt)
    {
        float dist = Cam.inst.desiredDist - 6;
        // Full volume at desiredDist 6 or less, silent at 36 or more. At 21, t is 0.5. currVolumeT
        // moves toward t by 0.25 per second.
        float t = Mathf.Clamp01(1 - (dist / 30));
        if (t > currVolumeT)
        {
            currVolumeT += dt * 0.25f;
        }
        if (t < currVolumeT)
        {
            currVolumeT -= dt * 0.25f;
        }
        currVolumeT = Mathf.Clamp(currVolumeT, 0, 1);
        musicMixer.SetFloat("Volume", Volume.Lerp(currVolumeT * Assets.Settings.inst.MasterMusicVolume));
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;

        // The menu mixer maps the master music setting linearly onto -80..0.
        menuMixer.SetFloat("Volume", Mathf.Lerp(-80, 0f, Assets.Settings.inst.MasterMusicVolume));

        UpdateMasterVolumeForDist(dt);

        if (GameState.inst.CurrMode == GameState.inst.mainMenuMode)
        {
            if (!mainMenuMusic.isPlaying)
                mainMenuMusic.Play();

            mainMenuMusic.volume += dt;
            mainMenuMusic.loop = true;

            for (int i = 0; i < Layer.Length; ++i)
            {
                // In the menu, the game layers fade at twice FadeInSpeed.
                Layer[i].volume -= dt * FadeInSpeed * 2;
            }
        }
        else
        {
            if (mainMenuMusic.isPlaying)
            {
                mainMenuMusic.volume -= dt * FadeOutSpeed * .75f;
                if (mainMenuMusic.volume <= 0)
                    mainMenuMusic.Stop();
            }

            if (vikingsAttacking > 0)
            {
                // During an attack, the layer volumes of every track fade down while the viking
                // piece fades in.
                for (int i = 0; i < tracks.Length; ++i)
                {
                    for (int j = 0; j < tracks[i].currVolumes.Length; ++j)
                        tracks[i].currVolumes[j] -= FadeInSpeed * dt;
                }

                vikingMusic.volume += FadeInSpeed * dt;
            }
            else
            {
                if (vikingMusic.isPlaying)
                {
                    vikingMusic.volume -= dt * FadeOutSpeed;
                    if (vikingMusic.volume <= 0)
                        vikingMusic.Stop();
                }

                transitionCooldown -= dt;
                // The sampling circle grows with zoom but stays between 4 and 20 units.
                float radius = Mathf.Clamp(Cam.inst.desiredDist * RadiusMul, 4, 20);
                Vector3 P = Cam.inst.TrackingPos;

                DebugEx.DrawCircle(P, radius, Color.cyan, new Vector3(0, 1, 0), Vector3.forward, 16);
                DebugEx.DrawCircle(P, .5f, Color.cyan, new Vector3(0, 1, 0), Vector3.forward, 16);

                float areaSum = 0;

                for (int i = 0; i < Player.inst.Buildings.Count; ++i)
                {
                    var b = Player.inst.Buildings[i];
                    Vector3 wp = b.transform.position;
                    // Squared distances avoid a square root.
                    float dist = (wp - P).sqrMagnitude;
                    if (dist < radius * radius)
                    {
                        // A path counts 0.5. The keep counts its footprint times (level + 1). Any
                        // other building counts its x·z footprint.
                        if (b.CategoryName == "path")
                            areaSum += 0.5f;
                        else if (b.UniqueName == "keep")
                            areaSum += b.size.x * b.size.z * (b.GetComponent<Upgradeable>().level + 1);
                        else
                            areaSum += b.size.x * b.size.z;
                    }
                }
                // A building area of 110 in a radius-10 circle gives about 0.35, which is the
                // default medium threshold.
                float dens = areaSum / (Mathf.PI * radius * radius);

                // The preset is re-picked at most once per second, so small camera moves do not
                // flip the mix.
                if (transitionCooldown < 0)
                {
                    transitionCooldown = 1;
                    if (dens < DensityForLayer2)
                    {
                        volumePick = 0;
                    }
                    else if (dens >= DensityForLayer2 && dens < DensityForLayer3)
                    {
                        volumePick = 1;
                    }
                    else
                    {
                        volumePick = 2;
                    }
                }

                for (int i = 0; i < 3; ++i)
                {
                    float t = tracks[trackIdx].currVolumes[i];

                    float targetVolume = GetTargetVolume(trackIdx, volumePick, i);
                    // In winter the third layer is faded out whatever the preset says.
                    if (Weather.inst.season == Weather.Season.Winter && i == 2)
                        targetVolume = 0;

                    if (t > targetVolume)
                    {
                        t -= dt * FadeOutSpeed;
                    }
                    else if (t < targetVolume)
                    {
                        t += dt * FadeInSpeed;
                    }

                    tracks[trackIdx].currVolumes[i] = Mathf.Clamp01(t);
                }
                int i2 = 3;
                float t2 = tracks[trackIdx].currVolumes[i2];
                // Fades out while the season is the enum's default value, and in otherwise, at
                // half the normal speeds.
                if (Weather.inst.season == default(Weather.Season))
                    t2 -= dt * FadeOutSpeed * 0.5f;
                else
                    t2 += dt * FadeInSpeed * 0.5f;
                tracks[trackIdx].currVolumes[i2] = Mathf.Clamp01(t2);
            }

            for (int i = 0; i < Layer.Length; ++i)
            {
                Layer[i].volume = tracks[trackIdx].currVolumes[i] * Assets.Settings.inst.MasterMusicVolume;
            }

            // Advances through the track list in order, wrapping to the start, once the first
            // layer has finished.
            if (!Layer[0].isPlaying)
            {
                RestartLayers((trackIdx + 1) % tracks.Length);
            }

            // The period key skips to the next track.
            if (GameState.inst.AlphaNumericHotkeysEnabled && Input.GetKeyDown(KeyCode.Period))
            {
                RestartLayers((trackIdx + 1) % tracks.Length);
            }
        }
    }

    float GetTargetVolume(int idx, int volumePick, int i)
    {
        // Preset 0, 1 or 2 selects the base, medium or full mix. Any other value gives silence.
        if (volumePick == 0)
            return tracks[idx].baseMixVolumes[i];
        else if (volumePick == 1)
            return tracks[idx].medMixVolumes[i];
        else if (volumePick == 2)
            return tracks[idx].fullMixVolumes[i];
        else
            return 0;
    }

    void RestartLayers(int newIdx)
    {
        trackIdx = newIdx;
        // Layer sources beyond the track's clip count are stopped.
        for (int i = 0; i < Layer.Length; ++i)
        {
            if (i < tracks[trackIdx].layer.Length)
            {
                Layer[i].clip = tracks[trackIdx].layer[i];
                Layer[i].time = 0;
                Layer[i].Play();
            }
            else
            {
                Layer[i].Stop();
            }
        }
    }

    /// <summary>
    /// Only the first of overlapping attacks plays the stinger and starts the viking piece 3
    /// seconds later. Each call needs a matching StopVikingMusic.
    /// </summary>
    public void StartVikingMusic()
    {
        if (vikingsAttacking == 0)
        {
            vikingStinger.time = 0;
            vikingStinger.Play();
            vikingMusic.time = 0;
            vikingMusic.Stop();
            vikingMusic.PlayDelayed(3);
        }
        vikingsAttacking++;
    }

    public void StopVikingMusic()
    {
        vikingsAttacking--;
    }

    int RandomTrackIdx()
    {
        return UnityEngine.Random.Range(0, tracks.Length);
    }

    /// <summary>
    /// Sets the attack count to zero, so the layered music resumes on the next frame.
    /// </summary>
    public void Reset()
    {
        vikingsAttacking = 0;
    }
}
