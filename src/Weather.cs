/*
 * Drives the season cycle and the weather on a single scene-wide instance reached through the
 * static inst. Update counts seasonTime down each frame and, when it runs out, swaps between
 * summer and winter, rolls the coming summer's weather and raises OnSeasonChange. Every frame it
 * also eases the sky colour, fog, bloom and water height toward the targets of the current season
 * and weather. Weather switches go through the CurrentWeather setter into ChangeWeather, which
 * starts and stops the particles and tweens the light and cloud storm alpha. During heavy rain a
 * timer fires lightning strikes that can start one fire per storm.
 */
using Assets.Code;
using DG.Tweening;
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class Weather : MonoBehaviour
{
    public ParticleSystem Rain;
    public ParticleSystem Snow;
    public Light Light;
    public AudioSource thunder;
    public AudioClip[] SFX_thunder;
    public Transform Water;
    public Camera skyCam;
    public Color summerSky;
    public Color winterSky;

    /// <summary>
    /// Rain emission after Resize has scaled it to the map; ChangeWeather uses it as the base, full
    /// for heavy rain and a third for normal rain.
    /// </summary>
    float calculatedRainEmission;

    /// <summary>
    /// Map size in grid cells that the particle emitters were authored for; Resize scales the
    /// emitters by the real grid size against this.
    /// </summary>
    public float ParticlesDesignWidth = 20;
    public float ParticlesDesignHeight = 20;

    /// <summary>
    /// Seconds each light and cloud tween in ChangeWeather takes.
    /// </summary>
    public float TransitionTime = 3;

    public float calmWind = 0.75f;
    public float rainWind = 1.0f;
    public float stormWind = 2.0f;

    public float summerBloom = 4;
    public float winterBloom = 0;

    /// <summary>
    /// Maps the camera distance to extra fog end distance, added on top of the weather's fog end in
    /// LerpFogTo.
    /// </summary>
    public AnimationCurve fogToDistCurve;

    Timer weatherShiftTimer;

    Timer lightningTimer;

    /// <summary>
    /// Latch that lets lightning start at most one fire; it is cleared only when the weather leaves
    /// heavy rain, so a fire is possible once per heavy-rain spell.
    /// </summary>
    bool lightningMadeFire = false;

    internal WeatherType currentWeather = WeatherType.None;

    internal Season season = Season.Summer;

    /// <summary>
    /// Seconds left in the current season; counts down in Update scaled by the player's time scale
    /// and weatherTimeScale.
    /// </summary>
    float seasonTime = 0;

    public float SummerTime = 20;
    public float WinterTimeEasy = 25;
    public float WinterTimeHard = 40;

    /// <summary>
    /// Unblended fog end distance, kept apart so the camera term added in LerpFogTo is not fed back
    /// into the next frame's lerp.
    /// </summary>
    float currFogEndDist = 0;

    public float windAngle = 0;
    public float windIntensity = 0;
    public float desiredWindIntensity = 0;

    public enum WeatherType { Snow, NormalRain, HeavyRain, None }

    /// <summary>
    /// Fog start (Min) and end (Max) distances per weather; fogMapSelect applies while the main
    /// menu is in its new-map state.
    /// </summary>
    public MinMax fogSummer = new MinMax(4, 54);
    public MinMax fogMapSelect = new MinMax(8, 70);
    public MinMax fogNormalRain = new MinMax(1, 50);
    public MinMax fogHeavyRain = new MinMax(0, 45);
    public MinMax fogWinter = new MinMax(0, 45);

    public float weatherTimeScale = 1.0f;


    /// <summary>
    /// Static access to the single instance; setting it goes through ChangeWeather, so assigning
    /// the value it already holds does nothing.
    /// </summary>
    public static WeatherType CurrentWeather
    {
        get
        {
            return inst.currentWeather;
        }
        set
        {
            inst.ChangeWeather(value);
        }
    }

    /// <summary>
    /// Weather rolled for the current summer; it is only applied in the middle of summer, see
    /// Update.
    /// </summary>
    WeatherType summerWeather = WeatherType.None;
    public enum Season { Summer, Winter, NumSeasons }

    [Serializable]
    public class WeatherSaveData : SaveClass<Weather, WeatherSaveData>
    {
        public int season;
        public float seasonTime;
        public float shiftTimer;
        public int currentWeather;

        /// <summary>
        /// Reads the weather from Weather.inst rather than from w, so inst must already be set when
        /// saving.
        /// </summary>
        public override WeatherSaveData Pack(Weather w)
        {
            season = (int)w.season;
            seasonTime = w.seasonTime;
            shiftTimer = w.weatherShiftTimer.CurrTime;
            currentWeather = (int)Weather.inst.currentWeather;
            return this;
        }

        /// <summary>
        /// The weather is assigned directly, so none of ChangeWeather's particle, light or
        /// notification work runs here; weatherShiftTimer must exist, so Start has to have run
        /// first.
        /// </summary>
        public override Weather Unpack(Weather w)
        {
            w.season = (Season)season;
            w.seasonTime = seasonTime;
            w.weatherShiftTimer.CurrTime = shiftTimer;
            Weather.inst.currentWeather = (WeatherType)currentWeather;
            TerrainGen.inst.HardSetSnowFade(w.season == Season.Winter);
            return w;
        }
    }

    /// <summary>
    /// Set in Start; every static access and the save data depend on it.
    /// </summary>
    internal static Weather inst;

    /// <summary>
    /// Values captured in Start; ChangeWeather returns to the light values for snow and clear
    /// weather, and Resize scales from the emission and particle values so repeated calls never
    /// compound.
    /// </summary>
    Color originalLightColor;
    float originalLightIntensity;
    float originalLightShadowStrength;
    float originalWaterHeight;
    float originalRainEmission;
    float originalSnowEmission;

    float originalRainMaxParticles;
    float originalSnowMaxParticles;
    // Use this for initialization
    void Start()
    {
        // Originals must be captured before Resize, which overwrites the emitters' rates and
        // particle limits.
        inst = this;

        originalLightColor = Light.color;
        originalLightIntensity = Light.intensity;
        originalLightShadowStrength = Light.shadowStrength;

        originalWaterHeight = Water.transform.position.y;

        weatherShiftTimer = new Timer(30);

        lightningTimer = new Timer(7.5f);
        lightningTimer.Enabled = false;

        originalRainEmission = Rain.emissionRate;
        originalSnowEmission = Snow.emissionRate;

        originalRainMaxParticles = Rain.maxParticles;
        originalSnowMaxParticles = Snow.maxParticles;

        seasonTime = SummerTime;

        Resize();
    }

    /// <summary>
    /// Scales and centres the rain and snow emitters for the current grid. Example: a 100 by 100
    /// grid against the 20 by 20 design gives scale 200 / 40 = 5, so emission rates are multiplied
    /// by 5, particle limits by 5 rounded up and the emitters' local scale becomes (5, 5, 1).
    /// </summary>
    public void Resize()
    {
        float scale = (World.inst.GridWidth + World.inst.GridHeight) / (ParticlesDesignWidth + ParticlesDesignHeight);
        Rain.emissionRate = originalRainEmission * scale;
        Snow.emissionRate = originalSnowEmission * scale;
        Rain.maxParticles = Mathf.CeilToInt(originalRainMaxParticles * scale);
        Snow.maxParticles = Mathf.CeilToInt(originalSnowMaxParticles * scale);

        calculatedRainEmission = Rain.emissionRate;

        Rain.transform.localScale = new Vector3(World.inst.GridWidth / ParticlesDesignWidth, World.inst.GridHeight / ParticlesDesignHeight, 1);
        Snow.transform.localScale = new Vector3(World.inst.GridWidth / ParticlesDesignWidth, World.inst.GridHeight / ParticlesDesignHeight, 1);

        Rain.transform.position = new Vector3(World.inst.GridWidth / 2, Rain.transform.position.y, World.inst.GridHeight / 2);
        Snow.transform.position = new Vector3(World.inst.GridWidth / 2, Snow.transform.position.y, World.inst.GridHeight / 2);

        // Both emitters are stopped and cleared, so any active weather effect has to be started
        // again by a later ChangeWeather.
        Snow.Stop();
        Rain.Stop();

        Snow.Clear();
        Rain.Clear();
    }

    public bool IsRaining()
    {
        return currentWeather == WeatherType.NormalRain || currentWeather == WeatherType.HeavyRain;
    }

    /// <summary>
    /// Called through Invoke five seconds after a weather change; it sends the weather at the
    /// moment it runs, not at the moment it was queued.
    /// </summary>
    void DeferNotifyBuildingsWeatherChanged()
    {
        Player.inst.buildingContainer.BroadcastMessage("OnWeatherChanged", currentWeather, SendMessageOptions.DontRequireReceiver);
    }

    void ChangeWeather(WeatherType type)
    {
        // Update assigns CurrentWeather every frame, so this early exit keeps the tweens and the
        // delayed notice from restarting each frame.
        if (type == currentWeather)
        {
            return;
        }
        Rain.Stop();
        Snow.Stop();

        // Defaults cover Snow and None: original light values and no storm darkening of the
        // clouds.
        Color newFade = originalLightColor;
        float intensity = originalLightIntensity;
        float newShadowStrengh = originalLightShadowStrength;

        float newStormAlpha = 0;

        switch (type)
        {
            case Weather.WeatherType.Snow:
                Snow.Play();
                break;
            case Weather.WeatherType.NormalRain:
                {
                    Rain.emissionRate = calculatedRainEmission / 3;
                    Rain.startSize = 0.5f;
                    newStormAlpha = 0.8f;
                    Rain.Play();
                    newFade = new Color(0.8f, 0.8f, 1);
                    intensity = 0.9f;
                    newShadowStrengh = 0.45f;
                    break;
                }
            case Weather.WeatherType.HeavyRain:
                {
                    Rain.emissionRate = calculatedRainEmission;
                    Rain.startSize = 0.8f;
                    newStormAlpha = 1;
                    Rain.Play();
                    newFade = new Color(0.5f, 0.65f, 0.85f);
                    intensity = 0.75f;
                    newShadowStrengh = 0.40f;
                    break;
                }
        }
        // The four tweens are joined so they run together over TransitionTime.
        var seq = DOTween.Sequence();
        seq.Join(DOTween.To(() => { return Light.color; }, x => Light.color = x, newFade, TransitionTime));
        seq.Join(DOTween.To(() => { return Light.intensity; }, x => Light.intensity = x, intensity, TransitionTime));
        seq.Join(DOTween.To(() => { return Light.shadowStrength; }, x => Light.shadowStrength = x, newShadowStrengh, TransitionTime));
        seq.Join(DOTween.To(() => { return CloudSystem.inst.stormAlpha; }, x => CloudSystem.inst.stormAlpha = x, newStormAlpha, TransitionTime));
        seq.Play();
        currentWeather = type;

        // Leaving heavy rain clears the fire latch, so the next heavy-rain spell can start a fire
        // again.
        if (lightningTimer.Enabled && currentWeather != WeatherType.HeavyRain)
        {
            lightningMadeFire = false;
        }
        lightningTimer.Enabled = currentWeather == WeatherType.HeavyRain;
        Invoke("DeferNotifyBuildingsWeatherChanged", 5);
    }

    public class SeasonChangeArgs : EventArgs
    {
        public Season season;
        public int year;
    }

    /// <summary>
    /// Easy gives WinterTimeEasy and Hard gives WinterTimeHard; any other difficulty, or no player,
    /// falls back to the easy length.
    /// </summary>
    float GetWinterTime()
    {
        if (Player.inst)
        {
            if (Player.inst.difficulty == Player.Difficulty.Easy)
            {
                return WinterTimeEasy;
            }
            else if (Player.inst.difficulty == Player.Difficulty.Hard)
            {
                return WinterTimeHard;
            }
        }
        return WinterTimeEasy;
    }

    public float GetSummerTime()
    {
        return SummerTime;
    }

    /// <summary>
    /// Sum of both season lengths; with the default values, 20 + 25 = 45 on easy or 20 + 40 = 60 on
    /// hard.
    /// </summary>
    public float TimeInYear()
    {
        return GetSummerTime() + GetWinterTime();
    }

    /// <summary>
    /// True in winter once more than ten seconds of it have passed; with a 25-second winter, from
    /// seasonTime below 15 until the season ends.
    /// </summary>
    public bool DoSnowFadeEffects()
    {
        return seasonTime < GetWinterTime() - 10 && season == Season.Winter;
    }

    void LerpSkyColor(Color col, float speed)
    {
        // Sky and fog share one colour, eased a fraction speed of the way each frame, so it
        // approaches the target without a fixed end time.
        skyCam.backgroundColor = RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, col, speed);
    }

    void LerpFogTo(float start, float end, float speed)
    {
        RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, start, speed);
        currFogEndDist = Mathf.Lerp(currFogEndDist, end, speed);
        float camAdd = fogToDistCurve.Evaluate(Cam.inst.dist);
        RenderSettings.fogEndDistance = currFogEndDist + camAdd;
    }

    void LerpBloomTo(float target, float speed)
    {
        Camera.main.GetComponent<Bloom>().bloomIntensity = Mathf.Lerp(Camera.main.GetComponent<Bloom>().bloomIntensity, target, speed);
    }

    /// <summary>
    /// The old season is tested before it is overwritten, so snow fades only when leaving winter.
    /// The new season starts at its full length; no event is raised and the weather is not changed.
    /// </summary>
    public void SetSeason(Season newSeason)
    {
        if (season == Season.Winter)
        {
            TerrainGen.inst.FadeOutSnow();
        }
        season = newSeason;
        seasonTime = (int)newSeason == (int)Season.Summer ? SummerTime : GetWinterTime();
    }

    public event EventHandler<SeasonChangeArgs> OnSeasonChange;
    // Update is called once per frame
    void Update()
    {
        // Time scaled by the player's time scale and weatherTimeScale; any negative remainder is
        // dropped when the next season's length is assigned.
        seasonTime -= (Time.deltaTime * Player.inst.timeScale * weatherTimeScale);
        if (seasonTime < 0)
        {
            //switch season
            int newSeason = ((int)season + 1) % (int)Season.NumSeasons;
            season = (Season)newSeason;
            if ((int)season == (int)Season.Summer)
            {
                TerrainGen.inst.FadeOutSnow();
                // Notify the player that a new year came and they're older
                Player.inst.OnNewYear();
                RaiderSystem.inst.OnNewYear();
                StreamerUI.inst.OnNewYear();
                // Reaching summer marks a new year, so the notifications run only here and not on
                // entering winter.
                weatherShiftTimer.Reset();
                seasonTime = SummerTime;
                // Can override some of the probablistic weather levels
                if (StreamerUI.inst.activeBonus != TwitchBonuses.SafeYear)
                {
                    // Range gives 0 to 99: values 0 to 10 (11%) give heavy rain, 11 to 30 (20%)
                    // normal rain, the rest none. The Flood bonus forces heavy rain, and under
                    // SafeYear the previous summer's weather is kept.
                    int chance = UnityEngine.Random.Range(0, 100);
                    if ((chance >= 0 && chance <= 10) || (StreamerUI.inst.activeBonus == TwitchBonuses.Flood))
                    {
                        summerWeather = Weather.WeatherType.HeavyRain;
                    }
                    else if (chance > 10 && chance <= 30)
                    {
                        summerWeather = Weather.WeatherType.NormalRain;
                    }
                    else
                    {
                        summerWeather = Weather.WeatherType.None;
                    }
                }

                // Play a SFX!
                if (UnityEngine.Random.value <= 0.1f)
                {
                    if (Player.inst.keep)
                    {
                        SfxSystem.inst.PlayFromBank("EnvRooster", Player.inst.keep.transform.position, null);
                    }
                }
            }

            if (season == Season.Winter)
            {
                seasonTime = GetWinterTime();
                CurrentWeather = WeatherType.Snow;
            }

            // Raised on every season change, with the year from the player.
            OnSeasonChange(this, new SeasonChangeArgs { season = season, year = Player.inst.CurrYear });
        }

        if ((int)season == (int)Season.Summer)
        {
            // Number keys 0, 1 and 2 override the summer weather roll; the choice only shows
            // during the mid-summer window below.
            if (GameState.inst.AlphaNumericHotkeysEnabled)
            {
                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    summerWeather = WeatherType.None;
                }
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    summerWeather = WeatherType.NormalRain;
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    summerWeather = WeatherType.HeavyRain;
                }
            }
        }

        float lerpSpeed = Time.deltaTime * 0.5f;
        switch (season)
        {
            case Season.Summer:
                LerpSkyColor(summerSky, lerpSpeed);
                LerpBloomTo(summerBloom, lerpSpeed);

                // Weather only runs while more than 20 seconds have passed and more than 20
                // remain. With SummerTime 60 that is seasonTime between 20 and 40; with SummerTime
                // 20 the window is empty, so the weather stays None.
                if (seasonTime > 20 && seasonTime < SummerTime - 20)
                {
                    CurrentWeather = summerWeather;
                }
                else
                {
                    CurrentWeather = WeatherType.None;
                }

                if (CurrentWeather == WeatherType.HeavyRain)
                {
                    desiredWindIntensity = stormWind;
                    LerpFogTo(fogHeavyRain.Min, fogHeavyRain.Max, lerpSpeed);
                    Vector3 lp = Water.transform.position;
                    // Heavy rain eases the water toward a height of -0.02 at a quarter of the
                    // frame time per frame; other summer weather eases it back to the height
                    // captured in Start.
                    lp = Vector3.Lerp(lp, new Vector3(lp.x, -0.02f, lp.z), Time.deltaTime * 0.25f);
                    Water.transform.position = lp;
                }
                else
                {
                    if (CurrentWeather == WeatherType.NormalRain)
                    {
                        LerpFogTo(fogNormalRain.Min, fogNormalRain.Max, lerpSpeed);
                        desiredWindIntensity = rainWind;
                    }
                    else
                    {
                        desiredWindIntensity = calmWind;

                        if (GameState.inst.CurrMode == GameState.inst.mainMenuMode && GameState.inst.mainMenuMode.GetState() == MainMenuMode.State.NewMap)
                        {
                            LerpFogTo(fogMapSelect.Min, fogMapSelect.Max, lerpSpeed);
                        }
                        else
                        {
                            LerpFogTo(fogSummer.Min, fogSummer.Max, lerpSpeed);
                        }
                    }
                    Vector3 lp = Water.transform.position;
                    lp = Vector3.Lerp(lp, new Vector3(lp.x, originalWaterHeight, lp.z), Time.deltaTime * 0.25f);
                    Water.transform.position = lp;
                }
                break;
            // Sky colour turns wintry at once, while fog, bloom and snow cover start only after
            // the first ten seconds of winter.
            case Season.Winter:
                desiredWindIntensity = calmWind;
                LerpSkyColor(winterSky, lerpSpeed);
                if (DoSnowFadeEffects())
                {
                    LerpFogTo(fogWinter.Min, fogWinter.Max, lerpSpeed);
                    LerpBloomTo(winterBloom, lerpSpeed);
                    TerrainGen.inst.FadeInSnow();
                }
                // Snow is stopped for the last five seconds, so winter ends clear.
                if (seasonTime < 5)
                {
                    CurrentWeather = WeatherType.None;
                }
                break;
        }


        if (StreamerUI.inst.activeBonus != TwitchBonuses.SafeYear)
        {
            // The timer is enabled only in heavy rain. It uses unscaled frame time, and each time
            // it fires the next wait is set to 2.5 to 5 seconds.
            if (lightningTimer.Update(Time.deltaTime, true))
            {
                lightningTimer.Duration = 5 * UnityEngine.Random.Range(0.5f, 1.0f);

                Vector3 rp = new Vector3(UnityEngine.Random.value * World.inst.GridWidth, 10, UnityEngine.Random.value * World.inst.GridHeight);

                EffectsMan.inst.LightingStrikeEffect.CreateAndPlay(rp);

                var seq = DOTween.Sequence();
                // Each of three passes adds a thunder sound with 50% chance, so a strike plays
                // none to three sounds, each with a random clip and a pitch of 0.8 to 1.0.
                for (int i = 0; i < 3; i++)
                {
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        seq.AppendCallback(delegate ()
                        {
                            thunder.clip = SFX_thunder[UnityEngine.Random.Range(0, SFX_thunder.Length)];
                            thunder.pitch = UnityEngine.Random.Range(0.8f, 1.0f);
                            thunder.Play();
                        });
                    }
                }

                // Always affect the zero height cell
                rp.y = 0;
                var cell = World.inst.GetCellData(rp);
                // Now let's search around the area a little bit for structures
                Cell nice = World.inst.FindMatchingSurroundingCell(cell, true, 4, (c) => { return c.BottomStructure != null; });
                // A fire needs more than 20 workers, a structure within 4 cells of the strike, and
                // trees or a structure on the struck cell itself, which is where the fire starts.
                if (Player.inst.TotalWorkers() > 20 && cell != null && nice != null)
                {
                    if (cell.TreeAmount > 0 || cell.BottomStructure != null)
                    {
                        if (!lightningMadeFire)
                        {
                            lightningMadeFire = true;
                            FireManager.inst.StartFireAt(cell, -1f, -1f, -1f, -1f);
                        }
                    }
                }
            }
        }
    }
}
