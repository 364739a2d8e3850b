/*
 * Shows a pulsing rectangular outline made of four edge bars and four corner pieces. SetShape
 * stores the area size, moves the object to the given center and lays the pieces out. SetOptions
 * starts an endless tween of the bend value, and each tween update re-lays the pieces through
 * MorphShape.
 */
using UnityEngine;
using DG.Tweening;

public class CellHighlighter : MonoBehaviour
{
    public GameObject northCube, southCube;
    public GameObject westCube, eastCube;
    public GameObject[] corners;
    float smallSideScale = 0.1f;

    Tween scaleTween;

    Vector3 offset;
    Vector3 size;
    float bend;

    public float barScaleMod = 0.2f;

    /// <summary>
    /// The north bar's y scale becomes the thickness used for every bar.
    /// </summary>
    void Start() {
       smallSideScale = northCube.transform.localScale.y;
    }

    public void SetOptions(float startBend, float endBend, float cycleDuration, Ease ease) {
       this.bend = startBend;
       // Killing the previous tween keeps a single tween writing bend. The new one yoyos forever
       // and ignores time scale.
       scaleTween.Kill();
       scaleTween = DOTween.To(() => bend, val => bend = val, endBend, cycleDuration).SetEase(ease).SetUpdate(true).SetLoops(-1, LoopType.Yoyo).OnUpdate(() => MorphShape(bend));
    }

   public void SetShape(Vector3 center, Vector3 size) {
      this.size = size;
      this.offset = size.xz() / 2;

      transform.position = center.xz();
      MorphShape(0);
   }

    /// <summary>
    /// Each bar grows by bend and moves out by bend/2 from its edge. Example: size x 2, barScaleMod
    /// 0.2 and bend 0.2 give a north bar 0.6 plus thickness long, at z -0.1 before offset is
    /// subtracted.
    /// </summary>
    void MorphShape(float bend) {
      Vector3 barScale = size * barScaleMod;

       northCube.transform.localScale = new Vector3(barScale.x + bend + smallSideScale, smallSideScale, smallSideScale);
       northCube.transform.localPosition = new Vector3(size.x / 2f, 0, - bend / 2) - offset;

       southCube.transform.localScale = new Vector3(barScale.x + bend + smallSideScale, smallSideScale, smallSideScale);
       southCube.transform.localPosition = new Vector3(size.x / 2f, 0, size.z + bend / 2) - offset;

       westCube.transform.localScale = new Vector3(smallSideScale, smallSideScale, barScale.z + bend + smallSideScale);
       westCube.transform.localPosition = new Vector3(- bend / 2, 0, size.z / 2) - offset;

       eastCube.transform.localScale = new Vector3(smallSideScale, smallSideScale, barScale.z + bend + smallSideScale);
       eastCube.transform.localPosition = new Vector3(size.x + bend / 2, 0, size.z / 2) - offset;

       // Corners ignore bend: a 2 by 2 area puts them at ±0.525 on x and z.
       Vector3 cornerMod = size - new Vector3(0.95f, 0, 0.95f);

       corners[0].transform.localPosition = new Vector3(cornerMod.x / 2, 0, - cornerMod.z / 2);
       corners[1].transform.localPosition = new Vector3(-cornerMod.x / 2, 0, cornerMod.z / 2);
       corners[2].transform.localPosition = new Vector3(- cornerMod.x / 2, 0, - cornerMod.z / 2);
       corners[3].transform.localPosition = new Vector3(cornerMod.x / 2, 0, cornerMod.z / 2);
    }

}
