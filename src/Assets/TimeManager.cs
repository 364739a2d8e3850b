/*
 * Holds the game's speed setting as a singleton. Each Set method updates the speed UI, writes
 * Time.timeScale and remembers the value. ReturnToPlaySpeed reapplies the remembered value after
 * other code has changed timeScale directly.
 */
using UnityEngine;

namespace Assets
{
    class TimeManager : MonoBehaviour
    {
        public static TimeManager inst;

        // paused things to to 0.00001 instead of to zero.
        // Some things will not update on timeScale = 0.   This fixes that.
        float pauseSpeed = .00001f;
        float playSpeed1 = .75f;
        float playSpeed2 = 1.25f;
        float playSpeed3 = 3f;
        float playSpeed4 = 20f;
        /// <summary>
        /// Holds the speed last chosen through SetSpeed, including pauseSpeed while paused, so
        /// ReturnToPlaySpeed can restore a pause as well as a play speed. It starts at playSpeed1.
        /// </summary>
        float playSpeed;

        public void ReturnToPlaySpeed()
        {
            Time.timeScale = playSpeed;
        }

        void Awake()
        {
            inst = this;
            playSpeed = playSpeed1;
        }

        public void SetPaused()
        {
            // If the game is already at this speed, returning early skips the UI update, the
            // timeScale write and the cloth check.
            if(playSpeed == pauseSpeed)
            {
                return;
            }
            SpeedControlUI.inst.SetSpeedPause();
            SetSpeed(pauseSpeed);
        }

        void SetSpeed(float s)
        {
            Time.timeScale = s;
            playSpeed = s;
            // This runs once for each actual speed change, after timeScale has been written.
            ClothTimescaleFix.CheckCloth();
        }

        public void SetPlay1()
        {
            if(playSpeed == playSpeed1)
            {
                return;
            }
            SpeedControlUI.inst.SetSpeedPlay1();
            SetSpeed(playSpeed1);
        }

        public void SetPlay2()
        {
            if(playSpeed == playSpeed2)
            {
                return;
            }
            SpeedControlUI.inst.SetSpeedPlay2();
            SetSpeed(playSpeed2);
        }

        public void SetPlay3()
        {
            if(playSpeed == playSpeed3)
            {
                return;
            }
            SpeedControlUI.inst.SetSpeedPlay3();
            SetSpeed(playSpeed3);
        }

        public void SetPlay4()
        {
            if( playSpeed == playSpeed4)
            {
                return;
            }
            SetSpeed(playSpeed4);
        }
    }
}
