/*
 * Displays one entry in the save/load list. The setters format population, year, date, time and
 * resources into its text fields and set the cover image, and the two On methods attach click and
 * delete actions to its buttons.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Assets.Code.UI
{
    public class SaveLoadOption : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI date;
        public TextMeshProUGUI time;
        public TextMeshProUGUI population;
        public TextMeshProUGUI year;
        public TextMeshProUGUI resources;
        public RawImage coverImage;

        // button to click to load/save
        public Button clickable;
        public Button deleteButton;

        public void SetTitle(string title)
        {
            this.title.text = title;
        }

        public void SetDate(System.DateTime date)
        {
            // Time and date go to separate fields, each in the current culture's short format.
            time.text = date.ToShortTimeString();
            this.date.text = date.ToShortDateString();
        }

        public void SetPopulation(int population)
        {
            this.population.text = population.ToString() + " Citizens";
        }

        public void SetYear(int year)
        {
            this.year.text = "Year: "+year.ToString();
        }

        public void SetResources(Assets.Code.ResourceAmount amount)
        {
            resources.text = amount.ToString( System.Environment.NewLine);
        }

        /// <summary>
        /// This adds a listener rather than replacing one, so each call puts another action on the
        /// same button.
        /// </summary>
        public void OnClick(UnityAction action)
        {
            clickable.onClick.AddListener(action);
        }

        public void OnDelete(UnityAction action)
        {
            // The delete button is switched on only here, so entries that never get a delete
            // action keep the visibility the prefab gives it.
            deleteButton.gameObject.SetActive(true);
            deleteButton.onClick.AddListener(action);
        }

        public void SetImage(Texture texture)
        {
            coverImage.texture = texture;
        }
    }
}
