/*
 * Which side of a character the text caret sits on, or None.
 */
namespace TMPro
{
    public enum CaretPosition
    {
        None,
        Left,
        Right
    }
}
