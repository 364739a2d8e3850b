/*
 * When Steam is initialised, logs the current user's Steam display name at Start.
 */
using UnityEngine;
using Steamworks;

public class SteamIntegration : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
		if(SteamManager.Initialized)
		{       
			string name = SteamFriends.GetPersonaName();
			Debug.Log(name);
		}
	}
}
