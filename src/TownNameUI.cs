/*
 * Shows, edits and saves the town's name and its size title. Awake wires the name input field so
 * hotkeys are switched off while typing and the town is renamed when editing ends, then resets the
 * display and sets the static inst. Each frame, Update compares the worker count with the highest
 * count seen and moves the size label through the thresholds it passes. The nested save class
 * stores that count, the name and the displayed title.
 */
using UnityEngine;
using TMPro;
using System.Linq;

public class TownNameUI : MonoBehaviour
{
    public TextMeshProUGUI citySizeLabel;
    public TMP_InputField cityNameInput;

    /// <summary>
    /// Reset reads element 0, so the array must not be empty.
    /// </summary>
    public TownSizeThresolds[] townSizeThresolds;
    public string[] startingTownName;

    public static TownNameUI inst;

    /// <summary>
    /// Rises only in Update and is set back to zero by Reset, so the title never moves down when
    /// workers leave.
    /// </summary>
    private int highestPopulation = 0;
    
    public string townName;

    [System.Serializable]
    public class TownNameSaveData : SaveClass<TownNameUI, TownNameUI.TownNameSaveData>
    {
        public int highestPopulation;
        public string townName;
        public string townTitle;

        public override TownNameSaveData Pack(TownNameUI obj)
        {
            this.highestPopulation = obj.highestPopulation;
            this.townName = obj.townName;
            // The title is saved as the text on screen, not worked out again from the thresholds.
            this.townTitle = obj.citySizeLabel.text;

            return this;
        }

        public override TownNameUI Unpack(TownNameUI obj)
        {
            // Restoring the count means thresholds already passed are not logged again after a
            // load.
            obj.highestPopulation = this.highestPopulation;
            obj.townName = this.townName;
            obj.cityNameInput.text = this.townName;
            obj.citySizeLabel.text = this.townTitle;

            return obj;
        }
    }

    void Awake()
    {
        cityNameInput.onStartEdit.AddListener(delegate { DisableHotkeys(); });
        cityNameInput.onEndEdit.AddListener(delegate (string val) {
            EnableHotkeys();

            // The untrimmed text is compared, and trimming happens only when a rename goes ahead.
            if (val != townName)
                SetTownName(val.Trim());
        });

        // Reset runs before inst is assigned.
        Reset();

        inst = this;
    }
    public void Reset()
    {
        highestPopulation = 0;

        cityNameInput.text = townName;
        citySizeLabel.text = townSizeThresolds[0].name;
    }

    private void EnableHotkeys()
    {
        GameState.inst.AlphaNumericHotkeysEnabled = true;
    }
    private void DisableHotkeys()
    {
        GameState.inst.AlphaNumericHotkeysEnabled = false;
    }

    public void SetTownName(string newName)
    {
        KingdomLog.TryLog("townchangename", "The King has decreeded that " + townName + " shall henceforth me known as " + newName, KingdomLog.LogStatus.Neutral);
        townName = newName;
        cityNameInput.text = townName;
    }
    void Update()
    {
        // Thresholds are scanned in array order, and the label ends on the last one passed. With a
        // highest count of 4, 12 workers and requirements 5, 10 and 20, the first two are logged
        // and the label ends on the second. The highest count then becomes 12.
        if (Player.inst.Workers.Count > highestPopulation)
        {
            foreach (TownSizeThresolds ts in townSizeThresolds)
            {
                if(ts.peopleRequired > highestPopulation)
                {
                    if(Player.inst.Workers.Count >= ts.peopleRequired)
                    {
                        KingdomLog.TryLog("townsizegrowth", "祝贺你!你的曾经" + citySizeLabel.text + "现在已经成为" + GetCitySizeWithArticle(ts.name), KingdomLog.LogStatus.Neutral, 20f);
                        citySizeLabel.text = ts.name;
                    }
                }
            }

            highestPopulation = Player.inst.Workers.Count;
        }
    }
    /// <summary>
    /// Uses "an" only when the first character is in the uppercase vowel set, so "Hamlet" gives "a
    /// Hamlet". The name must not be empty, because city[0] is read.
    /// </summary>
    string GetCitySizeWithArticle(string city)
    {
        // Define the set of vowels
        string vowels = "AEIOU";

        // Get the first character of the input string and convert it to uppercase
        char firstCharacter = city[0];

        // Check if the first character is a vowel
        return vowels.Contains(firstCharacter.ToString()) ? "an " + city : "a " + city;
    }
}
