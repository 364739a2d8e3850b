/*
 * Animates a 50 by 50 grid of cloud puffs from Perlin noise on a background thread and draws them
 * all as one combined mesh. Start instantiates a model per grid cell, merges the child meshes into
 * one quad object, and starts TickClouds. TickClouds keeps rewriting each cell's data vector: x is
 * the puff's value, commented as opacity, and y and w are a sideways shove toward the largest
 * neighbour. Update runs on the main thread. It copies those vectors into the mesh tangents for
 * the shader, blends colours by stormAlpha, and projects the camera, mouse and selected cell onto
 * the cloud plane, where the thread clears holes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using UnityEngine.UI;

public class CloudSystem : MonoBehaviour {

    public GameObject cloudModel = null;

    private int width = 50;
    private int depth = 50;
    
    /// <summary>
    /// One entry per grid cell, indexed by index(x, z), so 2500 in all.
    /// </summary>
    private GameObject[] models;
    /// <summary>
    /// Per cell, x is the opacity, and y, z and w are first set to the cell's world position.
    /// TickClouds then treats y and w as shove offsets and clamps them into ±0.5 on its first pass.
    /// </summary>
    private Vector4[] data;
    /// <summary>
    /// A random per-cell value in [0, 1] that, multiplied by FreqChaos, varies each cell's noise
    /// frequency.
    /// </summary>
    private float[] frequencies;

    public static CloudSystem inst = null;

    /// <summary>
    /// The noise level a cell must exceed to show a cloud in calm weather; stormThreshold1 is the
    /// storm value, and stormAlpha blends between the two.
    /// </summary>
    [Range(0, 1)]
    public float threshold1 = 0.5f;

    [Range(0, 1)]
    public float stormThreshold1 = 0.2f;

    [Range(0, 1)]
    public float threshold2 = 0.625f;

    Thread UpdateThread;
    /// <summary>
    /// Marked volatile so the background loop sees the flag that OnDestroy sets on the main thread.
    /// </summary>
    volatile bool destroyed;

    /// <summary>
    /// The peak size a cell can reach, multiplied by its noise value; stormSize2 takes over as
    /// stormAlpha approaches 1.
    /// </summary>
    public float size2 = 2;
    public float stormSize2 = 3;

    public float BaseFreq = 6;
    [Range(0, 1)]
    public float FreqChaos = 0.3f;

    public float MaskFrequencyDiv = 2;

    public float stormScaleSpeed = 1.5f;

    /// <summary>
    /// Maps the camera's zoom distance to the radius of the hole cleared around the camera's view
    /// point.
    /// </summary>
    public AnimationCurve CamFadeRadiusToCamZoomDist;
    private float cloudHeight = 7;
    private System.DateTime LastTime;
    private int frameCheck = 0;
    private float totalTime = 0;

    CombineInstance[] combine;
    private GameObject Cloud1;
    /// <summary>
    /// Flattens grid coordinates in x-major order: with depth 50, (2, 3) maps to 103.
    /// </summary>
    private int index(int x, int z)
    {
        int index = x * depth + z;
        return index;
    }

    public float timeScale = 0.4f;
    public float ScaleInSpeed = 4;
    public float ScaleOutSpeed = 4;
    public Color CloudColor;
    public Color CloudEmission;
    public Color RainCloudColor;
    public Color RainCloudEmission;
    public Color BottomCloudColor;
    public Color BottomCloudEmission;
    public Color BottomRainCloudColor;
    public Color BottomRainCloudEmission;
    private Vector4[] texCoords;

    /// <summary>
    /// The storm blend, from 0 for calm to 1 for full storm. Both threads read it for sizes,
    /// speeds, thresholds and colours.
    /// </summary>
    public float stormAlpha;
    void Start () {
        inst = this;

        // setup all the clouds
        models = new GameObject[width * depth];
        data = new Vector4[models.Length];
        frequencies = new float[models.Length];

        // Puffs are created in the same x-major order as index(). CopyTexCoords maps the blocks of
        // the combined mesh to data entries by their position.
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < depth; z++)
            {
                int index = this.index(x, z);
                // create a unique set of data for these cells.
                GameObject go = GameObject.Instantiate(cloudModel);
                go.transform.SetParent(transform);
                models[index] = go;
                data[index].x = 0; // opacity
                // Each puff sits at its cell centre, offset by half a unit on every axis from the
                // system's position.
                Vector3 location = new Vector3(x, 0, z) + transform.position + new Vector3(0.5f, 0.5f, 0.5f);
                data[index].y = location.x;
                data[index].z = location.y;
                data[index].w = location.z;
                frequencies[index] = Random.value;

                go.transform.position = location;
                go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }

        // Meshes are merged only after all puffs exist, so every puff is part of the merge.
        SetupCombineMeshes();

        // As a background thread it does not keep the process alive on exit; it otherwise stops
        // only when destroyed is set.
        UpdateThread = new Thread(TickClouds);
        UpdateThread.IsBackground = true;
        UpdateThread.Start();
    }
    float locX;
    float locZ;
    void TickClouds()
    {
        while (!destroyed)
        {


            // While clouds are hidden the loop only sleeps, so the grid stays frozen until they
            // are shown again.
            if (Assets.Settings.inst.ShowClouds) {

                frameCheck++;

                // Elapsed time uses the Milliseconds component of the span, so 20 ms since the
                // last pass gives q = 0.02. q2, 35% of q, eases the shoving.
                float q = (System.DateTime.Now - LastTime).Milliseconds / 1000.0f;
                LastTime = System.DateTime.Now;
                float q2 = q * 0.35f;


                float maxY = 0.5f;

                // logic 
                float size2 = Mathf.Lerp(this.size2, stormSize2, stormAlpha);
                // With stormAlpha at 0.5 and the default values, the blends give size 2.5, scale
                // speed 1.25 and threshold 0.35.
                float scaleSpeed = Mathf.Lerp(1, stormScaleSpeed, stormAlpha);
                float ScaleOutDt = q * ScaleOutSpeed * scaleSpeed;
                float ScaleInDt = q * ScaleInSpeed * scaleSpeed;
                float time = totalTime * 0.5f;
                float time2 = totalTime;
                // The noise frequency grows by one at full storm. Each cell then adds up to
                // FreqChaos more from its random value, so neighbouring cells sample slightly
                // different scales.
                float frequency = BaseFreq + stormAlpha * (1);
                float threshold = Mathf.Lerp(threshold1, stormThreshold1, stormAlpha );
                int Index = 0;
                for (int x = 0; x < width; x++)
                {
                    float xf = ((float)x / (float)width);
                    for (int z = 0; z < depth; z++)
                    {
                        float chaosFreq = frequency + frequencies[Index] * FreqChaos;
                        float yf = ((float)z / (float)depth);

                        // do our perlin noise.
                        float perlin = Mathf.PerlinNoise(time + xf * chaosFreq, time2 + yf * chaosFreq); // cloud base
                        // The mask samples the same spot at a frequency divided by
                        // MaskFrequencyDiv, which gives broader shapes. A cell is visible only
                        // where the base exceeds the threshold and the mask exceeds 0.5; for
                        // example, base 0.6 over threshold 0.5 with mask 0.7 targets 2 × 0.6 =
                        // 1.2.
                        float perlin2 = Mathf.PerlinNoise(time + (xf * chaosFreq / MaskFrequencyDiv), time2 + (yf * chaosFreq / MaskFrequencyDiv)); // cloud mask
                        float maxOut = 0;
                        // only show big areas with no gaps, used the "Mask" perlin noise value to do it.
                        if ( perlin > threshold && perlin2 > 0.5f) {
                            maxOut = (size2 * perlin);
                        }

                        // every pixel checks to see if its neighbor is greater than it, if so it follows that neighbors height.

                        int goalX = x;
                        int goalZ = z;
                        // The value steps toward its target and is clamped at the target, so it
                        // never overshoots. For example, 1.0 with target 1.2 and a step of 0.08
                        // becomes 1.08, while a step of 0.3 stops at 1.2.
                        float currVal = data[Index].x;
                        
                        if (currVal > maxOut)
                        {
                            currVal -= ScaleOutDt;
                            data[Index].x = Mathf.Max(maxOut, currVal);
                        }
                        else
                        {
                            currVal += ScaleInDt;
                            data[Index].x = Mathf.Min(maxOut, currVal);
                        }


                        float moveToX = 0;
                        float moveToZ = 0;
                        // Only cells that are visible but not yet large, above 0.001 and below
                        // 1.25, look for a larger neighbour to lean toward.
                        if (data[Index].x > 0.001f && data[Index].x < 1.25f)
                        {
                            float highestNeighborX = 0; // this is cheaper than avg of neighbors if all of them are shoving
                            float highestNeighborZ = 0;
                            float highestY = currVal; // we only care about finding the one largest neighbor, and then skipping avg completly

                            int foundIndex = -1;
                            for (int xx = -1; xx < 2; xx++)
                            {
                                for (int zz = -1; zz < 2; zz++)
                                {
                                    // The check keeps the flattened index between 1 and
                                    // models.Length - 1. A neighbour wins only if it is larger
                                    // than the cell's stepped value and than every neighbour
                                    // before it.
                                    int searchIndex = index(xx + x, zz + z);
                                    if (searchIndex > 0 && searchIndex < models.Length)
                                    {
                                        if (data[searchIndex].x > highestY)
                                        {
                                            foundIndex = searchIndex;
                                            highestY = data[searchIndex].x;
                                            highestNeighborX = xx + x;
                                            highestNeighborZ = zz + z;
                                        }
                                    }
                                }
                            }

                            if (foundIndex != -1)
                            {
                                // The move target is the offset to the largest neighbour, -1, 0 or
                                // 1 on each axis. With no larger neighbour it stays 0, and the
                                // shove eases back to the centre.
                                moveToX = highestNeighborX - goalX;
                                moveToZ = highestNeighborZ - goalZ;
                            }
                        }

                        // shove animation
                        float shoveX = data[Index].y + (moveToX - data[Index].y) * q2;
                        // Each shove moves a fraction q2 of the way toward its target, then is
                        // capped at ±maxY.
                        float shoveZ = data[Index].w + (moveToZ - data[Index].w) * q2;

                        // shove caps
                        if (shoveX > maxY)
                        {
                            shoveX = maxY;
                        }
                        if (shoveX < -maxY)
                        {
                            shoveX = -maxY;
                        }

                        if (shoveZ > maxY)
                        {
                            shoveZ = maxY;
                        }
                        if (shoveZ < -maxY)
                        {
                            shoveZ = -maxY;
                        }

                        data[Index].y = shoveX;
                        data[Index].w = shoveZ;
                        Index++;
                    }
                }

                float fadeAtRadius = 0;
                // The camera hole only has a radius in playing mode; otherwise the radius is 0 and
                // PunchHoleAndRadius visits no cells. The mouse and selection holes always keep
                // radii of at least 4 and 6.
                if (GameState.inst.playingMode == GameState.inst.CurrMode)
                {
                    fadeAtRadius = CamFadeRadiusToCamZoomDist.Evaluate(Cam.inst.dist);
                }
                // These positions are written by Update on the main thread and read here.
                PunchHoleAndRadius(camPos, fadeAtRadius, ScaleOutDt);

                PunchHoleAndRadius(mousePos, Mathf.Max(4, fadeAtRadius * 1.2f), ScaleOutDt);

                PunchHoleAndRadius(selectedObjPos, Mathf.Max(6, fadeAtRadius * 1.2f), ScaleOutDt);

            }
            // Sleeping 1 ms each pass limits how fast the loop spins, whether or not clouds are
            // shown.
            Thread.Sleep(1);

        }
    }

    void PunchHoleAndRadius(Vector3 pos, float radius, float scaleOutDt)
    {
        float cellSize = 1.333333333333f; // cell sizes dont map evenly to cloud sizes so we convert 1 to 1.3333333
        // A world x of 15, with the system at x 0, becomes grid x 20.
        float x = pos.x * cellSize - locX;
        float z = pos.z * cellSize - locZ;

        // The square around the circle is clamped to the grid, and the end bounds are exclusive,
        // so a circle wholly off the grid visits nothing.
        int xStart = Mathf.Clamp((int)(x - radius), 0, width);
        int zStart = Mathf.Clamp((int)(z - radius), 0, depth);
        int xEnd = Mathf.Clamp((int)(x + radius), 0, width);
        int zEnd = Mathf.Clamp((int)(z + radius), 0, depth);


        float radiusSqr = radius * radius;
        for (int xx = xStart; xx < xEnd; xx++)
        {
            for (int zz = zStart; zz < zEnd; zz++)
            {
                int index = this.index(xx, zz);
                float distSqr = (x - xx)*(x - xx) + (z - zz)*(z - zz);
                // Cells inside the circle fade three times faster than normal scale-out and stop
                // at zero. Once outside the circle they grow back toward their noise target.
                if (distSqr < radiusSqr)
                {
                    float currVal = data[index].x;
                    if (currVal > 0)
                    {
                        currVal -= scaleOutDt * 3;
                        data[index].x = Mathf.Max(0, currVal);
                    }
                }
            }
        }


    }

    private void SetupCombineMeshes()
    {
        // The combined object is a quad primitive created only once; the merge below replaces its
        // mesh contents.
        if (!Cloud1)
            Cloud1 = GameObject.CreatePrimitive(PrimitiveType.Quad);

        List<MeshFilter> meshFilters = new List<MeshFilter>();
        // Every MeshFilter under this object is gathered, baked with its world matrix, and then
        // deactivated so that only the merged mesh draws.
        GetComponentsInChildren<MeshFilter>(meshFilters);
        combine = new CombineInstance[meshFilters.Count];
        for (int i = 0; i < combine.Length; i++)
        {

            combine[i].mesh = meshFilters[i].sharedMesh;
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
            meshFilters[i].gameObject.SetActive(false);
        }

        Cloud1.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        // Marked dynamic because CopyTexCoords rewrites its tangents every frame while clouds are
        // shown.
        Cloud1.GetComponent<MeshFilter>().mesh.MarkDynamic();
        // The material and shadow settings come from this object's own MeshRenderer.
        Cloud1.GetComponent<MeshRenderer>().sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
        Cloud1.GetComponent<MeshRenderer>().receiveShadows = GetComponent<MeshRenderer>().receiveShadows;
        Cloud1.GetComponent<MeshRenderer>().shadowCastingMode = GetComponent<MeshRenderer>().shadowCastingMode;

        // This gives 24 tangent slots per combined instance. Unity needs the tangents array to
        // match the mesh's vertex count, so each merged cloud mesh has to contribute 24 vertices.
        texCoords = new Vector4[combine.Length * 24];
        
    }

    private void CopyTexCoords()
    {
        for (int i = 0; i < (texCoords.Length); i += 24)
        {

            // Slots i to i + 23 carry data[i / 24]; for example, slots 48 to 71 carry data[2], so
            // every vertex of one puff gets the same vector.
            int dataIndex = i / 24;

            texCoords[i] = data[dataIndex];
            texCoords[i+1] = data[dataIndex];
            texCoords[i+2] = data[dataIndex];
            texCoords[i+3] = data[dataIndex];

            texCoords[i+4] = data[dataIndex];
            texCoords[i+5] = data[dataIndex];
            texCoords[i+6] = data[dataIndex];
            texCoords[i+7] = data[dataIndex];

            texCoords[i+8] = data[dataIndex];
            texCoords[i+9] = data[dataIndex];
            texCoords[i+10] = data[dataIndex];
            texCoords[i+11] = data[dataIndex];

            texCoords[i+12] = data[dataIndex];
            texCoords[i+13] = data[dataIndex];
            texCoords[i+14] = data[dataIndex];
            texCoords[i+15] = data[dataIndex];

            texCoords[i+16] = data[dataIndex];
            texCoords[i+17] = data[dataIndex];
            texCoords[i+18] = data[dataIndex];
            texCoords[i+19] = data[dataIndex];

            texCoords[i+20] = data[dataIndex];
            texCoords[i+21] = data[dataIndex];
            texCoords[i+22] = data[dataIndex];
            texCoords[i+23] = data[dataIndex];
        }

        // normal will be terrible... we have to beat this into our shader which will do shitty lighting
        Cloud1.GetComponent<MeshFilter>().mesh.tangents = texCoords;
    }

    // Update is called once per frame
    void Update () {
        // Cached for the background thread, which cannot read the Transform because Unity's API is
        // main-thread only.
        locX = transform.position.x;
        locZ = transform.position.z;

        // The top and bottom colours are each blended from their calm value to their rain value by
        // stormAlpha.
        Cloud1.GetComponent<MeshRenderer>().material.SetVector("_Emission", Color.Lerp(CloudColor, RainCloudColor, stormAlpha));
        Cloud1.GetComponent<MeshRenderer>().material.SetColor("_Color", Color.Lerp(CloudEmission, RainCloudEmission, stormAlpha));

        Cloud1.GetComponent<MeshRenderer>().material.SetVector("_BottomEmission", Color.Lerp(BottomCloudColor, BottomRainCloudColor, stormAlpha));
        Cloud1.GetComponent<MeshRenderer>().material.SetColor("_BottomColor", Color.Lerp(BottomCloudEmission, BottomRainCloudEmission, stormAlpha));
        
        // totalTime feeds the noise offsets in TickClouds, so timeScale sets how fast the cloud
        // pattern drifts. The pattern stops drifting while the game's time scale is 0.
        float scaledDt = Time.deltaTime * timeScale;
        totalTime += scaledDt;



        // set the tex coords first.
        if (Assets.Settings.inst.ShowClouds)
            CopyTexCoords();

        // The camera's view ray, the mouse ray and a ray from the selected cell pointing back
        // toward the camera are each intersected with a horizontal plane cloudHeight above the
        // system. This gives the points where TickClouds clears holes.
        Ray camRay = new Ray(Cam.inst.transform.position, Cam.inst.GetDirection());
        Plane flatPlane = new Plane(new Vector3(0, 1, 0), transform.position + new Vector3(0, cloudHeight, 0));
        float distance;
        flatPlane.Raycast(camRay, out distance);
        camPos = camRay.GetPoint(distance);
        
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane flatPlane2 = new Plane(new Vector3(0, 1, 0), transform.position + new Vector3(0, cloudHeight, 0));
        float distance2;
        flatPlane2.Raycast(mouseRay, out distance2);
        mousePos = mouseRay.GetPoint(distance2);

        if (GameUI.inst.GetCellSelected()!=null)
        {
            Ray objRay = new Ray(GameUI.inst.GetCellSelected().Center, -Cam.inst.GetDirection());
            Plane flatPlane3 = new Plane(new Vector3(0, 1, 0), transform.position + new Vector3(0, cloudHeight, 0));
            float distance3;
            flatPlane3.Raycast(objRay, out distance3);
            selectedObjPos = objRay.GetPoint(distance3);
        }
        // Hiding clouds deactivates the merged object, and the background loop skips its work
        // while the same setting is off.
        Cloud1.SetActive(Assets.Settings.inst.ShowClouds);

    }
    Vector3 camPos;
    Vector3 mousePos;
    Vector3 selectedObjPos;

    private void OnDestroy()
    {
        // The background loop runs until this is set, so it must be set here or it outlives the
        // scene.
        destroyed = true;
    }
}
