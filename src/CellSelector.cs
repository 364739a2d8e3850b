/*
 * Shows a pulsing, recolorable rectangular outline of four edge bars and four corner pieces.
 * SetShape stores the area size, moves the object to the given center and lays the pieces out.
 * SetOptions starts an endless tween of the bend value whose updates re-lay the pieces through
 * MorphShape, and SetColor tints every piece.
 */
using UnityEngine;
using DG.Tweening;

public class CellSelector : MonoBehaviour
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

    void Start() {
       // The north bar's y scale becomes the thickness used for every bar.
       smallSideScale = northCube.transform.localScale.y;
    }

    /// <summary>
    /// Reading .material gives each renderer its own material instance, so the tint changes only
    /// this outline's pieces.
    /// </summary>
    public void SetColor(Color col) {
        northCube.GetComponent<MeshRenderer>().material.color = col;
        southCube.GetComponent<MeshRenderer>().material.color = col;
        eastCube.GetComponent<MeshRenderer>().material.color = col;
        westCube.GetComponent<MeshRenderer>().material.color = col;

        for (int i = 0; i < corners.Length; i++) {
            corners[i].GetComponent<MeshRenderer>().material.color = col;
        }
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
    /// Each bar grows by bend and moves out by bend/2 from its edge. With size x 2, barScaleMod 0.2
    /// and bend 0.2, the north bar is 0.6 plus thickness long.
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

       float cornerBend = bend;
       // Unlike in the highlighter, corners follow bend: for a 2 by 2 area they sit at ±0.5 when
       // bend is 0 and at ±0.6 when bend is 0.2.
       Vector3 cornerMod = size - new Vector3(1 - cornerBend, 0, 1 - cornerBend);

       corners[0].transform.localPosition = new Vector3(cornerMod.x / 2, 0, - cornerMod.z / 2);
       corners[1].transform.localPosition = new Vector3(-cornerMod.x / 2, 0, cornerMod.z / 2);
       corners[2].transform.localPosition = new Vector3(- cornerMod.x / 2, 0, - cornerMod.z / 2);
       corners[3].transform.localPosition = new Vector3(cornerMod.x / 2, 0, cornerMod.z / 2);
    }

}
