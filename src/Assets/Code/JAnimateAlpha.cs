/*
 * Describes an alpha animation as parallel lists of key times and alpha values; JAnimateAlphaJob
 * scales the times by its speed and interpolates between them. Three shared instances serve the
 * enum choices.
 */
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using UnityEngine;

namespace Assets.Code
{
    public class JAnimateAlpha
    {
        public static readonly JAnimateAlpha BLINK;
        public static readonly JAnimateAlpha FADE_IN;
        public static readonly JAnimateAlpha FADE_OUT;

        static JAnimateAlpha()
        {
            // Alpha reaches 1 at key time 1, then eases to 0.4 at key time 2.
            BLINK = new JAnimateAlpha(1, 1, 2, 0.4f);
            FADE_IN = new JAnimateAlpha(1, 1);
            FADE_OUT = new JAnimateAlpha(1, 0);
        }

        public enum JAnimEnum
        {
            FadeIn,
            FadeOut,
            Blink
        }

        public List<float> times;
        public List<float> values;

        /// <summary>
        /// A single key at time 1, so a job moves from the object's current alpha to alpha1 over
        /// one time unit.
        /// </summary>
        public JAnimateAlpha(float alpha1)
        {
            times = new List<float>(1);
            times.Add(1);

            values = new List<float>(1);
            values.Add(alpha1);
        }

        /// <summary>
        /// Keys at times 1 and 2: current alpha to alpha1 over the first unit, then alpha1 to
        /// alpha2 over the second.
        /// </summary>
        public JAnimateAlpha(float alpha1, float alpha2)
        {
            times = new List<float>(2);
            times.Add(1);
            times.Add(2);

            values = new List<float>(2);
            values.Add(alpha1);
            values.Add(alpha2);
        }

        public JAnimateAlpha(float t1, float alpha1, float t2, float alpha2)
        {
            times = new List<float>(2);
            times.Add(t1);
            times.Add(t2);

            values = new List<float>(2);
            values.Add(alpha1);
            values.Add(alpha2);
        }

        /// <summary>
        /// The lists are stored as given, so later changes by the caller affect this animation.
        /// Interpolation expects both lists to be non-empty, of equal length, and with ascending
        /// times.
        /// </summary>
        public JAnimateAlpha(List<float> _times, List<float> _values)
        {
            times = _times;
            values = _values;
        }

        /// <summary>
        /// Returns the shared static instances, so every job using the same mode reads the same
        /// lists; an unlisted enum value gets BLINK.
        /// </summary>
        public static JAnimateAlpha get_animation(JAnimateAlpha.JAnimEnum anim_type)
        {
            if(anim_type == JAnimateAlpha.JAnimEnum.Blink) return BLINK;
                
            if(anim_type == JAnimateAlpha.JAnimEnum.FadeIn) return FADE_IN;
            else if(anim_type == JAnimateAlpha.JAnimEnum.FadeOut) return FADE_OUT;

            return BLINK;
        }

    }
}
