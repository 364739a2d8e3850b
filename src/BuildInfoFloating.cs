/*
 * Singleton floating info window. PointAt moves it to a horizontal position, shows it and cancels
 * any pending hide. Hide starts a half-second timer, after which Update deactivates the window.
 * HideInstant closes it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildInfoFloating : MonoBehaviour {

    public static BuildInfoFloating inst;
	public GameObject window;
	public TextMeshProUGUI description;
	public TextMeshProUGUI cost;
	public Text wood;
	public Text stone;
	public Text gold;
	
	Timer hideTimer;

	bool showing = false;
    Vector3[] corners = new Vector3[4];

	private void Awake()
	{
        inst = this;
    }

	void Start() 
    {
        GetComponent<CanvasRenderer>().SetAlpha(0);

		hideTimer = new Timer(0.5f);
    }

	public void PointAt(float posX)
	{
		// Resetting and disabling the timer cancels any hide started earlier by Hide.
		hideTimer.Reset();
		hideTimer.Enabled = false;
		window.transform.position = window.transform.position.yz() + new Vector3(posX, 0, 0);
		window.SetActive(true);
	}

	private void Update()
	{
		// Unscaled time lets the hide delay run even when game time is slowed or paused.
		if(hideTimer.Update(Time.unscaledDeltaTime, true))
		{
			window.SetActive(false);
		}    
	}

	public void Hide()
	{
		hideTimer.Enabled = true;
	}

	public void HideInstant()
	{
		window.SetActive(false);
	}
}
