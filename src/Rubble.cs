/*
 * Worker UI for rubble: it offers only demolish and hides the custom button and open/close. OnInit
 * plays the collapse sound at the rubble's position.
 */
using UnityEngine;

public class Rubble : MonoBehaviour, IWorkerUIDisplay {

	public string CustomButtonTitle() {
		return "title";
	}
	
	public string CustomButtonText() {
		return "text";
	}

	public Sprite CustomButtonImage() {
		return null;
	}

	public void CustomButtonClicked() {}
	
	public bool ShowCustomButton() {
		return false;
	}

	public bool ShowDemolish() {
		return true;
	}

	public bool ShowOpenClose()
	{
		return false;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnInit()
	{
		SfxSystem.inst.PlayFromBank("buildingcollapse", transform.position, null);
	}
}
