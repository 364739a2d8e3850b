using System;

namespace TMPro
{

    /// <summary>
    /// Reports the state of a distance-transform job.
    /// </summary>
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }

    /// <summary>
    /// Styles to format text with.
    /// </summary>
    public enum FontStyles
    {
        /// <summary>
        /// Regular Text with no special formatting.
        /// </summary>
        Normal              = 0,

        /// <summary>
        ///  Format text as bold.
        /// </summary>
        Bold                = 1 << 0,

        /// <summary>
        /// These are bit flags, so styles combine with OR. Bold | Italic is 3.
        /// </summary>
        Italic              = 1 << 1,   // 2

        /// <summary>
        /// Underline formatting
        /// </summary>
        Underline           = 1 << 2,   // 4

        /// <summary>
        /// The text style of lowercase or small cap letters.
        /// </summary>
        LowerCase           = 1 << 3,   // 8

        /// <summary>
        /// The text style of uppercase or capital letters.
        /// </summary>
        UpperCase           = 1 << 4,   // 16

        /// <summary>
        /// Format all letters as small letters (uppercase letters are the same size as lowercase)
        /// </summary>
        SmallCaps           = 1 << 5,   // 32

        /// <summary>
        /// Each style takes its own bit, so a new style needs an unused power of two.
        /// </summary>
        Strikethrough       = 1 << 6,   // 64

        /// <summary>
        /// Format letters as superscript.
        /// </summary>
        Superscript         = 1 << 7,   // 128
        
        /// <summary>
        /// Superscript and Subscript are separate bits, so both can be set at once.
        /// </summary>
        Subscript           = 1 << 8    // 256
    }


    /// <summary>
    /// Font weights supported by TextMesh Pro. There are 9 font weights ranging from 100-900
    /// </summary>
    public enum FontWeights
    {
        /// <summary>
        /// Numeric weights in hundreds from 100 to 900, where 400 is normal and 700 is bold.
        /// </summary>
        Thin        = 100,
        ExtraLight  = 200,
        Light       = 300,
        Normal      = 400,
        Medium      = 500,
        SemiBold    = 600,
        Bold        = 700,
        Heavy       = 800,
        Black       = 900
    }


    /// <summary>
    /// Type of masking applied to sprites.
    /// </summary>
    public enum MaskingTypes
    {
        /// <summary>
        /// MaskOff is 0 and is the default.
        /// </summary>
        MaskOff,
        MaskHard,
        MaskSoft
    }

    public enum MaskingOffsetMode
    {
        /// <summary>
        /// Says whether mask offsets are read as percentages or as pixels.
        /// </summary>
        Percentage,
        Pixel
    }
}
