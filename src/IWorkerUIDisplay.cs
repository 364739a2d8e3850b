/*
 * Lets a building choose which worker-panel buttons appear and supply a custom button's title,
 * text, image and click handler.
 */
using UnityEngine;

public interface IWorkerUIDisplay {
    bool ShowCustomButton();
    bool ShowOpenClose();
    bool ShowDemolish();
    string CustomButtonTitle();
    string CustomButtonText();
    Sprite CustomButtonImage();
    void CustomButtonClicked();
}
