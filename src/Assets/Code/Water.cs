/*
 * Builds a texture that tints the water material by how far each water tile is from the nearest
 * land. UpdateWaterTexture asks TerrainGen for the grid size, samples ShoreVector over an area
 * three times the grid in each direction, and assigns the result to this object's material. Awake
 * must run first, because it stores the singleton and the material that UpdateWaterTexture writes
 * into.
 */
using UnityEngine;

namespace Assets.Code
{
    public class Water : MonoBehaviour
    {
        public static Water inst;

        private Material waterMaterial;

        private Texture2D vectorMap;

        public FilterMode mode;

        private void Awake()
        {
            inst = this;
            waterMaterial = (base.GetComponent<MeshRenderer>()).material;
        }

        public void UpdateWaterTexture()
        {
            Vector2 GridBounds = TerrainGen.inst.GridDimensions();
            // The width and height are tripled so the texture covers one extra grid-width or
            // grid-height beyond each edge of the grid, e.g. a 10x10 grid gives a 30x30 texture
            // spanning tiles -10 to 19.
            vectorMap = new Texture2D(((int)GridBounds.x) * 3, ((int)GridBounds.y) * 3, TextureFormat.ARGB32, false);
            for (int z = -(int)GridBounds.y; z < GridBounds.y * 2f; ++z)
            {
                for (int x = -(int)GridBounds.x; x < GridBounds.x * 2f; ++x)
                {
                    // Adding the grid size shifts tile coordinates so they start at pixel 0: tile
                    // -10 lands on pixel 0.
                    vectorMap.SetPixel(x + (int)GridBounds.x, z + (int)GridBounds.y, ShoreVector(x, z));
                }
            }

            vectorMap.filterMode = mode;
            // Apply uploads the SetPixel changes; without it the material would show the
            // unmodified texture.
            vectorMap.Apply();
            waterMaterial.mainTexture = vectorMap;
        }

        /// <summary>
        /// Land tiles return white. Water tiles return blue 1 - distance/5 to the nearest land
        /// found, checking larger square windows for radius 1 to 4. The result is returned as soon
        /// as a radius has found land closer than 5; land at distance 2 gives blue 0.6.
        /// </summary>
        private Color ShoreVector(int x, int z)
        {
            if (!TerrainGen.inst.IsWaterTile(x, z))
            {
                return new Color(1f, 1f, 1f, 1f);
            }

            Vector3 pos = new Vector3(x, 0f, z);
            float minDist = 5f;
            for (float radius = 1f; radius < 5f; radius++)
            {
                float minX = pos.x - radius;
                float maxX = pos.x + radius;
                float minZ = pos.z - radius;
                float maxZ = pos.z + radius;
                // The window runs from pos - radius up to but not including pos + radius, so at
                // radius 1 it checks only x-1..x and z-1..z.
                for (float sx = minX; sx < maxX; sx++)
                {
                    for (float sz = minZ; sz < maxZ; sz++)
                    {
                        if (!TerrainGen.inst.IsWaterTile((int)sx, (int)sz))
                        {
                            float dist = Mathf.Sqrt((sx - x) * (sx - x) + (sz - z) * (sz - z));
                            if (dist < minDist)
                            {
                                minDist = dist;
                            }
                        }
                    }
                }

                if (minDist < 5f)
                {
                    float t = minDist / 5f;
                    float b = Mathf.Lerp(1f, 0f, t);
                    return new Color(0f, 0f, b);
                }
            }

            // Reached only when no window found land closer than 5. minDist is then still 5, so
            // tFar is 1 and the blue channel is 0.
            float tFar = minDist / 5f;

            // Even deeper
            float b2 = Mathf.Lerp(1f, 0f, tFar);
            return new Color(0f, 0f, b2);
        }
    }
}
