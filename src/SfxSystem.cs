/*
 * Plays one-shot sound effects from named groups of clips through a reusable pool of AudioSources.
 * Awake fills the name lookup from the bank and sets inst, so both must happen before anything
 * plays. PlayFromBank picks a random clip from the named group and passes it to PlayClip. PlayClip
 * reuses an idle pooled source or adds a new one, copies the group's template settings, applies
 * any overrides, scales by the master volume and starts playback. The returned SfxHandle wraps
 * that source and keeps the volume from before master scaling.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SfxSystem : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist, the last one to wake is the one callers reach.
    /// </summary>
    public static SfxSystem inst;
    public SfxGroup[] sfxBank;
    /// <summary>
    /// Filled once in Awake; groups with empty names are skipped, and when two groups share a name
    /// the first one wins and later ones are only logged.
    /// </summary>
    Dictionary<string, SfxGroup> sfxLookup = new Dictionary<string, SfxGroup>();

    static SfxHandle[] activeSoundHandles = new SfxHandle[200];
    
    /// <summary>
    /// Grows by one whenever every existing source is busy, and nothing here ever shrinks it.
    /// </summary>
    List<AudioSource> channels = new List<AudioSource>(10);
    int activeHandleCount = 0;
    
    void Awake()
    {
        inst = this;
        foreach(var item in sfxBank)
        {
            if (!string.IsNullOrEmpty(item.name))
            {
                if (sfxLookup.ContainsKey(item.name))
                {
                    Debug.LogError("Duplicate SFX Bank Item: " + item.name + ". Fix this.");
                }
                else 
                {
                    sfxLookup.Add(item.name, item); 
                }
            }
        }
    }

    public SfxHandle PlayFromBank(string groupName, Vector3 position, SfxParamsOverride sfxParamOverride = null)
    {
        return PlayFromBank(groupName, position, 0, sfxParamOverride);
    }

    public SfxHandle PlayFromBank(string groupName, Vector3 position, float delay, SfxParamsOverride sfxParamOverride = null)
    {
        // Unknown names and empty groups fall through to a handle with no source, whose Active is
        // false, so its methods quietly do nothing.
        if (sfxLookup.ContainsKey(groupName))
        {
            SfxGroup group = sfxLookup[groupName];
            if (group.sfxGroup.Length > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so a group of 3 clips
                // yields index 0, 1 or 2.
                AudioClip audioClip = group.sfxGroup[Random.Range(0, group.sfxGroup.Length)];
                return PlayClip(audioClip, group.audioSourceTemplate, position, delay, sfxParamOverride);
            }
        }

        return new SfxHandle(null);
    }

    public AudioClip GetFromBank(string groupName)
    {
        if (sfxLookup.ContainsKey(groupName))
        {
            SfxGroup group = sfxLookup[groupName];
            if (group.sfxGroup.Length > 0)
            {
                return group.sfxGroup[Random.Range(0, group.sfxGroup.Length)];
            }
        }

        return null;
    }

    public SfxHandle PlayClip(AudioClip audioClip, AudioSource audioSourceTemplate, Vector3 position, float delay, SfxParamsOverride sfxParams = null)
    {
        // Returns null, not an empty handle, while this object is inactive, and PlayFromBank
        // passes that null on to its caller.
        if (!gameObject.activeInHierarchy) return null;
        
        AudioSource chosenAudioSource = null;
        for (int i = 0; i < channels.Count; i++)
        {
            if (channels[i] == null)
            {
                return null;
            }
            if (!channels[i].isPlaying)
            {
                chosenAudioSource = channels[i];
                break;
            }
        }

        if (chosenAudioSource == null)
        {
            //at this point we cannot pool we need to create more
            GameObject obj = new GameObject();
            obj.AddComponent<AudioSource>();
            chosenAudioSource = obj.GetComponent<AudioSource>();
            channels.Add(chosenAudioSource);
        }

        // The template is applied first and the overrides second, so an override volume or pitch
        // replaces the template's value.
        ApplyTemplate(ref chosenAudioSource, audioSourceTemplate);
        ProcessSfxOverrides(ref chosenAudioSource, sfxParams);
        
        chosenAudioSource.transform.position = position;
        chosenAudioSource.clip = audioClip;
        // Captured after the overrides but before master scaling: a template volume of 0.8 with a
        // master volume of 0.5 plays at 0.4, while the handle reports 0.8.
        float unrandomisedVolume = chosenAudioSource.volume;
        chosenAudioSource.volume *= Assets.Settings.inst.MasterSfxVolume;
        chosenAudioSource.PlayDelayed(delay);

        return new SfxHandle(chosenAudioSource, unrandomisedVolume);
    }

    void AddHandleToUpdate(SfxHandle handle)
    {
        activeSoundHandles[activeHandleCount] = handle;
        activeHandleCount++;
    }

    /// <summary>
    /// Copies the template field by field, but forces loop and playOnAwake off whatever the
    /// template says.
    /// </summary>
    void ApplyTemplate(ref AudioSource a, AudioSource t)
    {
        a.mute = t.mute;
        a.bypassEffects = t.bypassEffects;
        a.bypassListenerEffects = t.bypassListenerEffects;
        a.bypassReverbZones = t.bypassReverbZones;
        
        a.playOnAwake = false;
        a.loop = false;

        a.priority = t.priority;
        a.volume = t.volume;
        a.pitch = t.pitch;
        a.panStereo = t.panStereo;
        a.spatialBlend = t.spatialBlend;
        a.reverbZoneMix = t.reverbZoneMix;
        
        a.dopplerLevel = t.dopplerLevel;
        a.spread = t.spread;
        a.rolloffMode = t.rolloffMode;
        a.minDistance = t.minDistance;
        a.maxDistance = t.maxDistance;
        
        a.SetCustomCurve(AudioSourceCurveType.CustomRolloff, t.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
        a.SetCustomCurve(AudioSourceCurveType.ReverbZoneMix, t.GetCustomCurve(AudioSourceCurveType.ReverbZoneMix));
        a.SetCustomCurve(AudioSourceCurveType.SpatialBlend, t.GetCustomCurve(AudioSourceCurveType.SpatialBlend));
        a.SetCustomCurve(AudioSourceCurveType.Spread, t.GetCustomCurve(AudioSourceCurveType.Spread));
    }

    void ProcessSfxOverrides(ref AudioSource source, SfxParamsOverride sfxParamOverride)
    {
        if (sfxParamOverride == null)
        {
            return;
        }
        
        // float.MinValue means the caller left the field unset, so only fields that were assigned
        // replace the template's values.
        if (sfxParamOverride.volume != float.MinValue)
        {
            source.volume = sfxParamOverride.volume;
        }
        
        if (sfxParamOverride.pitch != float.MinValue)
        {
            source.pitch = sfxParamOverride.pitch;
        }
    }
}

public class SfxHandle
{
    AudioSource source;
    float volume;
    
    public SfxHandle(AudioSource source, float volume = 1)
    {
        this.source = source;
        this.volume = volume;
    }

    /// <summary>
    /// Drops the source once playback ends, so Active stays false afterwards even if the pool
    /// reuses that source for another sound.
    /// </summary>
    public void Update()
    {
        if (!Active)
        {
            source = null;
        }
    }

    public float Volume
    {
        get
        {
            return volume;
        }

        // Stores the unscaled value even when inactive; a playing source gets the value times the
        // master volume, so 0.6 with a master of 0.5 sets 0.3.
        set
        {
            if (Active)
            {
                source.volume = value * Assets.Settings.inst.MasterSfxVolume;
            }

            volume = value;
        }
    }

    public float Pitch
    {
        get
        {
            // Gives 0 once playback has ended, not the last pitch used.
            return Active ? source.pitch : 0;
        }

        set
        {
            if (Active)
            {
                source.pitch = value;
            }
        }
    }

    public float Length
    {
        get
        {
            return Active ? source.clip.length : 0;
        }
    }
    
    public bool Active
    {
        get
        {
            // Unity's bool test on an object is false for null and for destroyed sources, so a
            // handle made with no source is never active.
            return source && source.isPlaying;
        }
    }

    public bool IsPlaying
    {
        get
        {
            return Active;
        }
    }

    public void Stop()
    {
        if (Active)
        {
            source.Stop();
        }
    }
}

/// <summary>
/// Both fields start at float.MinValue, which means keep the template's value.
/// </summary>
public class SfxParamsOverride
{
    public float volume = float.MinValue;
    public float pitch = float.MinValue;
}
