/*
 * Holds player options (music and effect volume, zoom inversion, and toggles for clouds, SSAO,
 * post effects, shadows, birds and waves) on one component reached through the static inst. Awake
 * publishes the instance. Start then loads the options from a JSON file named settings under
 * Application.persistentDataPath, and falls back to fixed defaults when that file is absent or
 * cannot be read. SaveSettings writes the current values back through the nested SettingsSaveData.
 * Its Pack copies each property into a flat serializable object, and its Unpack copies them back.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization;
using System.IO;

namespace Assets
{
    public class Settings : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awakened Settings, so one instance per scene is
        /// expected. Its values stay at the C# defaults (zero and false) until Start has run
        /// LoadSettings.
        /// </summary>
        public static Settings inst;

        private float m_masterMusicVolume;
        private float m_masterSfxVolume;
        private bool m_invertZoom;
        private bool m_showClouds;
        private bool m_enableSsao;
        private bool m_enablePostEffects;
        private bool m_enableShadows;
        private bool m_enableBirds;
        private bool m_enableWaves;

        void Awake()
        {
            inst = this;
        }

        void Start()
        {
            LoadSettings();
        }

        public float MasterMusicVolume
        {
            get
            {
                return m_masterMusicVolume;
            }
            set
            {
                m_masterMusicVolume = value;
            }
        }

        public float MasterSfxVolume
        {
            get
            {
                return m_masterSfxVolume;
            }
            set
            {
                m_masterSfxVolume = value;
            }
        }

        public bool InvertZoom
        {
            get
            {
                return m_invertZoom;
            }
            set
            {
                m_invertZoom = value;
            }
        }

        public bool ShowClouds
        {
            get
            {
                return m_showClouds;
            }
            set
            {
                m_showClouds = value;
            }
        }

        public bool SSAO
        {
            get
            {
                return m_enableSsao;
            }
            set
            {
                m_enableSsao = value;
            }
        }

        public bool PostEffects
        {
            get
            {
                return m_enablePostEffects;
            }
            set
            {
                m_enablePostEffects = value;
            }
        }

        public bool Shadows
        {
            get
            {
                return m_enableShadows;
            }
            set
            {
                m_enableShadows = value;
            }
        }

        public bool Birds
        {
            get
            {
                return m_enableBirds;
            }
            set
            {
                m_enableBirds = value;
            }
        }

        public bool Waves
        {
            get
            {
                return m_enableWaves;
            }
            set
            {
                m_enableWaves = value;
            }
        }

        public void SaveSettings()
        {
            // Overwrites the whole file on each call. Pack fills a fresh SettingsSaveData and
            // returns that same object, so it can go straight into JsonUtility.ToJson.
            File.WriteAllText(Application.persistentDataPath + "/settings", JsonUtility.ToJson(new SettingsSaveData().Pack(this)));
        }

        private void LoadSettings()
        {
            if (File.Exists(Application.persistentDataPath + "/settings"))
            {
                // Any exception from reading, parsing or Unpack is caught and replaced by the
                // defaults. If Unpack fails partway, SetToDefaults overwrites the fields it had
                // already set.
                try
                {
                    JsonUtility.FromJson<SettingsSaveData>(File.ReadAllText(Application.persistentDataPath + "/settings")).Unpack(this);
                }
                catch
                {
                    SetToDefaults();
                }
            }
            else
            {
                SetToDefaults();
            }
        }

        /// <summary>
        /// Both volumes default to 1 and every visual toggle to true, with only zoom inversion off.
        /// These match the true initializers on the optional fields of SettingsSaveData.
        /// </summary>
        private void SetToDefaults()
        {
            MasterMusicVolume = 1f;
            MasterSfxVolume = 1f;
            InvertZoom = false;
            ShowClouds = true;
            SSAO = true;
            PostEffects = true;
            Shadows = true;
            Waves = true;
            Birds = true;
        }

        /// <summary>
        /// A flat copy of the options for JSON, whose keys come from these field names rather than
        /// from the Settings properties (masterVolume holds the music volume). Renaming a field
        /// means a file written before the rename no longer supplies that value.
        /// </summary>
        [Serializable]
        public class SettingsSaveData : SaveClass<Settings, SettingsSaveData>
        {
            public float masterVolume;
            public float masterSfx;
            public bool invertZoom;
            /// <summary>
            /// OptionalField and OnDeserializing belong to the System.Runtime.Serialization model.
            /// The true initializers give the same defaults whenever the object is built through
            /// its constructor.
            /// </summary>
            [OptionalField(VersionAdded = 2)]
            public bool showClouds = true;

            [OptionalField(VersionAdded = 3)]
            public bool SSAO = true;
            [OptionalField(VersionAdded = 3)]
            public bool PostEffects = true;
            [OptionalField(VersionAdded = 3)]
            public bool Shadows = true;
            [OptionalField(VersionAdded = 3)]
            public bool Birds = true;
            [OptionalField(VersionAdded = 3)]
            public bool Waves = true;

            [OnDeserializing]
            private void SetDefaults(StreamingContext sc)
            {
                showClouds = true;
                SSAO = true;
                PostEffects = true;
                Birds = true;
                Waves = true;
                Shadows = true;
            }

            /// <summary>
            /// Pack and Unpack must list the same nine values. A property added to Settings but
            /// left out of either one is either not saved or not restored.
            /// </summary>
            public override SettingsSaveData Pack(Settings obj)
            {
                masterVolume = obj.MasterMusicVolume;
                masterSfx = obj.MasterSfxVolume;
                invertZoom = obj.InvertZoom;
                showClouds = obj.ShowClouds;
                SSAO = obj.SSAO;
                PostEffects = obj.PostEffects;
                Shadows = obj.Shadows;
                Birds = obj.Birds;
                Waves = obj.Waves;
                return this;
            }

            public override Settings Unpack(Settings obj)
            {
                obj.MasterMusicVolume = masterVolume;
                obj.MasterSfxVolume = masterSfx;
                obj.InvertZoom = invertZoom;
                obj.ShowClouds = showClouds;
                obj.SSAO = SSAO;
                obj.PostEffects = PostEffects;
                obj.Shadows = Shadows;
                obj.Birds = Birds;
                obj.Waves = Waves;
                return obj;
            }
        }
    }
}
