/*
 * A pooled particle effect. Create takes an instance from the pool, initializes it and stops its
 * child particle systems, and CreateAndPlay also starts them. Each frame, Update applies color to
 * every child system and returns the effect to the pool once none of them is alive, unless
 * AllowRelease is false.
 */
using UnityEngine;

public class OneOffEffect : PooledObject
{
	public Color color;

	// used in editor when previewing fx
	public bool AllowRelease = true;

	public OneOffEffect Create(Vector3 pos)
	{
		OneOffEffect ret = Alloc(pos) as OneOffEffect;
		ret.Init();
		ret.Stop();
		return ret;
	}

	public OneOffEffect CreateAndPlay(Vector3 pos)
	{
		OneOffEffect ret = Create(pos);
		ret.Play();
		return ret;
	}

	void Awake()
	{
		disableBuiltInTickable = true;
	}

	void Start()
	{
	}
	
	void Update()
	{

		// The child systems are fetched again every frame rather than cached.
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		bool playing = false;
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].startColor = color;
			playing |= systems[i].IsAlive();
		}

		if (playing == false && AllowRelease)
			Release();
	}

	public override void Init()
	{
		base.Init();
	}

	/// <summary>
	/// Stopping the systems and allowing release lets the next Update return the effect to the pool
	/// once its particles have died out.
	/// </summary>
	public void DoRelease()
	{
		Stop();
		AllowRelease = true;
	}

	public void Play()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].Play();
		}
	}

	public void Stop()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].Stop();
		}
	}
}
