// Stand-in for the engine's player loop, which the host (the example program or a test) runs
// frame after frame: Start before a behaviour's first Update, Update, the main-thread work that
// plug-ins post, coroutines, then those waiting for the end of the frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static int frame;

        public static void RunFrame()
        {
            Time.time = (float)clock.Elapsed.TotalSeconds;
            frame++;
            behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started && !b.destroyed)
                {
                    b.started = true;
                    b.SendMessage("Start");
                }
            }
            // Only Update is sent each frame; Unity also sends FixedUpdate and LateUpdate.
            Send("Update");
            while (_posted.TryDequeue(out Action action))
            {
                Run(action);
            }
            Step(false);
            Step(true);
        }

        public static void Pause(bool paused)
        {
            Send("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            // Unity then destroys every object and sends OnDestroy; this stub sends only
            // OnApplicationQuit.
            Send("OnApplicationQuit");
        }

        internal static void Post(Action action)
        {
            _posted.Enqueue(action);
        }

        static void Send(string message, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed)
                {
                    b.SendMessage(message, args);
                }
            }
        }

        static void Step(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || Run(() => c.Step(endOfFrame)))
                {
                    coroutines.Remove(c);
                }
            }
        }

        static bool Run(Func<bool> work)
        {
            try
            {
                return work();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return true;
            }
        }

        static void Run(Action action)
        {
            Run(() => { action(); return true; });
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        float _until;
        bool _endOfFrame;
        int _frame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal bool Step(bool endOfFrame)
        {
            if (Time.time < _until || _endOfFrame != endOfFrame || (!endOfFrame && _frame == PlayerLoop.frame))
            {
                return false;
            }
            _endOfFrame = false;
            _frame = PlayerLoop.frame;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                // A yielded Coroutine, like null or any other value, resumes on the next frame,
                // whereas Unity waits until that coroutine finishes.
                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        _until = Time.time + wait.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        _endOfFrame = true;
                        break;
                }
                return false;
            }
            return true;
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }
}
