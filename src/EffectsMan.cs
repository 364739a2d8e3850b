using UnityEngine;
using DG.Tweening;

public class EffectsMan : MonoBehaviour 
{
	public OneOffEffect BuildEffect;
	public OneOffEffect WallHitEffect;
	public OneOffEffect GroundImpactEffect;
	public OneOffEffect LightingStrikeEffect;
	public OneOffEffect BuildingCollapseExplode;
	public OneOffEffect BuildPuff;

	public static EffectsMan inst;
	
	void Awake() 
	{
		// Set in Awake, so other scripts can use EffectsMan.inst from their Start; the last
		// instance to wake wins.
		inst = this;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
