/*
 * Base placement mode for the building held on the cursor. Update runs every frame. It snaps the
 * cursor object to the grid, or onto a stackable building under the pointer, and clamps it inside
 * the world. It then raises it above structures already on the cell and tweens it to the target,
 * with moving staying true until the tween ends. TryHandleLeftMouseDown records an offset when the
 * press lands on a Bounds collider, and Update then adds that offset to the grid intersection.
 * CanPlace, AcceptPlacement and AbortPlacement are hooks for subclasses.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Assets.Code.Interface;

public class SelectMode
{
    protected bool FirstDropped = false;
    protected Vector3 lastPos = Vector3.zero;
    protected Vector3 CursorDragStart;
    public bool downOnCursorObj = false;
    private Vector3 CursorOffset;

    Tween moveTween = null;

    bool moving = false;

    public virtual PlacementValidationResult CanPlace()
    {
        // By default it defers to the world's own placement check for the cursor building.
        return World.inst.CanPlace(GameUI.inst.CursorObj);
    }

    public virtual bool AcceptPlacement(Building CursorObj)
    {
        return false;
    }


    // This was once TryHandleMouseDown //----------
    public virtual bool TryHandleLeftMouseDown()
    {
        // If we pressed down while over the cursor object, we may want to drag it.
        if (GameUI.inst.CursorObj && !GameUI.inst.PointerOverUI())
        {
            Ray r = PointingSystem.inst.GetRay();

            var hits = Physics.RaycastAll(r);
            foreach (var hit in hits)
            {
                if (hit.collider.gameObject.tag == "Bounds")
                {
                    // The offset is captured only when a press begins, so repeated calls during a
                    // drag do not reset it.
                    if (!downOnCursorObj)
                    {
                        CursorOffset = GameUI.inst.CursorObj.transform.position.xz() -
                            GameUI.inst.GridPointerIntersection();
                        CursorOffset = World.inst.SnapToGrid2DR(CursorOffset);

                        CursorDragStart = GameUI.inst.GridPointerIntersection();
                        FirstDropped = true;
                    }

                    downOnCursorObj = true;
                    return true;
                }
            }
        }
        return false;
        }

        public virtual bool Moving()
        {
            return moving;
        }

        public virtual void Update()
        {
            var CursorObj = GameUI.inst.CursorObj;
            Vector3 Pos = Vector3.zero;
            Ray r = PointingSystem.inst.GetRay();
            // Looks up to 100 units along the pointer ray and keeps only the nearest hit with a
            // stackable Building.
            var raycastHit = Physics.RaycastAll(r, 100f)
                .Where(t => t.collider.GetComponent<Building>() != null && t.collider.GetComponent<Building>().Stackable)
                .OrderBy(d => d.distance)
                .FirstOrDefault();
            if (raycastHit.collider != null)
            {
                // Snapping to that building's bounds centre places the cursor object over it so it
                // can stack.
                Pos = World.inst.SnapToGrid2D(raycastHit.collider.bounds.center);
            }
            else
            {
                Pos = GameUI.inst.GridPointerIntersection() + CursorOffset;
            }

            //Stop the cursor object from going out of the bounds of the world
            Pos.x = Mathf.Clamp(Pos.x, 0, World.inst.GridWidth - CursorObj.GetBounds().x);
            Pos.z = Mathf.Clamp(Pos.z, 0, World.inst.GridHeight - CursorObj.GetBounds().z);

            Cell cell = World.inst.GetCellData(Pos);
            GameUI.inst.SelectCell(cell, true);
            if (!moving)
            {
                // A road over a gate is not lifted onto the stack.
                var bridging = CursorObj.UniqueName == "road" && cell.BottomStructureIs<Gate>();
                var top = cell.TopStructure;
                if (top && !bridging)
                {
                    // Sums the BoxCollider heights of all occupying structures, with colliderless
                    // ones adding nothing; heights 1 and 0.5 give y = 1.5.
                    Pos.y = cell.OccupyingStructure.Aggregate(0f,
                        (y, building) =>
                        {
                            var ss = building.GetComponent<BoxCollider>();
                            return ss ? y + ss.size.y : y;
                        });
                }
                // The tiny threshold stops a new tween from starting when the target has not
                // really changed.
                if (Vector3.Distance(lastPos, Pos) > 1e-05f)
                {
                    GameUI.inst.RotateCursorObjAuto(Pos);
                    if (moveTween is not null)
                    {
                        // Killing without completing keeps the old tween's OnComplete from
                        // running.
                        moveTween.Kill(false);
                    }

                    moving = true;
                    // The true flag makes the 0.025 s move ignore the time scale.
                    moveTween = CursorObj.transform.DOMove(Pos, .025f).SetEase(Ease.Linear).SetUpdate(UpdateType.Normal, true)
                        .OnComplete(() =>
                        {
                            moving = false;
				            // Overlays are drawn only after the move finishes, and the overlay is
				            // cleared when the building has no overlay user.
				            var overlayUser = CursorObj.GetComponent<IOverlayUser>();
				            if (overlayUser != null)
				            {
				            	if (overlayUser.OverlayWhenPlacing)
				            	{
				            		overlayUser.DrawOverlay();
				            	}
				            }
				            else
				            {
				            	TerrainGen.inst.ClearOverlay(true);
				            }
                        });
                    lastPos = Pos;
                }
            }

            if (Input.GetMouseButtonUp(1))
            {
                CursorOffset = Vector3.zero;
                downOnCursorObj = false;
                FirstDropped = false;
                // Completing jumps the object to its target and runs OnComplete, which also resets
                // moving.
                moveTween.Complete();
            }
        }

        //this is called when the player selects a new building type, or presses escape
        public virtual void AbortPlacement()
        {
        }
    }
