/*
 * Settings screen that writes each slider or toggle change to Settings.inst as soon as it happens,
 * so the effect shows immediately. OnEnable snapshots the current settings into the old* fields
 * and loads them into the widgets. SaveChanges persists the live values, RevertChanges writes the
 * snapshot back, and both close the menu through the main-menu mode.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets;

public class SettingsMenuUI : MonoBehaviour {
	/// <summary>
	/// Snapshot taken on each OnEnable; RevertChanges restores these values, so they must reflect
	/// the state before any edits.
	/// </summary>
	private float oldMusicVolume;
	private float oldSfxVolume;
	private bool oldInvertZoom;
	
	private bool oldShowClouds;
	private bool oldShowSSAO;
	private bool oldShowPostEffects;
	private bool oldShadows;
	private bool oldBirds;
	private bool oldWaves;
	
	public Slider MusicVolume;
	public Slider SfxVolume;
	public Toggle InvertZoom;

	public Toggle ShowClouds;
	public Toggle ShowSSAO;
	public Toggle ShowPostEffects;
	public Toggle Shadows;
	public Toggle Birds;
	public Toggle Waves;

	/// <summary>
	/// Listeners are added only here, and Unity calls OnEnable before Start. On the first
	/// activation, the widgets are filled without firing anything; on later enables, a changed
	/// widget fires its listener, which just writes back the value read from Settings.
	/// </summary>
	void Start () {
		MusicVolume.onValueChanged.AddListener(MusicVolumeChanged);
		SfxVolume.onValueChanged.AddListener(SfxVolumeChanged);
		InvertZoom.onValueChanged.AddListener(InvertZoomChecked);
		
		ShowClouds.onValueChanged.AddListener(ShowCloudsChecked);
		ShowSSAO.onValueChanged.AddListener(ShowSSAOChecked);
		ShowPostEffects.onValueChanged.AddListener(ShowPostEffectsChecked);
		Shadows.onValueChanged.AddListener(ShadowsChecked);
		Birds.onValueChanged.AddListener(BirdsChecked);
		Waves.onValueChanged.AddListener(WavesChecked);
	}

	/// <summary>
	/// Listeners are static and touch only Settings.inst, never this component's snapshot fields.
	/// </summary>
	static void MusicVolumeChanged (float newVolume)
	{
		Assets.Settings.inst.MasterMusicVolume = newVolume;
	}

	static void SfxVolumeChanged (float newVolume)
	{
		Assets.Settings.inst.MasterSfxVolume = newVolume;
	}

	static void InvertZoomChecked (bool enabled)
	{
		Assets.Settings.inst.InvertZoom = enabled;
	}

	static void ShowCloudsChecked (bool enabled)
	{
		Assets.Settings.inst.ShowClouds = enabled;
	}

	static void ShowSSAOChecked (bool enabled)
	{
		Assets.Settings.inst.SSAO = enabled;
	}

	static void ShowPostEffectsChecked (bool enabled)
	{
		Assets.Settings.inst.PostEffects = enabled;
	}

	static void ShadowsChecked (bool enabled)
	{
		Assets.Settings.inst.Shadows = enabled;
	}

	static void BirdsChecked (bool enabled)
	{
		Assets.Settings.inst.Birds = enabled;
	}

	static void WavesChecked (bool enabled)
	{
		Assets.Settings.inst.Waves = enabled;
	}
	
	public void SaveChanges()
	{
		Assets.Settings.inst.SaveSettings();
		GameState.inst.mainMenuMode.OnClickedClose();
	}
	
	/// <summary>
	/// Widgets are not reset here; the next OnEnable reloads them from the restored settings.
	/// </summary>
	public void RevertChanges()
	{
		Assets.Settings.inst.MasterMusicVolume = oldMusicVolume;
		Assets.Settings.inst.MasterSfxVolume = oldSfxVolume;
		Assets.Settings.inst.InvertZoom = oldInvertZoom;
		
		Assets.Settings.inst.ShowClouds = oldShowClouds;
		Assets.Settings.inst.SSAO = oldShowSSAO;
		Assets.Settings.inst.PostEffects = oldShowPostEffects;
		Assets.Settings.inst.Shadows = oldShadows;
		Assets.Settings.inst.Birds = oldBirds;
		Assets.Settings.inst.Waves = oldWaves;
		
		GameState.inst.mainMenuMode.OnClickedClose();
	}
	
	void OnEnable()
	{
		// The snapshot is taken before the widgets are assigned, because those assignments can
		// invoke listeners that write to Settings.
		oldMusicVolume = Assets.Settings.inst.MasterMusicVolume;
		oldSfxVolume = Assets.Settings.inst.MasterSfxVolume;
		oldInvertZoom = Assets.Settings.inst.InvertZoom;
		
		oldShowClouds = Assets.Settings.inst.ShowClouds;
		oldShowSSAO = Assets.Settings.inst.SSAO;
		oldShowPostEffects = Assets.Settings.inst.PostEffects;
		oldShadows = Assets.Settings.inst.Shadows;
		oldBirds = Assets.Settings.inst.Birds;
		oldWaves = Assets.Settings.inst.Waves;
		
		MusicVolume.value = oldMusicVolume;
		SfxVolume.value = oldSfxVolume;
		
		InvertZoom.isOn = oldInvertZoom;
		
		ShowClouds.isOn = oldShowClouds;
		ShowSSAO.isOn = oldShowSSAO;
		ShowPostEffects.isOn = oldShowPostEffects;
		
		Waves.isOn = oldWaves;
		Birds.isOn = oldBirds;
		Shadows.isOn = oldShadows;
	}
}
