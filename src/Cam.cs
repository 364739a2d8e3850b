/*
 * Keeps the camera orbiting a tracked ground point, steered by mouse wheel, edge hover, right or
 * middle drag, left-button drag and two-finger touch. Each input changes only a desired value for
 * yaw (Theta), pitch (Phi), distance or tracking position. Update then eases each current value
 * toward its desired one and places the camera on the resulting sphere around the target. A
 * followed ICamTrackable can supply the desired position until any manual move calls ClearTrack.
 * CamSaveData stores the current values, and loading writes them to the desired values as well so
 * the camera does not animate after a load.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;


public class Cam : MonoBehaviour
{
    /// <summary>
    /// Current orbit distance, eased toward DesiredDist each frame. The dist and desiredDist
    /// properties keep both inside zoomRange.
    /// </summary>
    float Dist = 10f;
    public MinMax zoomRange = new MinMax(1, 75);
    float DesiredDist = 10f;
    float DistVel = 0f;

    float Theta = 0f;
    float DesiredTheta = 10f; // to iso
    float ThetaVel = 0f;

    float Phi = 20f;
    float DesiredPhi = 45f;
    float PhiVel = 0f;

    /// <summary>
    /// Point the camera should end up orbiting. While a left drag is active, TrackingPos follows it
    /// directly instead of easing toward it.
    /// </summary>
    internal Vector3 DesiredTrackingPos = new Vector3(12.5f, 0, 12.5f);

    public float TouchZoomSpeed = 80f;
    public float ThetaSpeed = .5f;
    public float PhiSpeed = .5f;

    public static Cam inst;

    public SSAOPro ssao;
    public UnityStandardAssets.ImageEffects.Bloom bloom;
    public UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorrection;
    public Colorful.Levels levels;

    public Vector3 TrackingPos;
    float TrackingVelX;
    float TrackingVelY;
    float TrackingVelZ;
    public Material lineMaterial;

    bool hasFocus = true;

    /// <summary>
    /// Saves the current values rather than the desired ones, so an easing in progress is saved at
    /// its present state.
    /// </summary>
    [Serializable]
    public class CamSaveData : SaveClass<Cam, CamSaveData>
    {
        float Phi;
        float Theta;
        float Dist;
        SerializableVector3 TrackingPos;

        public override CamSaveData Pack(Cam c)
        {
            Phi = c.Phi;
            Theta = c.Theta;
            Dist = c.Dist;
            TrackingPos = c.TrackingPos;
            return this;
        }
        public override Cam Unpack(Cam c)
        {
            // Current and desired are set together so nothing eases after the load.
            c.DesiredPhi = c.Phi = Phi;
            c.DesiredTheta = c.Theta = Theta;
            c.DesiredDist = c.Dist = Dist;
            c.DesiredTrackingPos = c.TrackingPos = (Vector3)TrackingPos;
            return c;
        }
    }

    void Start()
    {
        inst = this;
        // Turns the drag threshold from inches into pixels, using 72 dpi when Screen.dpi reports
        // 0. For example 0.5 in × 72 = 36 px.
        pixelDragThreshold = (int)(DragThresholdInches * (Screen.dpi == 0 ? 72 : Screen.dpi));

        // Without a World this keeps the field's default start point.
        if (World.inst != null)
            DesiredTrackingPos = new Vector3(World.inst.GridWidth / 2f, 0, World.inst.GridHeight / 2f);
    }

    /// <summary>
    /// Snaps the camera to p with no easing, and also drops any followed target.
    /// </summary>
    public void SetTrackingPos(Vector3 p)
    {
        SetDesiredTrackingPos(p);
        TrackingPos = p;
    }

    public void Rotate(float deltaTheta, float deltaPhi)
    {
        DesiredTheta += deltaTheta;
        DesiredPhi += deltaPhi;
    }
    /// <summary>
    /// The camera's right axis is flattened onto the ground and normalized, so panning stays
    /// horizontal and has the same speed at any pitch.
    /// </summary>
    public void MoveRight(float amount)
    {
        Vector3 temp = transform.rotation * Vector3.right;
        temp.y = 0;
        temp.Normalize();
        SetDesiredTrackingPos(DesiredTrackingPos + temp * amount);
    }
    public void MoveForward(float amount)
    {
        Vector3 temp = transform.rotation * Vector3.forward;
        temp.y = 0;
        temp.Normalize();
        SetDesiredTrackingPos(DesiredTrackingPos + temp * amount);
    }
    public void Zoom(float amount)
    {
        // Goes through desiredDist, so the result is clamped to zoomRange.
        desiredDist += amount;
    }

    internal float dist
    {
        get
        {
            return Dist;
        }
        set
        {
            Dist = zoomRange.Clamp(value);
        }
    }

    internal float desiredDist
    {
        get
        {
            return DesiredDist;
        }
        set
        {
            DesiredDist = zoomRange.Clamp(value);
        }
    }

    public float desiredTheta
    {
        get
        {
            return DesiredTheta;
        }
        set
        {
            DesiredTheta = value;
        }
    }
    public float desiredPhi
    {
        get
        {
            return DesiredPhi;
        }
        set
        {
            DesiredPhi = value;
        }
    }

    ///////////////////////////////////////////////////////////////

    Vector3 ProjecToGround(Vector3 MousePos)
    {
        // Intersects the mouse ray with the ground plane y = 0. The Raycast result is not checked,
        // so d is used as it comes back.
        Ray ray = Camera.main.ScreenPointToRay(MousePos);
        Plane plane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
        float d;
        plane.Raycast(ray, out d);
        Vector3 ret = ray.GetPoint(d);

        return ret;
    }

    void UpdateMouseZoom(float dt)
    {
        // The wheel adds an impulse to a zoom velocity. Drag then decays that velocity, and the
        // velocity is integrated into desiredDist. With zoomDrag 10 and dt 0.03, 70% of the
        // velocity is left after each frame.
        if (GameUI.inst.CursorObj == null) // so we can hide it.
            distVel += Input.GetAxis("Mouse ScrollWheel") * zoomAccel * (Assets.Settings.inst.InvertZoom ? -1 : 1);
        distVel += -distVel * zoomDrag * dt;
        desiredDist += distVel * dt;
    }

    float startZoomDist = 0;
    float startFingerDist = 0;
    float startTheta = 0;
    float distVel = 0;
    public float zoomDrag = 10;
    public float zoomAccel = 250;
    float panStartTime = 0;

    /// <summary>
    /// Two fingers zoom and twist the view. The first frame records baseline values, and later
    /// frames apply changes measured against that baseline.
    /// </summary>
    void UpdateTouchZoomRotate()
    {
        if (Input.touchCount == 2)
        {
            float diff = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            Vector2 cent = Input.GetTouch(0).position - Input.GetTouch(1).position;
            cent.Normalize();
            // Angle of the finger-to-finger vector in degrees, shifted into 0..360.
            float ang = (Mathf.Atan2(cent.x, cent.y) + Mathf.PI) * Mathf.Rad2Deg;
            if (zooming == false)
            {
                startFingerDist = diff;
                startZoomDist = Dist;
                startTheta = Theta + ang;
                zooming = true;
                // Cancels any one-finger drag so it does not fight the pinch.
                dragging = false;
            }
            else
            {
                // Spreading the fingers by TouchZoomSpeed pixels (80 by default) zooms in by one
                // unit.
                desiredDist = startZoomDist - (diff - startFingerDist) / TouchZoomSpeed;
                // Theta is set together with DesiredTheta so the twist follows the fingers with no
                // easing.
                DesiredTheta = Theta = startTheta - ang;
            }

        }
        else
        {
            zooming = false;
        }
    }

    void UpdateMouseRotate(Vector3 MouseDelta)
    {
        if ((Input.GetMouseButton(1) || Input.GetMouseButton(2)) && !Input.GetMouseButton(0))
        {
            // Note, Theta & Phi are normally smoothed, but we don't want the camera to smooth while RMB dragging.
            DesiredTheta += MouseDelta.x * ThetaSpeed;
            DesiredPhi += -MouseDelta.y * PhiSpeed;
        }
    }

    public float posSmoothDampTime = 1;
    public float K = 10f;
    public float Drag = 1f;
    /// <summary>
    /// Every manual move goes through here, so any manual move stops following an ICamTrackable.
    /// </summary>
    internal void SetDesiredTrackingPos(Vector3 p)
    {
        DesiredTrackingPos = p;
        ClearTrack();
    }

    Vector3 LastMousePos;
    /// <summary>
    /// Edge scrolling. The mouse must stay nearly still (under 2 px per frame), off the UI, for 0.1
    /// s before panning starts.
    /// </summary>
    void UpdateMouseHoverPan(float dt)
    {
        if (dragging || !hasFocus)
            return;
        Vector3 MousePos = Input.mousePosition;
        float MouseDelta = (LastMousePos - MousePos).magnitude;

        if (MouseDelta < 2 && !EventSystem.current.IsPointerOverGameObject())
            panStartTime += dt;
        else
            panStartTime = 0;

        // The edge band is 1% of screen height, about 10.8 px at 1080 tall.
        float margin = Screen.height * .01f;
        if (EventSystem.current.IsPointerOverGameObject() ||
            MousePos.x < 0 || MousePos.y < 0 ||
            MousePos.x > Screen.width ||
            MousePos.y > Screen.height ||
            GameState.inst.CurrMode != GameState.inst.playingMode ||
            panStartTime < 0.1f)
            return;


        Vector3 temp = transform.rotation * Vector3.forward;
        temp.y = 0;
        temp.Normalize();
        Vector3 right = transform.rotation * Vector3.right;
        right.y = 0;
        right.Normalize();

        // Speed comes from HoverSpeedToDist at the current distance, so it can vary with zoom.
        // Steps start from TrackingPos rather than DesiredTrackingPos, which keeps the target just
        // ahead of the eased position. In a corner both axes apply.
        float temp2 = HoverSpeedToDist.Evaluate(Dist) * dt;
        if (MousePos.y > Screen.height - margin)
            SetDesiredTrackingPos(TrackingPos + temp * temp2);
        if (MousePos.y < margin)
            SetDesiredTrackingPos(TrackingPos - temp * temp2);

        if (MousePos.x > Screen.width - margin)
            SetDesiredTrackingPos(TrackingPos + right * temp2);
        if (MousePos.x < margin)
            SetDesiredTrackingPos(TrackingPos - right * temp2);
    }

    public AnimationCurve HoverSpeedToDist;

    void OnApplicationFocus(bool hasFocus)
    {
        this.hasFocus = hasFocus;
    }

    /// <summary>
    /// returns true if it consumed the mouse cursor input.
    /// </summary>
    /// <returns></returns>
    public bool TryHandleLeftMouseDown()
    {
        // Arms a possible drag by remembering where the press began. Update later turns it into a
        // pan or a click.
        var touchposition = Input.mousePosition;

        if (Input.touchCount == 1 || Input.mousePresent)
        {
            if (!dragging)
            {
                startMousePosition = touchposition;
                dragging = true;
                achieveThreshold = false;
            }
        }
        return false;
    }

    Vector3 startDragPosition;
    Vector3 startMousePosition;
    int pixelDragThreshold;
    public AnimationCurve DistToPhiOffset;
    public float DragThresholdInches = .5f;

    bool dragging = false;
    bool achieveThreshold = false;
    bool zooming = false;


    void Update()
    {
        ssao.enabled = Assets.Settings.inst.SSAO;
        bloom.enabled = Assets.Settings.inst.PostEffects;
        colorCorrection.enabled = Assets.Settings.inst.PostEffects;
        levels.enabled = Assets.Settings.inst.PostEffects;
        // Uses unscaled time so the camera still moves when time scale changes. The clamp keeps dt
        // positive and caps it at 0.03 s, so a long frame cannot make the camera jump.
        float dt = Mathf.Clamp(Time.unscaledDeltaTime, 0.00001f, 0.03f);

        var touchposition = Input.mousePosition;
        Vector2 lastMouseDelta = touchposition - LastMousePos;

        // Hover pan, wheel zoom and mouse rotate run every frame. Touch and drag handling run only
        // when tutorialBlocked is true or a drag is already active.
        UpdateMouseHoverPan(dt);

        UpdateMouseZoom(dt);
        UpdateMouseRotate(lastMouseDelta);

        bool tutorialBlocked = GameUI.inst && !GameUI.inst.WasEventConsumed();

        if (tutorialBlocked || dragging)
        {
            UpdateTouchZoomRotate();

            if (Input.touchCount == 1 || Input.mousePresent)
            {
                Vector3 P = ProjecToGround(touchposition);

                if (dragging && Input.GetMouseButton(0))
                {
                    // Once the cursor moves past the pixel threshold, the ground point under it
                    // becomes the drag anchor and any followed target is dropped.
                    if ((startMousePosition - touchposition).magnitude > pixelDragThreshold && !achieveThreshold)
                    {
                        ClearTrack();
                        achieveThreshold = true;
                        startDragPosition = P;
                    }

                    // Moves the target by the ground displacement under the cursor, so the grabbed
                    // ground point stays under the cursor.
                    if (achieveThreshold)
                        DesiredTrackingPos -= (P - startDragPosition);
                }
                else
                {
                    // Releasing before the threshold is reached counts as a click at the press
                    // position.
                    if (dragging && !achieveThreshold)
                        GameUI.inst.Click(startMousePosition);

                    dragging = false;
                }
            }
        }
        // Must follow the hover pan and rotate calls, since they measure movement against the
        // previous frame's position.
        LastMousePos = touchposition;

        if (dragging)
        {
            // During a drag the position follows with no easing, so the anchor stays consistent.
            // Only TrackingPos is clamped here.
            TrackingPos = ClampToWorldBounds(DesiredTrackingPos);
        }
        else
        {
            // When a target is being followed, it overrides the desired position each frame until
            // ClearTrack is called.
            if (OverrideTrack != null)
                DesiredTrackingPos = OverrideTrack.GetDesiredTrackingPos();

            DesiredTrackingPos = ClampToWorldBounds(DesiredTrackingPos);
            TrackingPos.x = Mathf.SmoothDamp(TrackingPos.x, DesiredTrackingPos.x, ref TrackingVelX, posSmoothDampTime, float.MaxValue, dt);
            TrackingPos.y = Mathf.SmoothDamp(TrackingPos.y, DesiredTrackingPos.y, ref TrackingVelY, posSmoothDampTime, float.MaxValue, dt);
            TrackingPos.z = Mathf.SmoothDamp(TrackingPos.z, DesiredTrackingPos.z, ref TrackingVelZ, posSmoothDampTime, float.MaxValue, dt);
        }

        // Calculate desires.
        Theta = Mathf.SmoothDamp(Theta, DesiredTheta, ref ThetaVel, .05f, float.MaxValue, dt);
        Phi = Mathf.SmoothDamp(Phi, DesiredPhi, ref PhiVel, .05f, float.MaxValue, dt);
        Dist = Mathf.SmoothDamp(Dist, DesiredDist, ref DistVel, .1f, float.MaxValue, dt);

        // The pitch offset depends on zoom. With an offset of 10, the final pitch is held between
        // 10 and 55 degrees and DesiredPhi between 5 and 55.
        float phiOffset = DistToPhiOffset.Evaluate(dist);
        float thisPhi = Phi + phiOffset;
        thisPhi = Mathf.Clamp(thisPhi, 10, 65 - phiOffset);
        DesiredPhi = Mathf.Clamp(DesiredPhi, 5, 65 - phiOffset);
        // end calculate desires.

        #region FINAL_CALC_AND_SET
        Quaternion phiRot = Quaternion.AngleAxis(thisPhi, new Vector3(0, 0, 1));
        Vector3 dir = (phiRot * new Vector3(1, 0, 0));
        var thetaRot = Quaternion.AngleAxis(Theta, new Vector3(0, 1, 0));
        dir = (thetaRot * dir);
        dir.Normalize();

        Vector3 camBase = TrackingPos + Dist * dir;
        // The shake is a damped spring. K pulls the offset back to zero and Drag bleeds off
        // velocity.
        ShakeOffsetVel += -K * ShakeOffset * dt;
        ShakeOffsetVel += Drag * -ShakeOffsetVel * dt;
        ShakeOffset += ShakeOffsetVel * dt;
        // The offset uses last frame's rotation, and the look direction is taken from camBase, so
        // shake moves the camera without changing its aim.
        transform.position = camBase + transform.rotation * ShakeOffset;
        Vector3 delta = TrackingPos - camBase;
        delta.Normalize();
        var newCamRot = Quaternion.LookRotation(delta);

        transform.rotation = newCamRot;
        #endregion
    }

    /// <summary>
    /// Keeps x and z within the grid plus a 5-unit margin on each side, so a 100-wide grid allows
    /// -5..105. y is left as it is.
    /// </summary>
    Vector3 ClampToWorldBounds(Vector3 p)
    {
        float overlap = 5f;
        float minX = -overlap;
        float minZ = -overlap;
        float maxX = World.inst.GridWidth + overlap;
        float maxZ = World.inst.GridHeight + overlap;
        p.x = Mathf.Clamp(p.x, minX, maxX);
        p.z = Mathf.Clamp(p.z, minZ, maxZ);
        return p;
    }

    public Vector3 GetDirection()
    {
        // Taken from the actual position, so shake is included.
        var bTgt = TrackingPos - transform.position;
        return bTgt.normalized;
    }

    Vector3 ShakeOffsetVel = new Vector3();
    Vector3 ShakeOffset = new Vector3();

    /// <summary>
    /// Adds an impulse that the spring in Update settles back to rest.
    /// </summary>
    public void Shake(Vector3 Vel)
    {
        ShakeOffsetVel += Vel;
    }

    #region Track
    ICamTrackable OverrideTrack = null;
    public void Track(ICamTrackable track)
    {
        OverrideTrack = track;
    }

    public void ClearTrack()
    {
        OverrideTrack = null;
    }
    #endregion

    void OnPostRender()
    {
    }
}
