// Stand-in of the Unity engine: MonoBehaviour messages, Invoke and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool m_started;
        private readonly Dictionary<string, Delegate> m_delegates = new Dictionary<string, Delegate>();
        private readonly List<Invocation> m_invokes = new List<Invocation>();
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        private sealed class Invocation
        {
            public string Method;
            public double Time;
            public float Repeat;
        }

        // Finds a message by name on the class or its bases, private methods included.
        internal static MethodInfo FindMessage(Type type, string message, Type parameter)
        {
            if (s_messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            Type[] parameters = parameter == null ? Type.EmptyTypes : new[] { parameter };
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
            }
            s_messages[(type, message)] = found;
            return found;
        }

        // Calls a parameterless message, if the class has it, through a cached delegate.
        internal void SendMessage(string message)
        {
            if (!m_delegates.TryGetValue(message, out Delegate action))
            {
                MethodInfo method = FindMessage(GetType(), message, null);
                action = method == null ? null
                    : method.ReturnType == typeof(void) ? method.CreateDelegate(typeof(Action), this)
                    : method.CreateDelegate(typeof(Func<IEnumerator>), this);
                m_delegates[message] = action;
            }
            if (action is Action call)
            {
                call();
            }
            else if (action is Func<IEnumerator> routine)
            {
                StartCoroutine(routine());
            }
        }

        internal void SendMessage(string message, Collider other)
        {
            FindMessage(GetType(), message, typeof(Collider))?.Invoke(this, new object[] { other });
        }

        internal override void Wake()
        {
            base.Wake();
            SendMessage("Awake");
        }

        internal override void OnDestroyed()
        {
            m_invokes.Clear();
            m_coroutines.Clear();
            if (m_awake)
            {
                SendMessage("OnDestroy");
            }
        }

        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new Invocation { Method = methodName, Time = Engine.s_time + time, Repeat = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new Invocation { Method = methodName, Time = Engine.s_time + time, Repeat = repeatRate });
        }

        internal void RunInvokes()
        {
            foreach (Invocation invocation in m_invokes.ToArray())
            {
                if (invocation.Time > Engine.s_time + 1e-6 || m_destroyed || !m_invokes.Contains(invocation))
                {
                    continue;
                }
                if (invocation.Repeat > 0f)
                {
                    invocation.Time += invocation.Repeat;
                }
                else
                {
                    m_invokes.Remove(invocation);
                }
                SendMessage(invocation.Method);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.m_stack.Push(routine);
            m_coroutines.Add(coroutine);
            coroutine.Step(false);
            return coroutine;
        }

        /// <summary>
        /// Coroutines of an inactive object are only skipped by the engine and resume once it is
        /// active again, unlike Unity, where deactivating the GameObject stops them for good.
        /// </summary>
        internal void RunCoroutines(bool fixedStep)
        {
            foreach (Coroutine coroutine in m_coroutines.ToArray())
            {
                if (!m_destroyed && m_coroutines.Contains(coroutine))
                {
                    coroutine.Step(fixedStep);
                }
            }
            m_coroutines.RemoveAll(coroutine => coroutine.m_stack.Count == 0);
        }
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private double m_resumeTime;
        private bool m_waitForFixed;

        // Runs the routine to its next yield, if what it waits for has come: a frame (null), a time
        // (WaitForSeconds), a fixed step (WaitForFixedUpdate) or a nested routine.
        internal void Step(bool fixedStep)
        {
            if (m_waitForFixed != fixedStep || Engine.s_time + 1e-6 < m_resumeTime)
            {
                return;
            }
            m_waitForFixed = false;
            while (m_stack.Count != 0)
            {
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    m_resumeTime = Engine.s_time + wait.m_seconds;
                }
                // A yielded Coroutine, such as the result of StartCoroutine, counts here as a
                // one-frame wait, unlike Unity, which resumes only when that coroutine has
                // finished; only a yielded IEnumerator is run to its end first.
                m_waitForFixed = current is WaitForFixedUpdate;
                return;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
