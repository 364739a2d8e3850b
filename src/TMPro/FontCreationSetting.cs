using UnityEngine;
using System;
using System.IO;

namespace TMPro
{
    /// <summary>
    /// Settings which are used to create the font asset.
    /// </summary>
    [Serializable]
    public struct FontCreationSetting
    {
        /// <summary>
        /// Path of the source font.
        /// </summary>
        public string fontSourcePath;

        /// <summary>
        /// Mode and enum-like settings are kept as ints so that the struct serializes plainly.
        /// </summary>
        public int fontSizingMode;

        /// <summary>
        /// Sampling point size of the font asset.
        /// </summary>
        public int fontSize;

        public int fontPadding;

        public int fontPackingMode;

        /// <summary>
        /// Width of the texture atlas.
        /// </summary>
        public int fontAtlasWidth;

        /// <summary>
        /// Height of the texture atlas.
        /// </summary>
        public int fontAtlasHeight;

        public int fontCharacterSet;

        public int fontStyle;

        /// <summary>
        /// Field names are serialized, so renaming one loses its stored value.
        /// </summary>
        public float fontStlyeModifier;

        public int fontRenderMode;

        /// <summary>
        /// Does the font have kerning
        /// </summary>
        public bool fontKerning;
    }
}
