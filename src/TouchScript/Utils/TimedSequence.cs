/*
 * Stores elements with timestamps in two parallel lists kept at equal length, and returns the
 * newest run of elements stamped later than a cutoff. The queries walk back from the end and stop
 * at the first stamp that is not later, so they expect elements added in non-decreasing time
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript.Utils
{
    internal sealed class TimedSequence<T>
    {
        #region Private variables

        private List<T> points = new List<T>();
        private List<float> timestamps = new List<float>();

        #endregion

        #region Public methods

        public TimedSequence()
        {
        }

        public void Add(T element)
        {
            // Stamps the element with Time.time, the game time at the start of the current frame.
            Add(element, Time.time);
        }

        public void Add(T element, float time)
        {
            points.Add(element);
            timestamps.Add(time);
        }

        public void Clear()
        {
            points.Clear();
            timestamps.Clear();
        }

        public IList<T> FindElementsLaterThan(float time)
        {
            var newPoints = new List<T>();
            for (var i = points.Count - 1; i >= 0; i--)
            {
                if (timestamps[i] > time)
                    newPoints.Add(points[i]);
                else
                    break;
            }
            // Elements are collected newest first and reversed into oldest-first order.
            newPoints.Reverse();
            return newPoints;
        }

        public IList<T> FindElementsLaterThan(float time, out float lastTime)
        {
            var newPoints = new List<T>();
            int i;
            for (i = points.Count - 1; i >= 0; i--)
            {
                if (timestamps[i] > time)
                    newPoints.Add(points[i]);
                else
                    break;
            }
            newPoints.Reverse();
            // With stamps 1, 2, 3 and time 1.5 the loop stops at index 0, returns two elements and
            // sets lastTime to 2, the oldest returned stamp. With nothing newer, lastTime is the
            // cutoff itself.
            if (i < points.Count - 1) lastTime = timestamps[i + 1];
            else lastTime = time;
            return newPoints;
        }

        public IList<T> FindElementsLaterThan(float time, Predicate<T> predicate)
        {
            var newPoints = new List<T>();
            for (var i = points.Count - 1; i >= 0; i--)
            {
                if (timestamps[i] > time)
                {
                    // The predicate only filters, so a rejected element doesn't end the scan.
                    if (predicate(points[i])) newPoints.Add(points[i]);
                }
                else
                    break;
            }
            newPoints.Reverse();
            return newPoints;
        }

        #endregion
    }
}
