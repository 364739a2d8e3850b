using UnityEngine;

/**
*	An instance of this script is placed in each prefab that requires building/collition bounds checking. 
*	All it really does is get the bounds of the object that it is attached to.
**/
public class BoundsChecker : MonoBehaviour 
{
	public MeshRenderer mesh;

	bool valid;


	void Start() 
	{
		//Ensure that this mesh does not cast shadows.
        mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
	}

    public bool IsValid()
    {
        return valid;
    }

	/// <summary>
	/// Returns a Bounds object describing the object's 3D collision area.
	/// </summary>
	public Bounds GetBounds()
	{
		return mesh.bounds;
	}

	public void UpdateValidity()
	{
		// Invalid only while a cursor object exists and the current select mode rejects the spot;
		// with no cursor object it is always valid.
		valid = true;
		if(GameUI.inst.CursorObj != null && GameUI.inst.CurrSelectMode.CanPlace() != PlacementValidationResult.Valid)
		{
			valid = false;
		}
        SetValid(valid);
	}

	public void SetValid(bool valid)
	{
		this.valid = valid;
	}
}
