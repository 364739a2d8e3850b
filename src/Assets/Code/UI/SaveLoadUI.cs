/*
 * Builds the scrolling list for the Save and Load screens. It clears old entries, then creates one
 * SaveLoadOption for each save path, newest first, and fills it from that save's summary data.
 * Clicks go through Confirmation popups before calling LoadSave. The Save screen also gets a
 * leading "New Save" entry filled from the live player state. Confirmed loads and saves switch
 * GameState to playing mode, and confirmed deletes remove both the save and its list entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
namespace Assets.Code.UI
{
    public class SaveLoadUI : MonoBehaviour
    {
        public GameObject LoadSaveUI;
        public GameObject LoadSaveContent;
        public GameObject ConfirmLoadUI;
        public GameObject ConfirmSaveUI;
        public ScrollRect LoadSaveScrollRect;
        public TextMeshProUGUI LoadSaveTitle;
        public SaveLoadOption saveLoadOptionPrefab;
        public Button closeButton;


        public Confirmation loadConfirmation;
        public Confirmation saveConfirmation;
        public Confirmation deleteConfirmation;

        void Awake()
        {
            // The close button hands control back to the main menu mode, which returns to
            // whichever state came before this screen.
            closeButton.onClick.AddListener(() => GameState.inst.mainMenuMode.OnClickedClose());
        }

        public void ClickLoadItem(string id)
        {
            string pendingLoadId = id;      // Need to store separately, so we have a reference copy of the guid

            // show confirmation popup with buttons to Continue / Cancel
            loadConfirmation.ShowConfirmation( () =>
            {
                LoadSave.Load(pendingLoadId);
                GameState.inst.SetNewMode(GameState.inst.playingMode);
            }, ()=>
            {
                // on no; do nothing
            });
        }

        public void ClickSaveItem(string id)
        {
            string pendingSaveId = id;

            // show confirmation popup with buttons to Continue / Cancel
            saveConfirmation.ShowConfirmation(() =>
            {
                LoadSave.Save(pendingSaveId);
                GameState.inst.SetNewMode(GameState.inst.playingMode);
            }, () =>
            {
                // on no; do nothing
            });
        }

        public void ClickDeleteItem(string id, SaveLoadOption option)
        {
            string pendingDeleteId = id;

            // show confirmation popup with buttons to Continue / Cancel
            deleteConfirmation.ShowConfirmation(() =>
            {
                LoadSave.Delete(pendingDeleteId);
                // Only the clicked entry is destroyed; the rest of the list stays as it was built.
                Destroy(option.gameObject);
            }, () =>
            {
                // on no; do nothing
            });
        }

        public void SetupSaveUI()
        {
            // clear old options
            ClearOldOptions();
                        
            // Load Options
            LoadSaveTitle.text = "Save";

            // add new save option
            SaveLoadOption newSaveOption = MakeSaveLoadOption();
            newSaveOption.OnClick(() =>
            {
                // The new-save entry skips the confirmation popup. It saves at once with an empty
                // id and then resumes play.
                LoadSave.Save("");
                GameState.inst.SetNewMode(GameState.inst.playingMode);
            });

            // fill in data
            newSaveOption.SetTitle("New Save");           // title
            newSaveOption.SetDate(System.DateTime.Now);     // date
            // Population, resources and year come from the current Player rather than from a file,
            // because this entry has no save behind it yet.
            newSaveOption.SetPopulation( Player.inst.TotalWorkers());
            newSaveOption.SetResources(Player.inst.Resources);
            newSaveOption.SetYear(Player.inst.CurrYear);

            List<string> paths = new List<string>();
            paths.AddRange(LoadSave.GetSavePaths());

            // Each comparison measures how long ago each save's "world" file was last written, and
            // the smaller age sorts first. A save written 10 s ago therefore comes before one
            // written 60 s ago. The file times are read again on every comparison.
            paths.Sort(delegate (string pathA, string pathB)
            {
                double timeAInSeconds = (System.DateTime.Now - System.IO.File.GetLastWriteTime(pathA+"/world")).TotalMilliseconds;
                double timeBInSeconds = (System.DateTime.Now - System.IO.File.GetLastWriteTime(pathB+"/world")).TotalMilliseconds;

                return timeAInSeconds.CompareTo(timeBInSeconds);
            });

            // add all the other save options
            for (int i = 0; i < paths.Count; ++i)
            {
                // Copying into a local for each iteration gives every click and delete lambda its
                // own path instead of reading paths[i] later.
                string path = paths[i];
                
                SaveLoadOption option = MakeSaveLoadOption();
                option.SetImage(Util.LoadPNG(paths[i] + "/cover"));

                option.OnClick(() =>
                {
                    ClickSaveItem(path);
                });

                option.OnDelete(() =>
                {
                    // Passing the option lets a confirmed delete destroy this exact list entry.
                    ClickDeleteItem(path, option);
                });

                FillOptionData(path, ref option);
            }

            // scroll to top
            LoadSaveScrollRect.verticalNormalizedPosition = 1f;
        }

        public void SetupLoadUI()
        {
            // clear old options
            ClearOldOptions();

            // Load Options
            LoadSaveTitle.text = "Load";

            List<string> paths = new List<string>();
            paths.AddRange(LoadSave.GetSavePaths());

            paths.Sort(delegate (string pathA, string pathB)
            {
                double timeAInSeconds = (System.DateTime.Now - System.IO.File.GetLastWriteTime(pathA+"/world")).TotalMilliseconds;
                double timeBInSeconds = (System.DateTime.Now - System.IO.File.GetLastWriteTime(pathB+"/world")).TotalMilliseconds;

                return timeAInSeconds.CompareTo(timeBInSeconds);
            });

            for (int i = 0; i < paths.Count; ++i)
            {
                string path = paths[i];
                // The id is the text from the last "/" onward, including that slash; for example,
                // "saves/abc" yields "/abc".
                string guid = path.Substring(path.LastIndexOf("/"));

                SaveLoadOption option = MakeSaveLoadOption();
                option.SetImage(Util.LoadPNG(path + "/cover"));

                // Load entries listen on the Button of the option's root object, not on the
                // clickable field that Save entries use.
                option.GetComponent<Button>().onClick.AddListener(() => ClickLoadItem( guid));

                option.OnDelete(() =>
                {
                    ClickDeleteItem(path, option);
                });

                FillOptionData(path, ref option);
            }

            // scroll to top
            LoadSaveScrollRect.verticalNormalizedPosition = 1f;
        }

        public SaveLoadOption MakeSaveLoadOption()
        {
            // The copy is parented with worldPositionStays set to false, so it takes the list's
            // local layout instead of keeping the prefab's world placement.
            SaveLoadOption option = Instantiate<GameObject>(saveLoadOptionPrefab.gameObject).GetComponent<SaveLoadOption>();
            option.transform.SetParent(LoadSaveContent.transform, false);
            return option;
        }

        public void FillOptionData(string path, ref SaveLoadOption option)
        {
            // Reads the save's summary once and copies its name, year, population, resources and
            // date into the entry. The stored date is converted to local time before it is
            // displayed.
            LoadSave.WorldSummaryData summaryData = LoadSave.LoadWorldSummaryData(path);

            // fill in data
            option.SetTitle(summaryData.CityName);           // title
            option.SetYear(summaryData.Year);
            option.SetPopulation(summaryData.Population);
            option.SetResources(summaryData.Resources);
            option.SetDate(summaryData.Date.ToLocalTime());     // date
        }

        public void ClearOldOptions()
        {
            // Destroy is deferred until the end of the frame, so childCount and the child indices
            // stay stable while this loop runs. The old entries still exist in this frame while
            // the new ones are added after them.
            for (int i = 0; i < LoadSaveContent.transform.childCount; ++i)
            {
                Destroy(LoadSaveContent.transform.GetChild(i).gameObject);
            }
        }

    }
}
