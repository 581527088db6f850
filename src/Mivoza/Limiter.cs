/*
 * Runs an action only on frames whose Time.frameCount is a multiple of the interval. Called every
 * frame, DoEveryTenFrames fires on frames 10, 20, 30 and so on. Each fixed-interval method is
 * DoEveryXFrames with its constant filled in.
 */
using System;
using UnityEngine;

namespace Mivoza
{
    public class Limiter
    {
        /// <summary>
        /// x must not be 0, because integer modulo by zero throws DivideByZeroException. An x of 1
        /// runs the action on every frame.
        /// </summary>
        public static void DoEveryXFrames(int x, Action action)
        {
            if (Time.frameCount % x == 0)
                action();
        }

        public static void DoEveryOtherFrame(Action action)
        {
            if (Time.frameCount % 2 == 0)
                action();
        }

        public static void DoEveryFiveFrames(Action action)
        {
            if (Time.frameCount % 5 == 0)
                action();
        }

        public static void DoEveryTenFrames(Action action)
        {
            if (Time.frameCount % 10 == 0)
                action();
        }

        public static void DoEveryTwentyFrames(Action action)
        {
            if (Time.frameCount % 20 == 0)
                action();
        }

        public static void DoEveryFiftyFrames(Action action)
        {
            if (Time.frameCount % 50 == 0)
                action();
        }

        public static void DoEveryHundredFrames(Action action)
        {
            if (Time.frameCount % 100 == 0)
                action();
        }
    }
}
