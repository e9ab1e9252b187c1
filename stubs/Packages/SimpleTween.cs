// Stand-in for the map package's SimpleTween (namespace Mirelix): tweens a float over frames.
// A hidden driver component on the target advances the value with Time.deltaTime and ends exactly at `to`.
using System;
using UnityEngine;

namespace Mirelix
{
    public static class SimpleTween
    {
        public static Tween Value(GameObject target, float from, float to, float time)
        {
            var t = target.AddComponent<Tween>();
            t.hideFlags = HideFlags.HideInHierarchy;
            t.m_from = from; t.m_to = to; t.m_time = time;
            return t;
        }

        /// Stops every tween on the target; with jumpToEnd its callback first gets the end value.
        public static void Cancel(GameObject target, bool jumpToEnd)
        {
            foreach (var t in target.GetComponents<Tween>()) t.Stop(jumpToEnd);
        }

        public sealed class Tween : MonoBehaviour
        {
            internal float m_from, m_to, m_time, m_elapsed;
            Action<float> m_onUpdate;
            bool m_done;

            public Tween SetOnUpdate(Action<float> onUpdate) { m_onUpdate = onUpdate; return this; }

            void Update()
            {
                if (m_done) return;
                m_elapsed += Time.deltaTime;
                if (m_time <= 0 || m_elapsed >= m_time) { Stop(true); return; }
                m_onUpdate?.Invoke(m_from + (m_to - m_from) * (m_elapsed / m_time));
            }

            internal void Stop(bool jumpToEnd)
            {
                if (m_done) return;
                m_done = true;
                if (jumpToEnd) m_onUpdate?.Invoke(m_to);
                Destroy(this);
            }
        }
    }
}
