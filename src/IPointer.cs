/*
 * Abstracts a pointing input as a ray plus primary and secondary press and release flags.
 */
using UnityEngine;

public interface IPointer 
{
	Ray GetRay();
    bool GetPrimaryDown();
    bool GetPrimaryUp();
    bool GetSecondaryDown();
    bool GetSecondaryUp();
}
