/*
 * Inspector-editable record that groups named sound clips with a template AudioSource.
 */
using UnityEngine;

using Assets;

[System.Serializable]
public class SfxGroup
{
	public string name;
	public AudioSource audioSourceTemplate;
	public AudioClip[] sfxGroup;
}
