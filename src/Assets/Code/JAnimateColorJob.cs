/*
 * Runs color animations on GameObjects, with at most one job per object in a static dictionary.
 * do_job creates or retimes the job. update_objects_color_values, called each frame, evaluates the
 * key curve and writes the color through JUtilities. It follows the alpha job scheme, with three
 * differences: the start color is flagged rather than sentinel-marked, a finished job is removed
 * before its callback runs, and a finished job never deactivates the object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Mime;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.EventSystems.EventTrigger;

namespace Assets.Code
{
    public class JAnimateColorJob
    {
        static Dictionary<GameObject, JAnimateColorJob> m_anim_color_jobs = new Dictionary<GameObject, JAnimateColorJob>();
        private GameObject gobj;
        private DateTime start_time;
        /// <summary>
        /// Color has no spare value to mark "not captured", so value_at_t_zero_initialized carries
        /// that state.
        /// </summary>
        private Color value_at_t_zero;
        bool value_at_t_zero_initialized;
        private JAnimateColor animation;
        private float start_delay_in_seconds;
        private float speed = 1;
        private bool is_repeated;
        private Action<object> finish_func;
        private object finish_func_param;        

        


        /// <summary>
        /// Iterates over a copy of the jobs, so callbacks may start or stop jobs during the pass.
        /// </summary>
        public static void update_objects_color_values(DateTime UtcNow)
        {            
            foreach (JAnimateColorJob job in new List<JAnimateColorJob>(m_anim_color_jobs.Values))
            {
                // Skips a job that a callback earlier in this pass stopped or replaced.
                if (!m_anim_color_jobs.TryGetValue(job.gobj, out JAnimateColorJob current_job) || current_job != job)
                {
                    continue;
                }

                if (job.start_time > UtcNow)
                {
                    continue;
                }

                // Captures the start color and activates the object on the first frame after the
                // delay.
                if (!job.value_at_t_zero_initialized)
                {
                    job.value_at_t_zero_initialized = true;
                    job.value_at_t_zero = JUtilities.get_object_color_generic(job.gobj);

                    if (!job.gobj.activeSelf)
                    {
                        job.gobj.SetActive(true);
                    }
                }

                // Waits while a parent is inactive; elapsed time still counts from start_time.
                if (!job.gobj.activeInHierarchy)
                {
                    continue;
                }

                bool did_finish;
                double t;
                Color value = get_interpolated_value(UtcNow, job.start_time, job.value_at_t_zero, job.is_repeated, job.animation.times, job.animation.values, job.speed, out did_finish, out t);

                JUtilities.set_object_color_generic(job.gobj, value);

                if (did_finish)
                {
                    // Removed before the callback so a do_job call inside the callback creates a
                    // fresh job that survives this pass.
                    m_anim_color_jobs.Remove(job.gobj);

                    if (job.finish_func != null)
                    {
                        try
                        {
                            job.finish_func.Invoke(job.finish_func_param);
                        }
                        catch (Exception ex)
                        {
                            JLogger.Instance.JDebug_Error("Exception in color animation callback ex=" + ex, null, JLogger.WarningLevel.L3_Important);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-key job: from the current color to color in one second at speed 1.
        /// </summary>
        public static void do_job(GameObject gobj, Color color, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            JAnimateColor anim = new JAnimateColor(color);
            do_job(gobj, anim, speed, is_repeated, delay_in_seconds, finish_func, finish_func_param);
        }

        public static void do_job(GameObject gobj, Color color1, Color color2, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            JAnimateColor anim = new JAnimateColor(color1, color2);
            do_job(gobj, anim, speed, is_repeated, delay_in_seconds, finish_func, finish_func_param);
        }

        /// <summary>
        /// A speed of zero or less is ignored. Otherwise speed is inverted into a time multiplier,
        /// so speed 2 halves every duration.
        /// </summary>
        public static void do_job(GameObject gobj, JAnimateColor anim, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            bool job_found = m_anim_color_jobs.TryGetValue(gobj, out JAnimateColorJob animJob);
            if(speed <= 0) return;
            speed = 1 / speed;

            if (!job_found)
            {
                animJob = new JAnimateColorJob(gobj, speed, is_repeated, delay_in_seconds, anim, finish_func, finish_func_param);

                m_anim_color_jobs.TryAdd(gobj, animJob);
            }
            else
            {
                animJob.start_delay_in_seconds = delay_in_seconds;
                animJob.start_time = DateTime.UtcNow.AddSeconds(delay_in_seconds);
                // Forces the start color to be recaptured on the next active frame.
                animJob.value_at_t_zero_initialized = false;
                animJob.speed = speed;
                animJob.animation = anim;
                if (anim == null)
                {
                    // A null animation defaults to red at time 1 and blue at time 2.
                    animJob.animation = new JAnimateColor(Color.red, Color.blue);
                }

                animJob.is_repeated = is_repeated;
                animJob.finish_func = finish_func;
                animJob.finish_func_param = finish_func_param;
            }
        }        

        /// <summary>
        /// Removes each job and hides its object; no callback runs and the color stays where it
        /// was.
        /// </summary>
        public static void stop_job_and_set_inactive(params GameObject[] gobj_array)
        {
            foreach (GameObject gobj in gobj_array)
            {
                m_anim_color_jobs.Remove(gobj);
                gobj.SetActive(false);
            }
        }

        public static void stop_job(params GameObject[] gobj_array)
        {
            foreach (GameObject gobj in gobj_array)
            {
                m_anim_color_jobs.Remove(gobj);               
            }
        }

        public static void stop_all_jobs()
        {
            m_anim_color_jobs.Clear();
        }

        /// <summary>
        /// Stores speed as the time multiplier directly, without do_job's inversion.
        /// </summary>
        public static void set_speed(GameObject gobj, float speed)
        {
            if (!m_anim_color_jobs.TryGetValue(gobj, out JAnimateColorJob animJob))
            {
                Debug.Log("color Job for gobj " + gobj.name + " want found");
                return;
            }
            animJob.speed = speed;
        }


        /// <summary>
        /// Works like the alpha version, but the arithmetic is done on Color, one channel at a time
        /// including alpha. Example with red then blue at multiplier 1: t 1.5 is in section 1 with
        /// ratio 0.5, giving (0.5, 0, 0.5, 1).
        /// </summary>
        private static Color get_interpolated_value(DateTime now, DateTime start_time, Color value_at_time_zero, bool is_repeated, List<float> times, List<Color> values, float speed, out bool did_finish, out double t)
        {
            did_finish = false;
            int nTimes = times.Count;
            
            t = (now - start_time).TotalSeconds;
            float max_time = times[nTimes - 1] * speed;
            bool isResetValue = false;
            if (is_repeated)
            {
                // After the first cycle the lead-in segment starts from the last key's color.
                if (t > max_time)
                {
                    isResetValue = true;
                }
                t = t % max_time;
            }
            else
            {
                // A one-shot job ends at the scaled last key time with the last color.
                if (t >= max_time)
                {
                    did_finish = true;                    
                    return values[nTimes - 1];
                }
            }

            int section = get_times_section_index(t, times, speed);

            //shouldn't happend
            if (section > nTimes - 1)
            {
                did_finish = !is_repeated;
                JLogger.Instance.JDebug_Error($"color: section > num_of_times - 1  section={section}  num_of_times-1={nTimes - 1}", null, JLogger.WarningLevel.L3_Important);
                return values[nTimes - 1];
            }
            if (section > 0)
            {
                double num = t - times[section - 1] * speed;
                double denom = speed * (times[section] - times[section - 1]);
                double ratio = num / denom;

                // Color's operators act on each channel; the double ratio is cast to float for
                // them.
                return values[section - 1] + (float)ratio * (values[section] - values[section - 1]);
            }
            else
            {
                //num is time between zero(0) to first time(times[0])  
                double ratio_time = t / (speed * times[0]);
                Color valueCurrent = value_at_time_zero;
                if (isResetValue)
                {
                    valueCurrent = values[nTimes - 1];
                }

                return valueCurrent + (float)ratio_time * (values[0] - valueCurrent);
            }
        }

        
        /// <summary>
        /// Returns the first key whose scaled time exceeds t, or the last index when none does.
        /// </summary>
        private static int get_times_section_index(double t, List<float> times, float speed)
        {
            int nTimes = times.Count;

            for (int i = 0; i < nTimes; i++)
            {
                if (t < times[i] * speed)
                {
                    return i;
                }
            }

            return nTimes - 1;
        }

        /// <summary>
        /// Receives speed already inverted by do_job; a null animation becomes red to blue.
        /// </summary>
        private JAnimateColorJob(GameObject _gobj, float _speed = 1, bool _is_repeated = false, float _delay_in_seconds = 0, JAnimateColor anim = null, Action<object> _finish_func = null, object _finish_func_param = null)
        {
            start_delay_in_seconds = _delay_in_seconds;
            start_time = DateTime.UtcNow.AddSeconds(_delay_in_seconds);
            gobj = _gobj;
            speed = _speed;

            animation = anim;
            if (anim == null)
            {
                animation = new JAnimateColor(Color.red, Color.blue);
            }

            is_repeated = _is_repeated;
            finish_func = _finish_func;
            finish_func_param = _finish_func_param;
        }

    }
}
