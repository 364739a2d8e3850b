/*
 * Static helpers shared across the game: a bounce easing curve, mesh swapping, drawing a flat
 * circle with a LineRenderer, loading a PNG from disk, and a recursive walk over a GameObject's
 * descendants that SetLayers and BuildTab use to change layers.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

public class Util {

	// https://love2d.org/wiki/Tween.easing.outBounce
	public static float EaseOutBounce(float currentTime, float startValue, float changeInValue, float totalTime) {
		float s = 7.5625f;
		float p = 2.75f;
		float p1 = 1.5f;
		float p2 = 2.25f;
		float p3 = 2.625f;
		float pb = .75f;
		float pc = .9375f;
		float pd = .984375f;

		// Time is first normalised to 0-1, then one of four parabolic pieces is picked, split at
		// 1/2.75, 2/2.75 and 2.5/2.75. At t=1 the last piece gives 7.5625*(1/22)^2+0.984375 = 1,
		// so the result ends at startValue+changeInValue.
		if ((currentTime /= totalTime) < (1 / p))
		{
			return changeInValue * (s * currentTime * currentTime) + startValue;
		}
		else if (currentTime < (2 / p))
		{
			return changeInValue * (s * (currentTime -= (p1 / p)) * currentTime + pb) + startValue;
		}
		else if (currentTime < (2.5 / p))
		{
			return changeInValue * (s * (currentTime -= (p2 / p)) * currentTime + pc) + startValue;
		}
		else
		{
			return changeInValue * (s * (currentTime -= (p3 / p)) * currentTime + pd) + startValue;
		}
	}
	
	public static void SetMesh(Transform self, Transform prefab) {
		MeshFilter filter = self.GetComponentInChildren<MeshFilter>();
		// Assigns the prefab's shared mesh to the first MeshFilter found in self or its children.
		filter.mesh = prefab.GetComponent<MeshFilter>().sharedMesh; // get the current model's mesh
	}

	public static void SetCircle(LineRenderer lineRenderer, Vector3 center, float Radius, int segments) {
		int pointCount = segments; // add extra point to make startpoint and endpoint the same to close the circle
		
		lineRenderer.startWidth = 0.05f;
		lineRenderer.endWidth = 0.05f;
		
		// There is one more position than segments: i runs up to segments, whose angle of 2π lands
		// back on the first point and closes the ring in the XZ plane.
		lineRenderer.numPositions = pointCount + 1;

		for(int i = 0; i <= pointCount; i++) {
			float x = Radius * Mathf.Cos(((float)i / (float)pointCount) * 2 * Mathf.PI);
			float y = Radius * Mathf.Sin(((float)i / (float)pointCount) * 2 * Mathf.PI);

			Vector3 pos = new Vector3(x, 0, y);
			lineRenderer.SetPosition(i, pos + center);
		}
	}

	// Returns a PNG from the filepath
	public static Texture2D LoadPNG(string filePath) {
		 
		Texture2D tex = null;
		if (File.Exists(filePath))
		{
			byte[] fileData = File.ReadAllBytes(filePath);
			// The 2x2 size is replaced by the image's own size when LoadImage succeeds; a missing
			// file returns null.
			tex = new Texture2D(2,2);
			
			tex.LoadImage(fileData);
		}
		return tex;
	}

	public static IEnumerable<T> ComponentsInNodeAndAllDescendants<T>(GameObject startParent) where T: Component
	{
		// Walks depth-first over children only: startParent's own components are not yielded, but
		// every deeper descendant's are, with each child's components coming before its subtree.
		foreach (Transform child in startParent.transform)
		{

			foreach (T t in child.GetComponents<T>()){
				yield return t;
			}
			
			foreach (T ret in ComponentsInNodeAndAllDescendants<T>(child.gameObject))
			{
				yield return ret;
			}
		}
	}

	public static void SetLayers(GameObject obj, int layer) {

		foreach (Transform tr in ComponentsInNodeAndAllDescendants<Transform>(obj.gameObject)) {
			tr.gameObject.layer = layer;
		}
	}
}
