/*
 * Shows a yes/no panel and, on either button, runs the matching callback and then hides the panel
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Assets.Code.UI
{
    public class Confirmation : MonoBehaviour
    {
        public Button yesButton;
        public Button noButton;
        
        // wire up code for the Yes/No buttons; send on Yes/No callbacks, respectively.
        public void ShowConfirmation(UnityAction onYes, UnityAction onNo)
        {
            // Clearing first means a click runs only the callbacks from the latest call, not ones
            // left over from earlier prompts.
            yesButton.onClick.RemoveAllListeners();
            noButton.onClick.RemoveAllListeners();

            yesButton.onClick.AddListener(() =>
            {
                onYes();
                gameObject.SetActive(false);
            });

            noButton.onClick.AddListener(() =>
            {
                onNo();
                gameObject.SetActive(false);
            });

            gameObject.SetActive(true);
        }
    }
}
