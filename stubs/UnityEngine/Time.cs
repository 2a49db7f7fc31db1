// Part of the stand-in for the Unity engine: time and coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;
        private static float scale = 1f;

        public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// Fixed at 0.02 with no setter in this stub, unlike Unity, where fixedDeltaTime can be
        /// assigned.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal bool atEndOfFrame;
        internal int resumeFrame;
        internal float scaledUntil, unscaledUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs the routine to its next yield and records what it waits for.
        internal void Step()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { stack.Push(nested); continue; }
                atEndOfFrame = yielded is WaitForEndOfFrame;
                resumeFrame = atEndOfFrame && !Host.PastEndOfFrame ? Host.Frame : Host.Frame + 1;
                scaledUntil = yielded is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                unscaledUntil = yielded is WaitForSecondsRealtime real ? Time.unscaledTime + real.seconds : 0f;
                return;
            }
            done = true;
        }
    }
}
