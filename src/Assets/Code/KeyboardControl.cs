/*
 * Reads the keyboard each frame to drive the camera, game speed and UI visibility in play mode,
 * and the Escape key in the main menu. All input is ignored while GameState reports alphanumeric
 * hotkeys disabled, and Update picks the handler by the current mode.
 */
using UnityEngine;

namespace Assets.Code {
    class KeyboardControl : MonoBehaviour {
        /// <summary>
        /// Set in Awake; the last instance to wake is the one reachable here.
        /// </summary>
        public static KeyboardControl inst;

        /// <summary>
        /// Speeds come in normal and fast pairs, and the unsuffixed field holds whichever one Shift
        /// selected this frame. Translation is in units per second: 25 at 60 fps moves about 0.42
        /// per frame, and 50 with Shift doubles that.
        /// </summary>
        private float translationSpeedNormal = 25;
        private float translationSpeedFast = 50;
        private float translationSpeed;
        private float rotationSpeedNormal = 75;
        private float rotationSpeedFast = 125;
        private float rotationSpeed;
        private float zoomSpeedNormal = 10;
        private float zoomSpeedFast = 20;
        private float zoomSpeed;

        void Awake() {
            inst = this;
        }

        void Update() {
            // This class currently only suports keyboard control for Camera & the main menu
            if (!GameState.inst.AlphaNumericHotkeysEnabled)
                return;

            // Check control for game_play mode
            if (GameState.inst.CurrMode == GameState.inst.playingMode) {
                UpdatePlaymodeKeys();
            } else if (GameState.inst.CurrMode == GameState.inst.mainMenuMode) {
                UpdateMainMenuKeys();
            }
        }

        void UpdatePlaymodeKeys() {
            // Either Shift key selects the fast set. Every amount below is multiplied by
            // Time.unscaledDeltaTime, so the camera keeps responding while the game is paused or
            // running faster.
            var sprinting = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            translationSpeed = (sprinting ? translationSpeedFast : translationSpeedNormal);
            rotationSpeed = (sprinting ? rotationSpeedFast : rotationSpeedNormal);
            zoomSpeed = (sprinting ? zoomSpeedFast : zoomSpeedNormal);

            // Rotation
            if (Input.GetKey(KeyCode.Q))
                Cam.inst.Rotate(Time.unscaledDeltaTime * -rotationSpeed, 0);
            if (Input.GetKey(KeyCode.E))
                Cam.inst.Rotate(Time.unscaledDeltaTime * rotationSpeed, 0);

            // Forward/Backward movement
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                Cam.inst.MoveForward(Time.unscaledDeltaTime * translationSpeed);
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
                Cam.inst.MoveForward(Time.unscaledDeltaTime * -translationSpeed);

            // Right/Left movement
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                Cam.inst.MoveRight(Time.unscaledDeltaTime * -translationSpeed);
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                Cam.inst.MoveRight(Time.unscaledDeltaTime * translationSpeed);

            // Zoom in/out
            if (Input.GetKey(KeyCode.R)) Cam.inst.Zoom(Time.unscaledDeltaTime * zoomSpeed);
            if (Input.GetKey(KeyCode.F)) Cam.inst.Zoom(Time.unscaledDeltaTime * -zoomSpeed);

            // Time manipulation
            if (Input.GetKey(KeyCode.BackQuote)) TimeManager.inst.SetPaused();
            // These use GetKey, not GetKeyDown, so each matching setter is called again on every
            // frame the key is held, in the order written.
            if (Input.GetKey(KeyCode.Alpha1)) TimeManager.inst.SetPlay1();
            if (Input.GetKey(KeyCode.Alpha2)) TimeManager.inst.SetPlay2();
            if (Input.GetKey(KeyCode.Alpha3)) TimeManager.inst.SetPlay3();

            // Toggle UI On/Off
            if (Input.GetKeyDown(KeyCode.F12)) GameUI.inst.gameObject.SetActive(!GameUI.inst.gameObject.activeInHierarchy);
            // Escape brings back the UI when F12 has hidden it; otherwise it runs the play-mode
            // menu action.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                if (!GameUI.inst.gameObject.activeInHierarchy && GameState.inst.CurrMode == GameState.inst.playingMode) {
                    // Show UI
                    GameUI.inst.gameObject.SetActive(true);
                } else {
                    // Do ClickedMenu action
                    GameState.inst.playingMode.OnClickedMenu();
                }
            }
        }

        void UpdateMainMenuKeys() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                // In the main menu, Escape only acts from the pause menu, where it returns to the
                // game; in any other menu state it is ignored.
                if (GameState.inst.mainMenuMode.GetState() == MainMenuMode.State.PauseMenu) {
                    GameState.inst.mainMenuMode.OnClickedReturnToGame();
                }
            }
        }
    }
}
