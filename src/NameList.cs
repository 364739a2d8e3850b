/// <summary>
/// Names for new villagers.
/// </summary>
public static class NameList
{
    static readonly string[] names =
    {
        "Alaric", "Beatrix", "Cedric", "Dunstan", "Edith", "Godwin", "Hilda", "Isolde",
        "Leofric", "Matilda", "Osric", "Rowena", "Sigrid", "Tobias", "Wulfric", "Ysolde"
    };

    public static string GetRandomName()
    {
        // The int overload of Random.Range excludes its upper bound, so each of the sixteen names
        // is equally likely.
        return names[UnityEngine.Random.Range(0, names.Length)];
    }
}
