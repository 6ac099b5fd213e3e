// Stand-in for Unity's player loop: wakes the scene, steps frames, runs coroutines and defers Destroy
// to the end of the frame. Frames are a fixed 1/60 s.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        class Routine
        {
            public IEnumerator body;
            public float wait;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> doomed = new List<Object>();
        static bool awake;

        public static int coroutineCount => routines.Count;

        /// <summary>
        /// Forgets the scene, so that a new one can be built.
        /// </summary>
        public static void Clear()
        {
            objects.Clear();
            started.Clear();
            routines.Clear();
            doomed.Clear();
            awake = false;
        }

        /// <summary>
        /// Awake, then OnEnable, for each active object's behaviours in creation order.
        /// </summary>
        public static void StartScene()
        {
            awake = true;
            foreach (GameObject go in objects.ToList())
            {
                Wake(go);
            }
        }

        /// <summary>
        /// One frame: Start for behaviours not yet started, Update, one step of each coroutine, then
        /// the objects destroyed during the frame go.
        /// </summary>
        public static void Step()
        {
            // Only Start and Update are sent here; Unity also sends FixedUpdate and LateUpdate
            // each frame.
            List<MonoBehaviour> active = ActiveBehaviours();
            foreach (MonoBehaviour b in active.Where(b => started.Add(b)).ToList())
            {
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in active)
            {
                Call(b, "Update");
            }
            foreach (Routine r in routines.ToList())
            {
                r.wait -= Time.deltaTime;
                if (r.wait <= 0.0001f)
                {
                    Advance(r);
                }
            }
            foreach (Object o in doomed)
            {
                Remove(o);
            }
            doomed.Clear();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Wake(GameObject go)
        {
            if (!awake || !go.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour b in go.behaviours.ToList())
            {
                Call(b, "Awake");
                Call(b, "OnEnable");
            }
            foreach (Transform child in go.transform)
            {
                Wake(child.gameObject);
            }
        }

        /// <summary>
        /// The owner is ignored, so, unlike in Unity, a coroutine goes on after its object is
        /// deactivated or destroyed.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { body = body };
            routines.Add(r);
            Advance(r);
            return new Coroutine();
        }

        internal static void Destroy(Object o)
        {
            doomed.Add(o);
        }

        static void Advance(Routine r)
        {
            if (r.body.MoveNext())
            {
                // Any yielded value but WaitForSeconds, a nested coroutine included, resumes the
                // routine next frame here, while Unity waits for a nested coroutine to end.
                r.wait = r.body.Current is WaitForSeconds w ? w.seconds : 0f;
            }
            else
            {
                routines.Remove(r);
            }
        }

        static void Remove(Object o)
        {
            if (o is Component c)
            {
                c.gameObject.Remove(c);
                return;
            }
            var go = (GameObject)o;
            foreach (Transform child in go.transform)
            {
                Remove(child.gameObject);
            }
            go.transform.SetParent(null);
            objects.Remove(go);
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.behaviours).ToList();
        }

        static void Call(MonoBehaviour b, string message)
        {
            for (System.Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(b, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        // An exception from a message stops the frame here, unlike Unity, which
                        // logs it and goes on with the other scripts.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60f;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine
    {
    }
}
