/*
 * Lines the map's shoreline with wave strips along all four borders. PlaceWaves destroys any
 * previous strips and has PlaceWaveStripsZ scan inward from each border for the first non-water
 * cell in each column or row, creating or lengthening a strip there. It then clones every strip,
 * with its time shifted, into a second list. Update shows or hides both lists when the Waves
 * setting changes. PlaceWaves reads grid data through World.inst, and callers reach this object
 * through inst, which Start assigns.
 */
using UnityEngine;
using System.Collections.Generic;

public class WavePlacer : MonoBehaviour {
    public Transform wavePrefabZ;
    public Transform wavePrefabX;
    public static WavePlacer inst;

    /// <summary>
    /// Placement offset: x centres a strip on its column, y is the strip height, and z pushes it
    /// off the land cell toward the water.
    /// </summary>
    public Vector3 offset = new Vector3(0.5f, -0.23f, 1.45f);

    /// <summary>
    /// waves holds the strips built by the scan; waves2 holds their time-shifted clones.
    /// </summary>
    List<Transform> waves = new List<Transform>();
    List<Transform> waves2 = new List<Transform>();

    // Use this for initialization
    void Start () {
        inst = this;
    }
    
    /// <summary>
    /// Four passes, one per border. Within a pass, a column whose nearest land sits at the same
    /// depth as the previous column's lengthens the last strip instead of making a new one, for up
    /// to threshold extra columns. Int Random.Range excludes the max, so threshold is 1 or 2 at the
    /// start of a pass and 0 to 2 after each new strip. Example: a strip made at x=5 rolls 2, so
    /// x=6 and x=7 extend it (repeats 1, 2) and x=8 starts a new strip.
    /// </summary>
    public void PlaceWaveStripsZ() {
        const int length = 10;
        // -1 never equals a found depth, so each pass opens with a new strip and every extension
        // touches a strip from the same pass.
        int lastZ = -1;
        int repeats = 0;
        int threshold = Random.Range(1, 3);

        for (int x = 0; x < World.inst.GridWidth; x++) {
            //Find land in column
            int z = -1;
            // Only the first length rows from the border are searched; a column with no land that
            // close gets no strip, and since lastZ then becomes -1 the current run ends.
            for (int i = 0; i < length; i++) {
                if (World.inst.GetCellData(x, i).Type != ResourceType.Water) {
                    z = i;
                    break;
                }
            }
            if (z != -1) {
                if (lastZ == z && waves.Count > 0 && repeats < threshold) {
                    //Extend the last wave
                    Transform t = waves[waves.Count - 1];
                    // Each extension adds one unit of z scale and moves the centre half a cell
                    // along x, so the strip grows toward the new column.
                    t.position = new Vector3(t.position.x + 0.5f, -0.23f, z - 1.45f);
                    t.localScale = new Vector3(t.localScale.x, t.localScale.y, t.localScale.z + 1);
                    repeats++;
                } else {
                    //Create wave strip
                    AddWaveAt(new Vector3(x + offset.x, offset.y, z - offset.z), Quaternion.Euler(0, -90, 0), wavePrefabZ);
                    repeats = 0;
                    threshold = Random.Range(0, 3);
                }
            }
            lastZ = z;
        }

        lastZ = -1;
        repeats = 0;
        threshold = Random.Range(1, 3);

        for (int x = 0; x < World.inst.GridWidth; x++) {
            //Find land in column
            int z = -1;
            // Counts down from the top row and stops above GridHeight - length, so this side
            // checks length - 1 rows.
            for (int i = World.inst.GridHeight - 1; i > World.inst.GridHeight - length; i--) {
                if (World.inst.GetCellData(x, i).Type != ResourceType.Water) {
                    z = i;
                    break;
                }
            }
            if (z != -1) {
                if (lastZ == z && waves.Count > 0 && repeats < threshold) {
                    Transform t = waves[waves.Count - 1];
                    t.position = new Vector3(t.position.x + 0.5f, -0.23f, z + 1f + offset.z);
                    t.localScale = new Vector3(t.localScale.x, t.localScale.y, t.localScale.z + 1);
                    repeats++;
                } else {
                    // The + 1 places the strip past the far edge of the land cell, and the 90
                    // degree turn makes it face the opposite way from the bottom-border strips.
                    AddWaveAt(new Vector3(x + offset.x, offset.y, z + 1f + offset.z), Quaternion.Euler(0, 90, 0), wavePrefabZ);
                    repeats = 0;
                    threshold = Random.Range(0, 3);
                }
            }
            lastZ = z;
        }

        int lastX = -1;
        repeats = 0;
        threshold = Random.Range(1, 3);

        // Same scan turned by 90 degrees: rows instead of columns, so extensions move along z and
        // use the X prefab.
        for (int z = 0; z < World.inst.GridHeight; z++) {
            //Find land in row
            int x = -1;
            for (int i = 0; i < length; i++) {
                if (World.inst.GetCellData(i, z).Type != ResourceType.Water) {
                    x = i;
                    break;
                }
            }
            if (x != -1) {
                if (lastX == x && waves.Count > 0 && repeats < threshold) {
                    //Extend the last wave
                    Transform t = waves[waves.Count - 1];
                    t.position = new Vector3(x - offset.z, -0.23f, t.position.z + 0.5f);
                    t.localScale = new Vector3(t.localScale.x, t.localScale.y, t.localScale.z + 1);
                    repeats++;
                } else {
                    //Create wave strip
                    AddWaveAt(new Vector3(x - offset.z, offset.y, z + offset.x), Quaternion.Euler(0, 0, 0), wavePrefabX);
                    repeats = 0;
                    threshold = Random.Range(0, 3);
                }
            }
            lastX = x;
        }

        lastX = -1;
        repeats = 0;
        threshold = Random.Range(1, 3);

        for (int z = 0; z < World.inst.GridHeight; z++) {
            //Find land in row

            int x = -1;
            for (int i = World.inst.GridWidth - 1; i > World.inst.GridWidth - length; i--) {
                if (World.inst.GetCellData(i, z).Type != ResourceType.Water) {
                    x = i;
                    break;
                }
            }
            if (x != -1) {
                if (lastX == x && waves.Count > 0 && repeats < threshold) {
                    Transform t = waves[waves.Count - 1];
                    t.position = new Vector3(x + 1f + offset.z, offset.y, t.position.z + 0.5f);
                    t.localScale = new Vector3(t.localScale.x, t.localScale.y, t.localScale.z + 1);
                    repeats++;
                } else {
                    // Right border: 180 degrees mirrors the left-border strips.
                    AddWaveAt(new Vector3(x + 1f + offset.z, offset.y, z + offset.x), Quaternion.Euler(0, 180, 0), wavePrefabX);
                    repeats = 0;
                    threshold = Random.Range(0, 3);
                }
            }
            lastX = x;
        }
    }

    /// <summary>
    /// Clones the template, places it, passes a random value from 0 to 1 to its Wave component's
    /// SetTime and appends it to waves, where the extension step finds it as the last element.
    /// </summary>
    void AddWaveAt(Vector3 pos, Quaternion R, Transform WavePrefab) {
        Transform t = (Transform)Instantiate(WavePrefab);
        t.position = pos;
        t.rotation = R;
        t.GetComponent<Wave>().SetTime(Random.value);

        waves.Add(t);
    }

    /// <summary>
    /// The templates are switched on only while cloning so the clones start active, and are
    /// switched off again at the end.
    /// </summary>
    public void PlaceWaves() {
        wavePrefabX.gameObject.SetActive(true);
        wavePrefabZ.gameObject.SetActive(true);

        //destroy them all in case of a regeneration
        for (int i = 0; i < waves.Count; i++) {
            Destroy(waves[i].gameObject);
        }
        waves.Clear();

        for (int i = 0; i < waves2.Count; i++) {
            Destroy(waves2[i].gameObject);
        }
        waves2.Clear();

        // Fills waves; the clone loop below must run after it.
        PlaceWaveStripsZ();

        // Each clone copies the strip's final position and scale, and its time is set 3.2 beyond
        // the original's.
        for (int i = 0; i < waves.Count; i++) {
            Transform t = (Transform)Instantiate(waves[i]);
            t.GetComponent<Wave>().SetTime(waves[i].GetComponent<Wave>().GetTime() + 3.2f);
            waves2.Add(t);
        }

        wavePrefabX.gameObject.SetActive(false);
        wavePrefabZ.gameObject.SetActive(false);
    }

    /// <summary>
    /// Last applied visibility. Strips are created active, so starting at true means a false
    /// setting hides them on the first frame after they exist.
    /// </summary>
    bool wavesOn = true;
    void Update() {
        // Acts only on a change and only once strips exist; until then wavesOn is not updated, so
        // the change stays pending.
        if (Assets.Settings.inst.Waves != wavesOn && waves.Count > 0) {
            wavesOn = Assets.Settings.inst.Waves;
            for (int i = 0; i < waves.Count; i++) {
                waves[i].gameObject.SetActive(wavesOn);
            }
            for (int i = 0; i < waves2.Count; i++) {
                waves2[i].gameObject.SetActive(wavesOn);
            }
        }
    }
}
