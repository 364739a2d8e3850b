using UnityEngine;

/// <summary>
/// Empty placeholder.
/// </summary>
public class BuildersGuild : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}

	void OnAddJobs(Building b) {
	}
	
	// Update is called once per frame
	void Update () {

	}
}
