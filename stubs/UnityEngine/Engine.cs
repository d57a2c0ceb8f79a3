// Stand-in of the Unity engine: game time and the frame loop, run in game time by Engine.Run (never waits on the clock).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Engine.s_time;
        /// <summary>
        /// Fixed at 0.02 s in this stub because each frame runs exactly one fixed step, unlike
        /// Unity, where deltaTime is the measured length of the previous frame and changes from
        /// frame to frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Engine
    {
        internal static double s_time;
        internal static int s_frame;
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
        internal static readonly List<Collider> s_colliders = new List<Collider>();
        private static readonly List<(Object Target, double Time)> s_destroys = new List<(Object, double)>();
        private static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        internal static void Register(Component component)
        {
            switch (component)
            {
                case MonoBehaviour behaviour:
                    s_behaviours.Add(behaviour);
                    break;
                case Rigidbody body:
                    s_bodies.Add(body);
                    break;
                case Collider collider:
                    s_colliders.Add(collider);
                    break;
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            s_destroys.Add((target, s_time + delay));
        }

        // Runs frames of 0.02 s game time, each with one fixed step, for the given number of seconds.
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.fixedDeltaTime));
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void Step()
        {
            s_frame++;
            s_time = s_frame * (double)Time.fixedDeltaTime;

            // Fixed step: bodies move, then triggers, FixedUpdate and the coroutines waiting for it.
            StartNew();
            // Bodies move here before FixedUpdate runs, unlike Unity, which calls FixedUpdate
            // first and only then runs its physics step and sends trigger messages.
            foreach (Rigidbody body in s_bodies.ToArray())
            {
                if (!body.m_destroyed && body.gameObject.activeInHierarchy)
                {
                    body.Integrate(Time.fixedDeltaTime);
                }
            }
            SendTriggers();
            ForEachRunning(behaviour => behaviour.SendMessage("FixedUpdate"));
            ForEachRunning(behaviour => behaviour.RunCoroutines(true), false);

            // Frame: Update, coroutines, invokes, LateUpdate, then destroys that have come due.
            StartNew();
            ForEachRunning(behaviour => behaviour.SendMessage("Update"));
            ForEachRunning(behaviour => behaviour.RunCoroutines(false), false);
            ForEachRunning(behaviour => behaviour.RunInvokes(), false);
            ForEachRunning(behaviour => behaviour.SendMessage("LateUpdate"));
            RunDestroys();
        }

        private static void StartNew()
        {
            ForEachRunning(behaviour =>
            {
                if (!behaviour.m_started)
                {
                    behaviour.m_started = true;
                    behaviour.SendMessage("Start");
                }
            });
        }

        // Visits woken behaviours of active objects; messages also need the behaviour enabled.
        private static void ForEachRunning(System.Action<MonoBehaviour> action, bool needsEnabled = true)
        {
            for (int i = 0; i < s_behaviours.Count; i++)
            {
                MonoBehaviour behaviour = s_behaviours[i];
                if (behaviour.m_awake && !behaviour.m_destroyed && (!needsEnabled || behaviour.enabled)
                    && behaviour.gameObject.activeInHierarchy)
                {
                    action(behaviour);
                }
            }
        }

        // Each enabled trigger tells its object's behaviours of every collider it overlaps.
        private static void SendTriggers()
        {
            // Unlike Unity, no rigidbody is needed, only the trigger's own object is told,
            // disabled behaviours are skipped and OnTriggerExit is never sent; a pair missing from
            // the new set simply stops getting OnTriggerStay.
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
            Collider[] colliders = s_colliders.ToArray();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger || !trigger.IsLive())
                {
                    continue;
                }
                foreach (Collider other in colliders)
                {
                    if (other.gameObject == trigger.gameObject || !other.IsLive() || !trigger.Overlaps(other) || !trigger.IsLive())
                    {
                        continue;
                    }
                    touching.Add((trigger, other));
                    string message = s_touching.Contains((trigger, other)) ? "OnTriggerStay" : "OnTriggerEnter";
                    foreach (MonoBehaviour behaviour in trigger.gameObject.GetComponents<MonoBehaviour>())
                    {
                        if (behaviour.m_awake && behaviour.enabled)
                        {
                            behaviour.SendMessage(message, other);
                        }
                    }
                }
            }
            s_touching = touching;
        }

        private static void RunDestroys()
        {
            List<(Object Target, double Time)> due = s_destroys.FindAll(entry => entry.Time <= s_time + 1e-6);
            s_destroys.RemoveAll(entry => entry.Time <= s_time + 1e-6);
            foreach ((Object target, double _) in due)
            {
                DestroyNow(target);
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target.m_destroyed)
            {
                return;
            }
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in go.m_components.ToArray())
                {
                    DestroyComponent(component);
                }
                go.m_destroyed = true;
                go.transform.m_destroyed = true;
                go.transform.m_parent?.m_children.Remove(go.transform);
            }
            else if (target is Component component && !(component is Transform))
            {
                DestroyComponent(component);
                component.gameObject.m_components.Remove(component);
            }
            else if (!(target is Component))
            {
                target.m_destroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Transform)
            {
                return;
            }
            component.m_destroyed = true;
            component.OnDestroyed();
            switch (component)
            {
                case MonoBehaviour behaviour:
                    s_behaviours.Remove(behaviour);
                    break;
                case Rigidbody body:
                    s_bodies.Remove(body);
                    break;
                case Collider collider:
                    s_colliders.Remove(collider);
                    break;
            }
        }
    }
}
