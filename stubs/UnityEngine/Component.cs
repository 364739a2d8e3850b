// Stands in for the Unity engine: Component and Behaviour.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);

        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) => go.BroadcastMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool on = true;

        // Switching a MonoBehaviour calls its OnEnable or OnDisable and starts or stops its Update.
        public bool enabled
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    // Only a MonoBehaviour is synced, so switching off an AudioSource here leaves
                    // it playing and isPlaying true, unlike Unity, where disabling it stops
                    // playback.
                    if (this is MonoBehaviour m)
                    {
                        EngineHost.Sync(new List<MonoBehaviour> { m });
                    }
                }
            }
        }
    }
}
