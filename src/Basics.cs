/*
 * Moves two cubes back and forth forever by (-2, 2, 0) relative over one second, cubeA through the
 * DOMove shortcut and cubeB through generic DOTween.To.
 */
using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour
{
	public Transform cubeA;
	public Transform cubeB;

	void Start ()
	{
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
		cubeA.DOMove(new Vector3(-2f, 2f, 0f), 1f)
			.SetRelative()
			.SetLoops(-1, LoopType.Yoyo);
		DOTween.To(
			getter: () => cubeB.position, 
			setter: (x) => cubeB.position = x, 
			endValue: new Vector3(-2f, 2f, 0f), 
			duration: 1f)
			.SetRelative()
			.SetLoops(-1, LoopType.Yoyo);
	}
}
