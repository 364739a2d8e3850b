/*
 * Runs a single raiding ship from arrival to departure. Spawn builds a ship sized for the crew,
 * seats raiders in its crew slots and sends it along a boat path to a landing. Update then drives
 * a state machine: Intro sails in and settles at the landing, Deploy unloads the crew, Attacking
 * runs until the raid is beaten, Boarding waits, Leaving sails out, and None means no ship.
 * MoveUpdate steers with fixed substeps and reads the other spawns in RaiderSystem so their ships
 * avoid each other. DOTween sequences time unloading, battle cries, target assignment and
 * reboarding, and the nested save class rebuilds the ship on load.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using System;

public class RaiderSpawn : MonoBehaviour, ICamTrackable
{
    public Raider raiderPrefab;
    public SiegeMonster ogrePrefab;
    /// <summary>
    /// Ship prefabs set from code rather than the inspector; SetupBoat compares the crew size with
    /// the small prefab's CrewPositions child count to choose between them.
    /// </summary>
    internal GameObject raiderShipLargePrefab;
    internal GameObject raiderShipSmallPrefab;
    public float boatSpeed = 1f;
    /// <summary>
    /// Holds every raider created by the last Spawn, including dead or finished ones; Spawn clears
    /// it, and readers filter with IsDone and IsAlive.
    /// </summary>
    public List<Raider> aliveRaiders = new List<Raider> ();
    public enum RaidState
    {
        None,
        Intro,
        Deploy,
        Attacking,
        Boarding,
        Leaving
    }

    /// <summary>
    /// Stays Boarding for the two seconds between the crew heading back and Leave being called,
    /// during which Update does nothing.
    /// </summary>
    public RaidState state = RaidState.None;
    /// <summary>
    /// A non-null ship means a raid is under way, so Spawn refuses to start another until
    /// RemoveBoat nulls it.
    /// </summary>
    internal GameObject activeShip;
    /// <summary>
    /// Crew slot children are seats whose index order fixes both where raiders stand after landing
    /// and where they reboard.
    /// </summary>
    Transform crewSlots;
    Transform ogreSlot;
    /// <summary>
    /// Kept only so that Pack can store them and Unpack can rebuild the same ship size through
    /// SetupBoat.
    /// </summary>
    int initialTorchmen;
    int initialSwordsmen;
    int initialOgres;
    /// <summary>
    /// Only the last ogre created in Spawn is kept here; Update clears it once that ogre is dead.
    /// </summary>
    SiegeMonster ogre;
    /// <summary>
    /// Next free crew slot for survivors returning to the ship.
    /// </summary>
    int reboardSlot;
    Cell spawnCell;
    /// <summary>
    /// Set equal to spawnCell in Spawn, so the ship leaves toward the same cell it entered from.
    /// </summary>
    Cell exitCell;
    RaiderBoatLanding landing;

    /// <summary>
    /// Planar velocity and yaw angular velocity for MoveUpdate, zeroed at the start of each path
    /// and after deployment; other spawns read velocity to predict this ship's position.
    /// </summary>
    Vector3 velocity;
    Vector3 rotVel;

    [Serializable]
    public class RaiderSpawnSaveData : SaveClass<RaiderSpawn, RaiderSpawnSaveData> {
        public bool active;
        public SerializableVector3 position;
        public SerializableQuaternion rotation;
        public RaiderBoatLanding landing;
        public SerializableVector3 exitCellPos;
        public RaidState state;
        public Raider.RaiderSaveData[] raiders;
        public int torchmen;
        public int swordsmen;
        public int ogres;
        /// <summary>
        /// An exit cell that is null is stored as Vector3.zero.
        /// </summary>
        public override RaiderSpawnSaveData Pack (RaiderSpawn r) {
            active = r.activeShip != null;
            position = r.transform.position;
            rotation = r.transform.rotation;
            landing = r.landing;
            exitCellPos = r.exitCell != null ? r.exitCell.Center : Vector3.zero;
            state = r.state;
            torchmen = r.initialTorchmen;
            swordsmen = r.initialSwordsmen;
            ogres = r.initialOgres;
            return this;
        }
        /// <summary>
        /// Does nothing unless a ship was active. Otherwise it restores the pose, landing, exit
        /// cell and state, rebuilds the ship, and seats aliveRaiders on deck only in Intro or
        /// Leaving, the states in which the crew is aboard.
        /// </summary>
        public override RaiderSpawn Unpack (RaiderSpawn r) {
            if (active) {
                r.activeShip.SetActive(true);
                r.transform.position = position;
                r.transform.rotation = rotation;
                r.landing = landing;
                r.exitCell = World.inst.GetCellData(exitCellPos);
                r.state = state;
                r.SetupBoat(torchmen, swordsmen, ogres);
                if (r.state == RaidState.Intro || r.state == RaidState.Leaving) {
                    r.StickDudesOnBoat(r.aliveRaiders);
                }
            }
            return r;
        }
    }

    /// <summary>
    /// Picks the first raider still fighting and falls back to the first list entry when none is,
    /// so at least one raider must be in the list.
    /// </summary>
    Vector3 ICamTrackable.GetDesiredTrackingPos() {
        Vector3 trackPos = aliveRaiders[0].transform.position;
        for (int i = 0; i < aliveRaiders.Count; i++) {
            if (!aliveRaiders[i].IsDone() && aliveRaiders[i].IsAlive()) {
                trackPos = aliveRaiders[i].transform.position;
                break;
            }
        }
        return trackPos;
    }

    /// <summary>
    /// Runs after Update, so it overrides the height MoveUpdate wrote and bobs the ship between the
    /// water level and 0.09 below it; for example, when the sine is 1 the ship sits (1+1)×0.045 =
    /// 0.09 down.
    /// </summary>
    void LateUpdate () {
        if (activeShip != null) {
            Vector3 pos = activeShip.transform.position;
            pos.y = Weather.inst.Water.position.y - (Mathf.Sin(Time.time * 3f) + 1f) * 0.045f;
            activeShip.transform.position = pos;
        }
    }

    public bool AttackUnderway () {
        return state == RaidState.Attacking;
    }

    /// <summary>
    /// Scans for the nearest raider that is neither done nor dead, then lets the ogre win on
    /// distance unless ignoreOgres is set; returns null when there is no candidate.
    /// </summary>
    public GameObject ClosestRaider (Vector3 pos, bool ignoreOgres) {
        GameObject closest = null;
        float dist = float.PositiveInfinity;
        for (int i = 0; i < aliveRaiders.Count; i++) {
            var raider = aliveRaiders[i];
            if (raider.IsDone() || !raider.IsAlive())
                continue;

            float potentialDist = Vector3.Distance(raider.transform.position, pos);
            if (potentialDist < dist) {
                dist = potentialDist;
                closest = raider.gameObject;
            }
        }

        if (ogre && !ignoreOgres) {
            float potentialDist = Vector3.Distance(ogre.transform.position, pos);
            if (potentialDist < dist) {
                dist = potentialDist;
                closest = ogre.gameObject;
            }
        }

        return closest;
    }

    List<Vector3> path;
    int pathIndex = 0;
    /// <summary>
    /// Steering tuning: accel pulls toward the target, drag removes that fraction of velocity per
    /// second, repel turns the ship sideways around others, and push shoves directly apart at close
    /// range.
    /// </summary>
    public float accel = 1f;
    public float drag = 0.5f;
    public float repel = 2f;
    public float push = 2f;

    /// <summary>
    /// Uses the small ship only when torchmen plus swordsmen fit its crew slots and there are no
    /// ogres; for example, 3 + 2 crew with 6 slots gives the small ship, while any ogre forces the
    /// large one. shipXform must be cached here before MoveUpdate runs.
    /// </summary>
    public void SetupBoat (int torchmenCount, int swordsmenCount, int ogreCount) {
        initialTorchmen = torchmenCount;
        initialSwordsmen = swordsmenCount;
        initialOgres = ogreCount;

        if (torchmenCount + swordsmenCount <= raiderShipSmallPrefab.transform.Find("CrewPositions").childCount && ogreCount <= 0)
            activeShip = Instantiate(raiderShipSmallPrefab);
        else
            activeShip = Instantiate(raiderShipLargePrefab);

        shipXform = activeShip.transform;
        crewSlots = activeShip.transform.Find("CrewPositions");
        ogreSlot = activeShip.transform.Find("OgreSlot");
        activeShip.SetActive(true);
    }

    /// <summary>
    /// Does nothing while a ship is out or when the world has no buildings.
    /// </summary>
    public void Spawn (int torchmenCount, int swordsmenCount, int ogreCount, Cell enter, RaiderBoatLanding boatLanding) {
        if (null != activeShip)
            return;
        if(World.inst.BuildingCount == 0)
            return;

        SetupBoat (torchmenCount, swordsmenCount, ogreCount);

        state = RaidState.Intro;
        reboardSlot = 0;
        spawnCell = enter;
        exitCell = spawnCell;
        landing = boatLanding;
        aliveRaiders.Clear ();

        // populate with raiders
        for (int i = 0; i < swordsmenCount; i++) {
            var raider = raiderPrefab.Create (Raider.RaiderType.Swordsman);
            aliveRaiders.Add (raider);
        }
        for (int i = 0; i < torchmenCount; i++) {
            var raider = raiderPrefab.Create (Raider.RaiderType.Torchman);
            aliveRaiders.Add (raider);
        }
        for (int i = 0; i < ogreCount; i++) {
            ogre = Instantiate(ogrePrefab).GetComponent<SiegeMonster> ();
            ogre.transform.SetParent (ogreSlot, false);
            ogre.transform.localPosition = Vector3.zero;
        }
        // The crew is seated before MoveBoatIn moves the ship, so the raiders travel with it as
        // children.
        StickDudesOnBoat(aliveRaiders);

        MoveBoatIn ();
        DangerViewer.inst.SetVisible (true);
        MusicSystem.inst.StartVikingMusic ();
        activeShip.transform.Find("prowfx").GetComponent<ParticleSystem> ().Play ();
    }

    /// <summary>
    /// Raider n goes to crew slot n and keeps its local pose relative to that slot, so there must
    /// be at least as many slots as raiders.
    /// </summary>
    void StickDudesOnBoat(List<Raider> dudes) {
        int raiderIter = 0;
        foreach (var raider in dudes) {
            raider.transform.SetParent (crewSlots.GetChild (raiderIter++), false);
        }
    }

    void Update () {
        // The dead ogre is detached with its world pose kept, so it stays where it fell instead of
        // moving with the ship.
        if (ogre && ogre.IsDead ()) {
            ogre.transform.SetParent(null, true);
            ogre = null;
        }
        // Whenever the ship's position falls on a bridge cell, the bridge is wrecked with a sound
        // and a camera shake.
        if (activeShip  != null && activeShip.activeInHierarchy) {
            Cell cell = World.inst.GetCellData(activeShip.transform.position);
            if (cell != null && cell.StructureCompareUniqueName("bridge")) {
                var b = cell.BottomStructure;

                SfxSystem.inst.PlayFromBank("buildingcollapse", b.Center(), null);
                World.inst.WreckBuilding(b);
                Cam.inst.Shake(Vector3.up);
            }
        }

        // Scaling by the player's time scale means a scale of 0 gives a zero step, and
        // MoveUpdate's loop then does nothing.
        float dt = Time.deltaTime * Player.inst.timeScale;

        switch(state) {
            case RaidState.Intro:
                // Gives up and leaves if either landing cell becomes blocked or no path was found.
                if (World.BlocksWaterPath (World.inst.GetCellData (landing.BoatLanding))
                    || World.BlocksFootPathForVikings (World.inst.GetCellData (landing.BoatLanding))
                    || World.BlocksFootPathForVikings (World.inst.GetCellData (landing.CrewLanding))
                    || path == null)
                    Leave ();
                else {
                    DebugEx.DrawCircle (landing.BoatLanding, 0.4f, Color.red, new Vector3 (0, 1, 0), new Vector3 (1, 0, 0), 16, -1);
                    DebugEx.DrawCircle (landing.CrewLanding, 0.4f, Color.yellow, new Vector3 (0, 1, 0), new Vector3 (1, 0, 0), 16, -1);
                    DebugEx.DrawCircle (landing.Side1, 0.4f, Color.blue, new Vector3 (0, 1, 0), new Vector3 (1, 0, 0), 16, -1);
                    DebugEx.DrawCircle (landing.Side2, 0.4f, Color.cyan, new Vector3 (0, 1, 0), new Vector3 (1, 0, 0), 16, -1);


                    // Once the last waypoint is reached, it records the ship's current pose and
                    // velocity as the start of a one-second blend toward the midpoint between
                    // Side1 and Side2.
                    if (pathIndex < path.Count) {
                        var targetPos = GetTargetPos ();
                        DebugEx.DrawCircle(targetPos, 0.25f, Color.cyan, Vector3.up, Vector3.forward, 16, -1f);

                        if (MoveUpdate (dt, targetPos)) {
                            pathIndex++;
                            if (pathIndex >= path.Count) {

                                startDeployTime = 0f;
                                startDeployPos = activeShip.transform.position;
                                startDeployVel = velocity;
                                startDeployRot = activeShip.transform.rotation;
                                endDeployPos = Vector3.Lerp(landing.Side1, landing.Side2, 0.5f);

                                Vector3 up = landing.Side1 - landing.Side2;
                                // Faces along the Side1–Side2 line in whichever direction is
                                // closer to the current heading, so the ship does not swing
                                // around.
                                endDeployRot = Quaternion.LookRotation(Vector3.Dot(activeShip.transform.forward, up) > 0 ? up : -up);
                            }
                        }
                    }
                    else {
                        activeShip.transform.Find ("prowfx").GetComponent<ParticleSystem> ().Stop ();
                        // A Hermite spline from the recorded position and velocity to rest at the
                        // midpoint, with startDeployTime running 0 to 1 as its parameter; after
                        // one second Deploy runs and motion is zeroed.
                        startDeployTime += dt;
                        const float lerpTime = 1f;
                        if (startDeployTime <= lerpTime) {
                            activeShip.transform.position = Mathff.HermiteSpline(startDeployPos, startDeployVel, endDeployPos, Vector3.zero, startDeployTime);
                            activeShip.transform.rotation = Quaternion.Slerp(startDeployRot, endDeployRot, startDeployTime);
                        }
                        else {
                            Deploy ();
                            velocity = Vector3.zero;
                            rotVel = Vector3.zero;
                        }
                    }
                }
                break;
            case RaidState.Attacking:
                // The raid is beaten when no raider is both unfinished and alive, and the ogre is
                // gone, dead or sleeping.
                bool allDead = true;
                for (int i= 0; i < aliveRaiders.Count; i++) {
                    if (!aliveRaiders [i].IsDone () && aliveRaiders[i].IsAlive()) {
                        allDead = false;
                    }
                }
                if (ogre && !ogre.IsDead () && !ogre.IsSleeping()) {
                    allDead = false;
                }

                if (allDead) {
                    if (ogre) {
                        // The ogre is parented with its world pose kept, so it rides along from
                        // wherever it stands.
                        ogre.transform.SetParent (ogreSlot, true);
                    }
                    state = RaidState.Boarding;
                    reboardSlot = 0;
                    // Each living raider walks to the next free slot; Leave fires two seconds
                    // later whether or not they have arrived.
                    for (int i = 0; i < aliveRaiders.Count; i++) {
                        if (aliveRaiders [i].IsAlive ()) {
                            BoardShip (crewSlots.GetChild (reboardSlot++), aliveRaiders [i]);
                        }
                    }
                    DOTween.Sequence ().AppendInterval (2f).AppendCallback (delegate {
                        Leave ();
                    });
                }
                break;
            case RaidState.Boarding:
                break;
            case RaidState.Leaving:
                // Follows the exit path and removes the ship once the final, off-map point is
                // reached.
                if (pathIndex < path.Count) {
                    var targetPos = GetTargetPos ();
                    if (MoveUpdate (dt, targetPos)) {
                        pathIndex++;
                    }
                } else {
                    RemoveBoat ();
                }
                break;
            case RaidState.None:
                break;
        }
    }

    /// <summary>
    /// Looks ahead once within 1 unit of the waypoint: the target slides toward the next waypoint
    /// by 1 minus the distance, so at a distance of 0.25 it lies 75% of the way along. The last
    /// waypoint is returned unchanged.
    /// </summary>
    Vector3 GetTargetPos() {
        float d = Vector3.Distance(path [pathIndex],  activeShip.transform.position);
        float lerpVal = Mathf.Clamp01(1f - d);

        var p = pathIndex < path.Count - 1 ? Vector3.Lerp(path[pathIndex], path[pathIndex + 1], lerpVal) : path [pathIndex];
        DebugEx.DrawCircle(p, 0.25f, Color.cyan, Vector3.up, Vector3.forward, 16, -1f);
        return p;
    }
    public float rotAccel = 1f;
    public float rotDrag = 0.5f;
    /// <summary>
    /// Start and end of the one-second blend into the landing, captured when the inbound path ends.
    /// </summary>
    float startDeployTime = 0f;
    Vector3 startDeployPos;
    Vector3 endDeployPos;
    Vector3 startDeployVel;
    Quaternion startDeployRot;
    Quaternion endDeployRot;
    Transform shipXform;
    /// <summary>
    /// Clamps the frame step to 0–0.5 s and integrates in substeps of at most 1/30 s, so 0.1 s
    /// becomes three substeps. Returns true as soon as a substep ends within 0.75 of the target,
    /// and the remaining time is dropped.
    /// </summary>
    bool MoveUpdate(float timeStep, Vector3 targetPos) {
        const float fixedDeltaTime = 1f/30f;
        float dt = Mathf.Clamp(timeStep, 0, 0.5f);
        while (dt > 0) {
            float step = Mathf.Min(dt, fixedDeltaTime);
            dt -= step;
            Vector3 pos = shipXform.position; 

            Vector3 toTarget = (targetPos - pos).xz().normalized;
            Vector3 acc = toTarget * accel;

            for (int i = 0; i < RaiderSystem.inst.raiderSpawns.Count; i++) {
                if (RaiderSystem.inst.raiderSpawns[i] == this)
                    continue;

                var otherXform = RaiderSystem.inst.raiderSpawns [i].shipXform;
                // Each other ship is predicted 0.3 s ahead using its velocity.
                Vector3 extrapolatedPos = otherXform.position + RaiderSystem.inst.raiderSpawns [i].velocity * 0.3f;

                Vector3 toOther = (extrapolatedPos - pos).xz ();
                float toOtherMag = toOther.magnitude;
                toOther /= toOtherMag; // normalize
                // Avoidance radius is 2 around a ship still in Intro and 1 otherwise. The factor
                // is clamp01(radius − distance/radius): with radius 2, a distance of 3 gives 0.5
                // and a distance of 4 or more gives 0.
                float distAccelFactor = (RaiderSystem.inst.raiderSpawns [i].state == RaidState.Intro) ? 1f : 0.5f;
                float toOtherRadius = 2f * distAccelFactor;
                float toOtherFactor = Mathf.Clamp01(toOtherRadius - (toOtherMag / toOtherRadius));
                // Only ships ahead along the target direction count; one behind gives a factor of
                // 0.
                toOtherFactor *= Mathf.Clamp01(Vector3.Dot(toTarget, toOther));


                // The part of the target direction perpendicular to the other ship, so the repel
                // force steers around it rather than away from it.
                Vector3 toPointingAway = toTarget - toOther * Vector3.Dot(toTarget, toOther);
                toPointingAway = toPointingAway.xz ().normalized;
                DebugEx.DrawCircle(pos, toOtherRadius, Color.red, Vector3.up, Vector3.forward, 16, -1f);
                acc += toPointingAway * repel * toOtherFactor;


                float circleCollFactor = 0.75f;
                // Close-range shove of clamp01(0.75 − distance/0.75): a distance of 0.375 gives
                // 0.25, and 0.5625 or more gives nothing.
                float collideFactor = Mathf.Clamp01(circleCollFactor - (toOtherMag / circleCollFactor));
                acc += -toOther * (collideFactor * push);
                DebugEx.DrawCircle(pos, circleCollFactor, Color.red, Vector3.up, Vector3.forward, 16, -1f);


                Vector3 toOtherV = (otherXform.position - pos).xz ().normalized;
                Vector3 tangentTravelDir = toTarget * Vector3.Dot(toTarget, velocity);


                // When the forward part of the velocity heads toward the other ship's current
                // position, it is braked along that line and damped overall, at a strength of 20
                // times the avoidance factor.
                if (Vector3.Dot(tangentTravelDir, toOtherV) > 0.2f) {
                    Vector3 travelingTowardsV = toOtherV * Vector3.Dot(tangentTravelDir, toOtherV);
                    acc += -travelingTowardsV * (20f * toOtherFactor);
                    acc += -velocity * (20f * toOtherFactor);
                }
            }
            acc = Vector3.ClampMagnitude(acc, 100f);
            // Position moves with the previous velocity before it is updated. Acceleration applies
            // only while the target lies in front of the hull, so a ship facing away just drifts
            // while it turns.
            shipXform.position += velocity.xz() * step;
            velocity += acc.xz() * step * (Vector3.Dot(toTarget, shipXform.forward) > 0 ? 1 : 0);
            velocity += -velocity * (drag * step);

            DebugEx.DrawArrow(pos, pos + toTarget * 3f, Color.green);

            // Yaw-only turning: the angle from the heading to the target makes an acceleration
            // with x and z zeroed, damped by rotDrag, then integrated into the rotation.
            Mathff.ToAngleAxis(activeShip.transform.forward.xz().normalized, toTarget.xz().normalized, out var rotDelta, out var rotDeltaAxis);
            Vector3 rotAcc = rotDeltaAxis * rotDelta * rotAccel;
            rotAcc.x = 0;
            rotAcc.z = 0;
            rotAcc += -rotVel * rotDrag;
            shipXform.rotation = Kmtcs.IntegrateRotation(shipXform.rotation, ref rotVel, rotAcc, step);

            float d = (targetPos - shipXform.position).magnitude;
            if (d < 0.75f)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Trees on the crew landing and its extended neighbours are felled so the raiders can stand
    /// there.
    /// </summary>
    void Deploy () {
        state = RaidState.Deploy;
        var deployTween = DOTween.Sequence ();
        SfxSystem.inst.PlayFromBank ("vikingbattlecry", activeShip.transform.position, null);
        var cells = World.inst.GetNeighborCellsExtended (landing.CrewLandingCell);
        TreeSystem.inst.FellAllTrees (landing.CrewLandingCell);
        for(int i = 0; i < cells.Length; i++) {
            TreeSystem.inst.FellAllTrees(cells[i]);
        }

        var keep = Player.inst.keep.GetComponent<Building> ();
        // Every 0.25 s one seated raider steps off onto a line across the landing, perpendicular
        // to the direction of the keep and 0.4 to each side. Slot i sits at i/slotCount along it,
        // and odd slots stand 0.25 nearer the keep; with 4 slots, slot 2 is in the middle. Each
        // raider then faces the keep.
        for (int i = 0; i < crewSlots.childCount; i++) {
            var raider = crewSlots.GetChild (i).GetComponentInChildren<Raider>();
            if (!raider)
                continue;
            deployTween.AppendInterval (0.25f);
            float lerpAmount = (float)i / crewSlots.childCount;
            Vector3 up = (keep.Center () - landing.CrewLanding).normalized;
            Vector3 right = Vector3.Cross(up, Vector3.up) * 0.4f;
            Vector3 left = Vector3.Cross(Vector3.up, up) * 0.4f;
            Vector3 offset = i % 2 == 0 ? Vector3.zero : up * 0.25f;

            deployTween.AppendCallback (delegate {
                raider.transform.SetParent(null, true);
                raider.MoveWithTween (landing.CrewLanding + Vector3.Lerp (left, right, lerpAmount) + offset);
                raider.moveTween.Append(raider.transform.DOLookAt (keep.Center (), 0.25f, AxisConstraint.Y));
            });
        }

        // After 2 s, every raider in aliveRaiders joins a battle cry; after 2 more s, targets are
        // assigned and Attacking begins.
        deployTween.AppendInterval (2f);
        deployTween.AppendCallback (delegate {
            foreach (var raider in aliveRaiders) {
                deployTween.Join (raider.BattleCry ());
            }
        });
        deployTween.AppendInterval (2f);
        deployTween.AppendCallback (delegate {
            AssignTargetsForRaiders ();
            state = RaidState.Attacking;
        });

        // The first ogre in the slot is released and woken at once, without waiting for the tween.
        if (ogreSlot && ogreSlot.childCount > 0) {
            var ogre = ogreSlot.GetChild (0).GetComponent<SiegeMonster>();
            ogre.transform.SetParent (null, true);
            ogre.Wake ();
        }
    }

    delegate bool CellTest (Cell cell);

    /// <summary>
    /// Swordsmen take villagers who are not on castle block or gate cells and not already claimed
    /// by another raid, nearest to the landing first. Torchmen take buildings nearest to the
    /// landing first, skipping paths, the keep, castle blocks, piers, moats and rubble. Once a list
    /// runs out, later raiders of that type keep their old target, and every raider still attacks,
    /// staggered 0.5 s apart.
    /// </summary>
    void AssignTargetsForRaiders () {
        var assignTween = DOTween.Sequence ();

        CellTest Or (CellTest c1, CellTest c2) {
            return delegate (Cell cell) {
                return c1 (cell) || c2 (cell);
            };
        }

        CellTest Is (CellTest c) {
            return delegate (Cell cell) {
                return c (cell);
            };
        }

        CellTest Compare (string uniqueName) {
            return delegate (Cell cell) {
                return cell.StructureCompareUniqueName (uniqueName);
            };
        }

        var villagersInside = from villager in Player.inst.GetVillagers()
            where !Is(Or(Compare("castleblock"), Compare("gate")))(World.inst.GetCellData(villager.transform.position))
            select villager;

        var closestVillagers = (from v in villagersInside
            where !RaiderSystem.inst.IsTargetMarked (v.gameObject)
            orderby (landing.CrewLanding - v.transform.position).sqrMagnitude
            select v).ToList ();

        IEnumerable<Building> closestBuildings = from c in World.inst.GetCellsData()
            let b = c.BottomStructure
            where b != null
            where b.CategoryName != "path"
            where b.UniqueName != "keep"
            where b.GetComponent<CastleBlock>() == null
            where b.UniqueName != "pier"
            where b.UniqueName != "moat"
            where b.UniqueName != "rubble"
            orderby Vector3.Distance(landing.CrewLanding, b.Center())
            select b;
        // Distinct removes buildings listed once per occupied cell. The query stays lazy, so each
        // Count and ElementAt below reruns the cell scan.
        closestBuildings = closestBuildings.Distinct ();

        int villagerIter = 0;
        int buildingIter = 0;
        for (int i = 0; i < aliveRaiders.Count; i++) {
            if (aliveRaiders [i].GetRaiderType () == Raider.RaiderType.Swordsman) {
                if (villagerIter < closestVillagers.Count()) {
                    var v = closestVillagers.ElementAt(villagerIter);
                    Debug.Assert(!RaiderSystem.inst.IsTargetMarked(v.gameObject));
                    // Marking the villager makes other spawns' queries skip it; the list is a
                    // snapshot taken before marking, so the assert holds.
                    RaiderSystem.inst.MarkTarget(v.gameObject);
                    aliveRaiders [i]._SetTarget (v.gameObject);
                    villagerIter++;
                }
            }
            if (aliveRaiders [i].GetRaiderType () == Raider.RaiderType.Torchman) {
                if (buildingIter < closestBuildings.Count ()) {
                    aliveRaiders [i]._SetTarget (closestBuildings.ElementAt (buildingIter).gameObject);
                    buildingIter++;
                }
            }

            var raider = aliveRaiders [i];
            assignTween.AppendCallback (delegate {
                raider.Attack ();
            });
            assignTween.AppendInterval(0.5f);
        }
    }

    /// <summary>
    /// The raider walks to the slot's world position and only on arrival is parented to it with a
    /// zeroed local pose.
    /// </summary>
    void BoardShip (Transform slot, Raider raider) {
        raider.MoveWithTween (slot.position);
        raider.moveTween.AppendCallback (delegate {
            raider.transform.SetParent (slot, false);
            raider.transform.localPosition = Vector3.zero;
            raider.transform.localRotation = Quaternion.identity;
        });
    }

    void Leave () {
        state = RaidState.Leaving;
        MoveBoatOut ();
        DangerViewer.inst.SetVisible (false);
        MusicSystem.inst.StopVikingMusic ();
    }

    /// <summary>
    /// Releases only the raider that is the first child of each seat, so raiders who never made it
    /// aboard are not released here.
    /// </summary>
    void RemoveBoat () {
        for (int i = 0; i < crewSlots.childCount; i++) {
            if(crewSlots.GetChild(i).childCount > 0)
                crewSlots.GetChild (i).GetChild(0).GetComponent<Raider> ().Release ();
        }
        state = RaidState.None;
        activeShip.SetActive (false);
        GameObject.Destroy (activeShip);
        activeShip = null;
    }

    /// <summary>
    /// Keeps the horizontal position and sets the height to the water surface.
    /// </summary>
    Vector3 SnapToWater (Vector3 pos) {
        var flatPos = pos.xz ();
        var normal = Vector3.up;
        var waterPos = Weather.inst.Water.position;
        return flatPos + normal * waterPos.y;
    }

    /// <summary>
    /// Resets motion and asks the world for a path; a failed search leaves path null, which makes
    /// Intro call Leave.
    /// </summary>
    void StartBoatPath (Vector3 start, Vector3 end, bool debugdraw = false) {
        velocity = Vector3.zero;
        rotVel = Vector3.zero;
        path = World.inst.FindBoatPath (start, end);
        pathIndex = 0;

        if (debugdraw && path != null) {
            Debug.DrawLine (activeShip.transform.position, path [0], Color.yellow, 1000);
            DebugEx.DrawCircle(path[0], 0.6f, Color.red, Vector3.up, Vector3.forward, 6, 1000);
            for (int i = 0; i < path.Count; i++) {
                DebugEx.DrawCircle (path[i], 0.75f, Color.yellow, Vector3.up, Vector3.forward, 6, 1000);
            }
            DebugEx.DrawCircle (path [path.Count - 1], 0.6f, Color.green, Vector3.up, Vector3.forward, 6, 1000);
        }

        if (path == null)
            Debug.LogWarning ("Failed to find boat path");
    }

    void MoveBoatIn () {
        StartBoatPath (spawnCell.Center, landing.BoatLanding, false);
        // The ship faces from the first waypoint toward the grid centre and starts 10 units
        // farther out than that waypoint, plus up to 2 random units along this spawner's right and
        // forward; a waypoint 5 units from the centre gives a start about 15 units out.
        activeShip.transform.rotation = Quaternion.LookRotation (World.inst.GridCenter () - path [0]);
        Vector3 startPos = path[0] + (path[0] - World.inst.GridCenter()).normalized * 10f;
        startPos += transform.right * UnityEngine.Random.value * 2f + transform.forward * UnityEngine.Random.value * 2f;
        activeShip.transform.position = SnapToWater (startPos);
    }

    void MoveBoatOut () {
        // A point 10 units beyond the exit cell, away from the grid centre, is appended so the
        // ship sails off the map; when no path was found, that point is the whole path.
        StartBoatPath (activeShip.transform.position, exitCell.Center, true);
        Debug.DrawLine(activeShip.transform.position, exitCell.Center, Color.red, 1000f); 
        var endPos = exitCell.Center + (exitCell.Center - World.inst.GridCenter()).normalized * 10f;
        if (path == null)
            path = new List<Vector3> ();
        path.Add (endPos);
        activeShip.transform.Find ("prowfx").GetComponent<ParticleSystem> ().Play ();
    }

    /// <summary>
    /// Destroys the ogre and ship and releases every listed raider, without changing state or
    /// clearing the list.
    /// </summary>
    internal void Delete() {
        if (ogre) {
            Destroy(ogre.gameObject);
        }
        if (activeShip) {
            Destroy(activeShip.gameObject);
        }
        for(int i = 0; i < aliveRaiders.Count; i++) {
            aliveRaiders[i].Release();
        }
    }
}
