/*
 * Provides a free-flying debug camera that, once enabled, is steered with WASD and right-mouse
 * look. It can save and recall up to ten poses on the number keys, and it can record a start and
 * end pose with R and then loop a flight between them. Update branches on a single mode field:
 * FreeLook handles input and recording, and Playback drives the transform by interpolating between
 * the two recorded poses. Yaw and pitch live in theta and phi, and rotation is rebuilt from them
 * rather than read back from the transform.
 */
using UnityEngine;

/// <summary>
/// Holds one saved pose: Theta is yaw and Phi is pitch in degrees, matching DebugCam's theta and
/// phi.
/// </summary>
public class CameraState
{
    public Vector3 Position { get; set; }
    public float Theta { get; set; }
    public float Phi { get; set; }
}

public class DebugCam : MonoBehaviour
{
    enum Mode
    {
        FreeLook, Playback
    };

    enum InterpMode
    {
        Linear, SmoothStep, Square, Sqrt, NumModes
    };

    public static DebugCam inst;

    void Start()
    {
        inst = this;
        // Starts disabled, so the camera responds to input only after something enables the
        // component; the slots are filled here so the indexing in Update never meets null.
        enabled = false;
        for (int i = 0; i < saveStates.Length; i++)
        {
            saveStates[i] = new CameraState();
        }
    }

    void OnEnable()
    {
        // Runs on each enable, reseeding yaw and pitch from the current rotation so the first
        // mouse-look frame does not snap to an old orientation.
        Vector3 euler = transform.rotation.eulerAngles;
        theta = euler.y;
        phi = euler.x;
    }

    float theta = 0;
    float phi = 0;

    Vector3 startRecLoc, endRecLoc;
    Quaternion startRecRot, endRecRot;

    Vector3 mouseStartScreen = Vector3.zero;
    Mode mode = Mode.FreeLook;
    InterpMode interpMode = InterpMode.Linear;
    bool recording = false;
    float playbackSpeed = 1;
    float playbackTime = 0;
    CameraState[] saveStates = new CameraState[10];

    float WaitTime = 1.0f;

    void Update()
    {
        // Move camera
        // Look with right mouse

        Vector3 forward = this.transform.forward;
        Vector3 right = this.transform.right;
        Vector3 pos = this.transform.position;

        switch (mode)
        {
            case Mode.FreeLook:

                if (Input.GetMouseButtonDown(1))
                {
                    mouseStartScreen = Input.mousePosition;
                }

                // Unscaled time keeps the camera moving at the same speed when the game's time
                // scale is changed or zero; base speed is 2 units per second, and Shift makes it
                // 20.
                float deltaTime = Time.unscaledDeltaTime;
                float move = 2 * deltaTime;

                if (Input.GetKey(KeyCode.LeftShift))
                    move *= 10;

                // Right mouse look
                if (Input.GetMouseButton(1))
                {
                    // Delta is taken from the previous frame's mouse position, since
                    // mouseStartScreen is reset below after each use; a 10-pixel horizontal move
                    // at 60 fps adds 10 * (1/60) * 7 ≈ 1.17 degrees of yaw.
                    Vector3 delta = Input.mousePosition - mouseStartScreen;
                    theta += delta.x * deltaTime * 7;
                    phi -= delta.y * deltaTime * 7;
                    transform.rotation = Quaternion.Euler(phi, theta, 0);
                    mouseStartScreen = Input.mousePosition;
                }
                
                for (int i = 0; i < saveStates.Length; i++)
                {
                    // Key names "0" to "9" map straight to slot indices; Ctrl with a digit stores
                    // the pose, and the digit alone recalls it.
                    if (Input.GetKeyDown(i.ToString()))
                    {
                        // Save
                        if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
                        {
                            saveStates[i].Position = this.transform.position;
                            saveStates[i].Theta = theta;
                            saveStates[i].Phi = phi;
                        }
                        else // goto
                        {
                            // A zero position marks a slot never saved, so recalling it leaves the
                            // camera alone; the recalled position goes into pos so the WASD
                            // offsets below are added on top.
                            if (saveStates[i].Position != Vector3.zero)
                            {
                                pos = saveStates[i].Position;
                                theta = saveStates[i].Theta;
                                phi = saveStates[i].Phi;
                                transform.rotation = Quaternion.Euler(phi, theta, 0);
                            }
                        }

                    }
                }

                

                // Planar controls
                if (Input.GetKey(KeyCode.W))
                {
                    // Forward and right were read before any rotation change this frame, so
                    // movement follows last frame's facing.
                    pos += forward * move;
                }
                if (Input.GetKey(KeyCode.S))
                {
                    pos -= forward * move;
                }
                if (Input.GetKey(KeyCode.A))
                {
                    pos -= right * move;
                }
                if (Input.GetKey(KeyCode.D))
                {
                    pos += right * move;
                }

                this.transform.position = pos;

                // Start recording
                if (Input.GetKeyDown(KeyCode.R))
                {
                    // The first R press stores the start pose; the second stores the end pose and
                    // switches to Playback.
                    if (!recording)
                    {
                        recording = true;
                        startRecLoc = transform.position;
                        startRecRot = transform.rotation;
                    }
                    else
                    {
                        recording = false;
                        endRecLoc = transform.position;
                        endRecRot = transform.rotation;
                        mode = Mode.Playback;
                    }
                }

                break;
            case Mode.Playback:
                playbackTime += Time.unscaledDeltaTime * playbackSpeed;
                // The cycle length lets the clamped time sit at 1 for WaitTime real seconds before
                // restarting: at speed 1 the counter runs 0 to 2 over 2 s (1 s of flight, 1 s of
                // hold), and at speed 2 it runs 0 to 3 over 1.5 s (0.5 s of flight, 1 s of hold).
                if (playbackTime > 1 + WaitTime * playbackSpeed)
                    playbackTime = 0;

                if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus))
                    playbackSpeed += 0.05f;

                if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
                    playbackSpeed -= 0.05f;

                float time = Mathf.Clamp01(playbackTime);

                // Linear has no case and uses the clamped time as is; the other curves keep 0 and
                // 1 fixed and only reshape the timing in between.
                switch (interpMode)
                {
                    case InterpMode.SmoothStep: time = Mathf.SmoothStep(0, 1, time); break;
                    case InterpMode.Square: time *= time; break;
                    case InterpMode.Sqrt: time = Mathf.Sqrt(time); break;
                }

                this.transform.position = Vector3.Lerp(startRecLoc, endRecLoc, time);
                this.transform.rotation = Quaternion.Slerp(startRecRot, endRecRot, time);

                if (Input.GetKeyDown(KeyCode.R))
                {
                    // Returning to FreeLook leaves the camera wherever playback last placed it.
                    mode = Mode.FreeLook;
                }

                if (Input.GetKeyDown(KeyCode.I))
                {
                    interpMode++;
                    if (interpMode == InterpMode.NumModes)
                        interpMode = InterpMode.Linear;
                }

                break;
        }
    }
}
