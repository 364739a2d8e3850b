/*
 * Maps the primary and secondary pointer actions to mouse buttons 0 and 1, and casts rays from the
 * main camera through the cursor.
 */
using UnityEngine;

class MousePointer : IPointer {
    public bool GetPrimaryDown() {
        return Input.GetMouseButtonDown(0);
    }

    public bool GetPrimaryUp() {
        return Input.GetMouseButtonUp(0);
    }

    public bool GetSecondaryDown() {
        return Input.GetMouseButtonDown(1);
    }

    public bool GetSecondaryUp() {
        return Input.GetMouseButtonUp(1);
    }

    public Ray GetRay() {
        // Requires a camera tagged MainCamera.
        return Camera.main.ScreenPointToRay(Input.mousePosition);
    }
}
