/*
 * Keeps the scene-wide fire container and the fire prefab, and starts fires on grid cells.
 * StartFireAt clears any job that occupies the cell and refuses cells that already burn or are
 * still busy. It then spawns a fire and registers it on the cell, both as associated data and as
 * the cell's busy object. ClosestFireWithinRadius scans the fires parented under the container,
 * and ClearFires swaps the container for an empty one. The nested save class packs every fire that
 * is not dying and rebuilds each one on its saved cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code
{
    public class FireManager : MonoBehaviour
    {
        public static FireManager inst = null;

        public Fire FirePrefab;
        public GameObject fireContainer;

        private void Awake()
        {
            // Fire reads inst.fireContainer when it initialises, so inst has to be set before any
            // fire is created.
            inst = this;
        }

        // Find any fires inside the given radius, and return the closest fire
        public Fire ClosestFireWithinRadius(Vector3 pos, float radius = float.PositiveInfinity, bool includeFullFires = false)
        {
            // The radius also serves as the starting best distance, so only fires strictly closer
            // than it can win. With the default of infinity any fire qualifies, and null is
            // returned when none does.
            float closest = radius;
            Fire closestFire = null;

            foreach (Fire fire in fireContainer.GetComponentsInChildren<Fire>())
            {
                // A fire whose staffed-job count equals its maximum is skipped unless
                // includeFullFires is set.
                if (!includeFullFires && fire.FullOfFighters())
                {
                    continue;
                }
                float d = Vector3.Distance(pos, fire.transform.position);
                if (d < closest)
                {
                    closest = d;
                    closestFire = fire;
                }
            }

            return closestFire;
        }

        /// <summary>
        /// Each override defaults to -1, and Fire only uses an override that is above zero, so -1
        /// keeps the fire's own spread chances. For example, a _forestChance of 0.9 makes spread
        /// into trees happen nine times in ten before well and weather reductions.
        /// </summary>
        public void StartFireAt(Cell cell, float _forestChance = -1, float _meadowChance = -1, float _castleChance = -1, float _buildingChance = -1)
        {

            if (cell == null)
                return;
            // A cell that already reports a Fire is left alone, and this covers every tile of a
            // burning building.
            if (cell.GetAssociatedData<Fire>() != null)
            {
                return;
            }

            if (cell.busyObj!=null)
            {
                // A job on the cell loses its worker, and a clear-cutting job is also removed. In
                // every job case the cell's busy object is cleared so that the fire can take its
                // place.
                if (cell.busyObj is Job) {
                    var job = cell.busyObj as Job;
                    if (job.employee!=null)
                    {
                        Player.inst.DestroyPerson(job.employee);
                    }
                    if (job is Assets.Code.Jobs.ClearCutterJob ) {
                        JobSystem.inst.RemoveJob(job);
                        UnityEngine.Debug.Log("RemovedJob");
                    }
                    cell.busyObj = null;
                    
                }
            }
            // Anything that still marks the cell busy after the job handling blocks the fire.
            if (cell.Busy) { 
                return;
            }
            Fire f = FirePrefab.Create(cell.Position, FirePrefab.transform.rotation);
            f.overrideForestChance = _forestChance;
            f.overrideBuildingChance = _buildingChance;
            f.overrideMeadowChance = _meadowChance;
            f.overrideCastleChance = _castleChance;
            // This registration is what the check above and Fire's spread check read to avoid a
            // second fire on the cell.
            cell.AddAssociatedData(f.GetComponentInChildren<Fire>());
            cell.AddBusy(f);
        }

        public void ClearFires()
        {
            // Destroying the container also destroys every fire parented under it. The new
            // container has to exist before the next fire initialises, because fires reparent
            // under it.
            Destroy(fireContainer);
            fireContainer = new GameObject();
            fireContainer.name = "Fire Container";
        }

        [System.Serializable]
        public class FireManagerSaveData : SaveClass<FireManager, FireManagerSaveData>
        {
            Fire.FireSaveData[] _fireData;
            public override FireManagerSaveData Pack(FireManager d)
            {
                var allFires = d.fireContainer.transform.GetComponentsInChildren<Fire>();
                List<Fire.FireSaveData> validFires = new List<Fire.FireSaveData>();

                foreach(Fire f in allFires) {
                    // Fires that are already dying are left out of the save.
                    if (!f.Dying)
                    {
                        validFires.Add(new Fire.FireSaveData().Pack(f));
                    }
                }

                _fireData = validFires.ToArray();
                return this;
            }

            public override FireManager Unpack(FireManager d)
            {
                // create all our fires
                foreach (Fire.FireSaveData fd in this._fireData)
                {
                    Cell c = World.inst.GetCellData(fd.pos);
                    // Each fire is placed at the cell found from its saved position. Unpack then
                    // writes the saved timers, life and dying flag onto the new fire.
                    Fire f = d.FirePrefab.Create(c.Position, d.FirePrefab.transform.rotation);
                    c.AddAssociatedData(f.GetComponentInChildren<Fire>());
                    fd.Unpack(f);
                    c.AddBusy(f);
                }
                return d;
            }
        }
    }
}
