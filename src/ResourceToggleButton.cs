/*
 * Two-state UI toggle: each button click flips State, which shows yesImage when on and noImage
 * when off, then raises OnToggle so listeners can read the new State.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ResourceToggleButton : MonoBehaviour {

    public Image yesImage;
    public Image noImage;
    public Button button;

    public UnityEvent OnToggle;

    private bool buttonStateOn = true;

    private void Awake() {
        button.onClick.AddListener(ButtonClick);
    }

    private void ButtonClick() {
        State = !State;
    }

    public bool State {
        get {
            return buttonStateOn;
        }
        // Raises OnToggle on every assignment, including one that leaves the value unchanged.
        set {
            buttonStateOn = value;
            yesImage.gameObject.SetActive(buttonStateOn);
            noImage.gameObject.SetActive(!buttonStateOn);
            OnToggle.Invoke();
        }
    }
}
