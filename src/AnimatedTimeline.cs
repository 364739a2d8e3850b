/*
 * Drives a popup that previews recorded screenshots as a looping animation and uploads the
 * finished GIF file to an image-hosting web API. Open stops the timelapse recording and turns
 * hotkeys off. StartExport reads the file and posts it, and the WaitForRequest coroutine fills in
 * the share link when the reply succeeds. The processComplete flag makes the same submit button
 * close the popup once a reply has arrived, and Close restarts recording.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SimpleJSON;
using System.Collections.Generic;

public class AnimatedTimeline : MonoBehaviour {

	public Button submitButton;
	public Text buttonText;
	public InputField titleField;
	public InputField descriptionField;
	public Text linkText;
	public RawImage image;
	bool processComplete = false;
	/// <summary>
	/// Ten frames per second for the preview loop.
	/// </summary>
	Timer frameTime = new Timer(1f/10f);
	int demoGifIndex = 0;
	
	void Init()
	{
		linkText.gameObject.SetActive(false);
		submitButton.interactable = true;
	}

	public void clickStatus()
	{
		if (processComplete)
		{
			Application.OpenURL(linkText.text);
			buttonText.text = "Return to Game";
			submitButton.interactable = true;
		}
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
		GameState.inst.AlphaNumericHotkeysEnabled = true;
		// Recording is reopened at the current screenshot size once the popup is dismissed.
		World.inst.gifMakerTimelapse.OpenGif(World.inst.ScreenshotWidth, World.inst.ScreenshotHeight, 100);
	}
	
	public void Open()
	{
		Init();
		// The GIF is closed before its size is read; for example, 5,242,880 bytes shows as
		// "5.00MBs".
		World.inst.gifMakerTimelapse.CloseGif();
		// Hotkeys that GameState checks stay off while text is typed into the fields.
		GameState.inst.AlphaNumericHotkeysEnabled = false;
		buttonText.text = "Upload ( " + ((World.inst.gifMakerTimelapse.GifSize()/(1024f*1024f)).ToString("f2")) + "MBs )";
	}
	
	public void StartExport()
	{
		//if post has already completed, we close the popup
		if (processComplete)
		{
			Close();
			return;
		}

		//otherwise we standby while we wait
		submitButton.interactable = false;
		processComplete = false;
		UploadGif();
	}
	
	public void UploadGif()
	{
		WWW www;

		System.IO.Stream reader = new System.IO.FileStream(World.inst.gifMakerTimelapse.GifPath, System.IO.FileMode.Open);
		byte[] bytes = new byte[reader.Length];
		reader.Read(bytes, 0, (int)reader.Length);
		buttonText.text = "Uploading... ( " + ((reader.Length/(1024f*1024f)).ToString("f2")) + "MBs )";
		reader.Close();
		reader.Dispose();

		var url = "https://imgur-apiv3.p.mashape.com/3/image";
		
		var form = new WWWForm();
		form.AddField("description", descriptionField.text);
		// The whole file is sent base64-encoded in a form field, matching the "type" field below.
		form.AddField("image", System.Convert.ToBase64String(bytes));
		form.AddField("title", titleField.text);
		form.AddField("type", "base64");
		
		var headers = new Dictionary<string, string>();
		headers.Add("X-Mashape-Key", "YOUR_MASHAPE_KEY");
		headers.Add("Authorization", "Client-ID YOUR_IMGUR_CLIENT_ID");
		headers.Add("Content-Type", "application/x-www-form-urlencoded");

		www = new WWW(url, form.data, headers);
		StartCoroutine(WaitForRequest(www));
	}
	
	void Update()
	{
		List<Texture2D> textures = World.inst.screenshotTextures;
		if (textures.Count > 0)
		{
			if (frameTime.Update(Time.deltaTime))
			{
				// Advances once per timer tick and wraps, so with 3 textures index 2 becomes 0.
				demoGifIndex = ++demoGifIndex % textures.Count;
			}
			image.texture = textures[demoGifIndex];
		}
	}
	
	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		
		// check for errors
		if (www.error == null)
		{
			JSONNode json = JSON.Parse(www.text);
			// The reply's data.id is appended to the share address; an error reply is only logged
			// and leaves the button text unchanged.
			linkText.text = "http://share.example/share/?id=" + json["data"]["id"];
			buttonText.text = "GIF Ready!";
			linkText.gameObject.SetActive(true);
			processComplete = true;
		} else {
			Debug.Log("WWW Error: "+ www.error);
		}    
	}

}
