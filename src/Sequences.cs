/*
 * Rises while rotating, then flattens, with a relative X move inserted at zero that spans both
 * steps (two seconds); plays four yoyo loops.
 */
using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour
{
	public Transform target;

	void Start ()
	{
		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(target.DOMoveY(2f, 1f));
		mySequence.Join(target.DORotate(new Vector3(0f, 135f, 0f), 1f));
		mySequence.Append(target.DOScaleY(0.2f, 1f));
		mySequence.Insert(0f, target.DOMoveX(4f, mySequence.Duration()).SetRelative());
		mySequence.SetLoops(4, LoopType.Yoyo);
	}
}
