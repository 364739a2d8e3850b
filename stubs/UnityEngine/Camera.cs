// Stands in for the Unity engine: Camera with a perspective projection on a fixed Screen; it renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        /// <summary>The host may set the size; 1920 x 1080 otherwise.</summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;

        /// <summary>0, as Unity reports when the platform does not know it.</summary>
        public static float dpi => 0;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    /// <summary>Looks along its transform's forward axis; fieldOfView is the vertical angle in degrees.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor;
        public RenderTexture targetTexture;

        public Camera()
        {
            all.Add(this);
        }

        /// <summary>The first enabled camera of an active scene object tagged or named MainCamera, else the first such camera.</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                Camera first = null;
                foreach (var c in all)
                {
                    if (c.enabled && c.gameObject.Runs)
                    {
                        if (c.gameObject.tag == "MainCamera" || c.name == "MainCamera")
                        {
                            return c;
                        }
                        first = first ?? c;
                    }
                }
                return first;
            }
        }

        /// <summary>Only set while a camera renders, which never happens here.</summary>
        public static Camera current => null;

        public float aspect => Screen.width / (float)Screen.height;

        float TanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360);

        public void Render() { }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * TanHalf * aspect, (p.y / Screen.height * 2 - 1) * TanHalf, 1) * p.z;
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance along the view axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3((local.x / (local.z * TanHalf * aspect) + 1) / 2, (local.y / (local.z * TanHalf) + 1) / 2, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}
