// The host's side of the engine stand-in: runs the player loop (Unity's player does this in a real build).
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static double s_lastFrame;

        public static void Frame(float deltaTime = 1f / 60f) => EngineLoop.Frame(deltaTime);

        public static void RunUntil(Task task, float timeoutSeconds = 30f)
        {
            double end = s_clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!task.IsCompleted)
            {
                if (s_clock.Elapsed.TotalSeconds > end)
                {
                    throw new TimeoutException($"The task did not complete within {timeoutSeconds} s.");
                }
                RealTimeFrame();
            }
            task.GetAwaiter().GetResult();
        }

        public static T RunUntil<T>(Task<T> task, float timeoutSeconds = 30f)
        {
            RunUntil((Task)task, timeoutSeconds);
            return task.Result;
        }

        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                RealTimeFrame();
            }
        }

        public static void Reset() => EngineLoop.Reset();

        // What the player does when it quits: every script is told, then the scene goes.
        public static void Quit()
        {
            EngineLoop.SendAll("OnApplicationQuit");
            Reset();
        }

        // One frame whose delta time is the real time since the previous one, so game time keeps up with timers.
        private static void RealTimeFrame()
        {
            Thread.Sleep(5);
            double now = s_clock.Elapsed.TotalSeconds;
            float dt = (float)Math.Clamp(now - s_lastFrame, 0.001, 0.1);
            s_lastFrame = now;
            EngineLoop.Frame(dt);
        }
    }
}
