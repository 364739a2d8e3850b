/*
 * Unity component holding line, residence and building references.
 */
using UnityEngine;

public class ResidentLocator : MonoBehaviour {
    LineRenderer[] lines;
    IResidence residence;
    Building b;

	void Awake () {
	}
	
	void Update () {
    }
}
