using UnityEngine;

public class GameMode : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	public virtual void Init()
	{

	}

	/// <summary>
	/// Unity never calls this overload. The engine calls only the parameterless Update.
	/// </summary>
	public virtual void Update(float dt)
	{
	}

	public virtual void Shutdown()
	{
	}


}
