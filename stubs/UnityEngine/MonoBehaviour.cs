// Stands in for the Unity engine: MonoBehaviour (messages found by name, Invoke, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;
        internal Action update, lateUpdate;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        internal static readonly List<(MonoBehaviour target, string name, float due)> invokes = new List<(MonoBehaviour, string, float)>();

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        /// <summary>
        /// Only the one-shot form is declared; Unity's MonoBehaviour also has InvokeRepeating and
        /// CancelInvoke, so a call queued here cannot be cancelled, and a target that is destroyed
        /// or out of the scene is skipped when the call comes due.
        /// </summary>
        public void Invoke(string methodName, float time) => invokes.Add((this, methodName, Time.time + time));

        // Methods of that name with at most one parameter, from the most derived class down.
        static MethodInfo[] Methods(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo[] found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMember(name, MemberTypes.Method, Flags))
                    {
                        if (m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            list.Add(m);
                        }
                    }
                }
                methods[(type, name)] = found = list.ToArray();
            }
            return found;
        }

        static MethodInfo Message(Type type, string name) => Array.Find(Methods(type, name), m => m.GetParameters().Length == 0);

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
            }
        }

        internal void Call(string name)
        {
            MethodInfo m = Message(GetType(), name);
            if (m != null)
            {
                Guard(() => m.Invoke(this, null));
            }
        }

        internal Action Bind(string name)
        {
            MethodInfo m = Message(GetType(), name);
            if (m == null)
            {
                return null;
            }
            return m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), this) : () => m.Invoke(this, null);
        }

        // A receiver with no parameter is called even when a value is sent.
        internal static void Send(IEnumerable<GameObject> targets, string name, object value, bool withValue, SendMessageOptions options)
        {
            bool found = false;
            foreach (GameObject g in targets)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        MethodInfo[] ms = Methods(b.GetType(), name);
                        MethodInfo m = !withValue ? null : Array.Find(ms, x => x.GetParameters().Length == 1
                            && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
                        object[] args = m == null ? null : new[] { value };
                        m ??= Array.Find(ms, x => x.GetParameters().Length == 0);
                        if (m != null)
                        {
                            found = true;
                            Guard(() => m.Invoke(b, args));
                        }
                    }
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        internal static void RunInvokes()
        {
            List<(MonoBehaviour target, string name, float due)> due = invokes.FindAll(x => x.due <= Time.time);
            invokes.RemoveAll(x => x.due <= Time.time);
            foreach (var (target, name, _) in due)
            {
                if (!target || !target.gameObject.InScene)
                {
                    continue;
                }
                if (Message(target.GetType(), name) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                }
                target.Call(name);
            }
        }
    }
}
