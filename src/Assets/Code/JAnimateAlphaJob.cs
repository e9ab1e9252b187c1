/*
 * Runs alpha animations on GameObjects, keeping at most one job per object in a static dictionary.
 * do_job creates a job or reconfigures the existing one. update_objects_alpha_values is called
 * each frame: it evaluates each job's key curve at the current time and writes the alpha through
 * JUtilities. At its first active frame a job captures the object's current alpha and interpolates
 * from it to the first key, then linearly between keys. A finished one-shot job hides the object
 * if its final alpha is 0, runs its callback and is removed.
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
    public class JAnimateAlphaJob
    {
        /// <summary>
        /// Keyed by GameObject, so calling do_job again for the same object retimes the existing
        /// job instead of adding a second one.
        /// </summary>
        static Dictionary<GameObject, JAnimateAlphaJob> m_anim_alpha_jobs = new Dictionary<GameObject, JAnimateAlphaJob>();

        private GameObject gobj;
        private DateTime start_time;
        private JAnimateAlpha animation;

        /// <summary>
        /// float.MinValue marks a start alpha that has not been captured yet; do_job resets it to
        /// that value on every restart.
        /// </summary>
        public float value_at_t_zero = float.MinValue;
        private float start_delay_in_seconds;
        /// <summary>
        /// Holds a multiplier on key times, the inverse of the speed passed to do_job, so 0.5 makes
        /// the animation twice as fast.
        /// </summary>
        private float speed = 1;
        private bool is_repeated;
        private Action<object> finish_func;
        private object finish_func_param;

        /// <summary>
        /// Must be called each frame with the current UTC time. The loop runs over a copy of the
        /// jobs, so a finish callback may start or stop jobs; finished jobs are removed after it.
        /// </summary>
        public static void update_objects_alpha_values(DateTime UtcNow)
        {
            HashSet<GameObject> finished_jobs_objects = new HashSet<GameObject>();

            foreach (JAnimateAlphaJob job in new List<JAnimateAlphaJob>(m_anim_alpha_jobs.Values))
            {
                // Skips a job that a callback earlier in this pass stopped, or stopped and
                // replaced with a new job object.
                if (!m_anim_alpha_jobs.TryGetValue(job.gobj, out JAnimateAlphaJob current_job) || current_job != job)
                {
                    continue;
                }

                // A destroyed object has nothing left to animate; its job is dropped.
                if (job.gobj == null)
                {
                    finished_jobs_objects.Add(job.gobj);
                    continue;
                }

                // Still inside its start delay.
                if (job.start_time > UtcNow)
                {
                    continue;
                }

                // Captures the start alpha and activates the object on the first frame after the
                // delay, so a hidden object can fade in.
                if (job.value_at_t_zero == float.MinValue)
                {
                    job.value_at_t_zero = JUtilities.get_object_alpha(job.gobj);
                    if (!job.gobj.activeSelf)
                    {
                        job.gobj.SetActive(true);
                    }
                }

                // While a parent is inactive the job waits, but start_time is fixed, so the
                // animation can already be past its end when the parent becomes active.
                if (!job.gobj.activeInHierarchy)
                {
                    continue;
                }

                bool did_finish;
                double t;
                float value = get_interpolated_value(UtcNow, job.start_time, job.value_at_t_zero, job.is_repeated, job.animation.times, job.animation.values, job.speed, out did_finish, out t);

                JUtilities.set_object_alpha(job.gobj, value);

                if (did_finish)
                {
                    // Only an exact final alpha of 0 hides the object.
                    if (value == 0) job.gobj.SetActive(false);
                    if (job.finish_func != null)
                    {
                        try
                        {
                            job.finish_func.Invoke(job.finish_func_param);
                        }
                        catch (Exception ex)
                        {
                            JLogger.Instance.JDebug_Error("Exception in alpha animation callback ex=" + ex, null, JLogger.WarningLevel.L3_Important);
                        }
                    }
                    // A callback that restarts this object's job resets its start alpha; that job is kept.
                    if (job.value_at_t_zero != float.MinValue)
                    {
                        finished_jobs_objects.Add(job.gobj);
                    }
                }
            }

            foreach (GameObject gobj in finished_jobs_objects)
            {
                m_anim_alpha_jobs.Remove(gobj);
            }
        }

        //alpha jobs
        public static void do_job(GameObject gobj, float alpha, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            JAnimateAlpha anim = new JAnimateAlpha(alpha);
            do_job(gobj, anim, speed, is_repeated, delay_in_seconds, finish_func, finish_func_param);
        }

        /// <summary>
        /// Two-key job: to alpha1 by one second and to alpha2 by two seconds at speed 1.
        /// </summary>
        public static void do_job(GameObject gobj, float alpha1, float alpha2, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            JAnimateAlpha anim = new JAnimateAlpha(alpha1, alpha2);
            do_job(gobj, anim, speed, is_repeated, delay_in_seconds, finish_func, finish_func_param);
        }



        public static void do_job(GameObject gobj, JAnimateAlpha.JAnimEnum anim_mode = JAnimateAlpha.JAnimEnum.Blink, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            JAnimateAlpha anim = JAnimateAlpha.get_animation(anim_mode);
            do_job(gobj, anim, speed, is_repeated, delay_in_seconds, finish_func, finish_func_param);
        }

        /// <summary>
        /// A speed of zero or less is ignored: no job is created and an existing one keeps running
        /// unchanged.
        /// </summary>
        public static void do_job(GameObject gobj, JAnimateAlpha anim = null, float speed = 1, bool is_repeated = false, float delay_in_seconds = 0, Action<object> finish_func = null, object finish_func_param = null)
        {
            bool job_found = m_anim_alpha_jobs.TryGetValue(gobj, out JAnimateAlphaJob animJob);

            if (speed <= 0) return;

            // Example: speed 2 gives multiplier 0.5, so BLINK's last key at time 2 ends after one
            // second.
            speed = 1 / speed;

            if (!job_found)
            {
                animJob = new JAnimateAlphaJob(gobj, speed, is_repeated, delay_in_seconds, anim, finish_func, finish_func_param);
                m_anim_alpha_jobs.TryAdd(gobj, animJob);
            }
            else
            {
                // Restarting reuses the job. It sets a new start time, clears the captured alpha
                // so it is recaptured, and replaces the callback and its parameter.
                animJob.start_delay_in_seconds = delay_in_seconds;
                animJob.start_time = DateTime.UtcNow.AddSeconds(delay_in_seconds);
                animJob.value_at_t_zero = float.MinValue;
                animJob.speed = speed;
                animJob.animation = anim;
                if (anim == null)
                {
                    animJob.animation = JAnimateAlpha.BLINK;
                }

                animJob.is_repeated = is_repeated;
                animJob.finish_func = finish_func;
                animJob.finish_func_param = finish_func_param;
            }
        }

        /// <summary>
        /// Removes the job without touching alpha or active state and without running the callback.
        /// </summary>
        public static void stop_job(GameObject gobj)
        {
            m_anim_alpha_jobs.Remove(gobj);
        }

        public static void stop_all_jobs()
        {
            m_anim_alpha_jobs.Clear();
        }

        /// <summary>
        /// Stores speed as given, as the time multiplier itself, without the 1/speed inversion that
        /// do_job applies; here 2 doubles the durations.
        /// </summary>
        public static void set_speed(GameObject gobj, float speed)
        {
            if(!m_anim_alpha_jobs.TryGetValue(gobj, out JAnimateAlphaJob animJob))
            {
                Debug.Log("alpha Job for gobj " + gobj.name + " want found");
                return;
            }            
            animJob.speed = speed;
        }


        /// <summary>
        /// Elapsed seconds t are measured against key times scaled by speed. Before the first key
        /// the value runs from the captured start alpha; after it, it runs linearly between
        /// neighbouring keys. Example with BLINK, multiplier 1 and start alpha 0: at t 0.5 the
        /// value is 0.5; at t 1.5 it is 1 + 0.5 × (0.4 − 1) = 0.7; at t 2 the job finishes at 0.4.
        /// </summary>
        private static float get_interpolated_value(DateTime now, DateTime start_time, float value_at_time_zero, bool is_repeated, List<float> times, List<float> values, float speed, out bool did_finish, out double t)
        {
            did_finish = false;
            int nTimes = times.Count;

            t = (now - start_time).TotalSeconds;
            float max_time = times[nTimes - 1]* speed;
            bool isResetValue = false;
            if (is_repeated)
            {
                // After the first cycle the segment before the first key starts from the last
                // key's value instead of the captured alpha, so repeats continue smoothly.
                if(t > max_time)
                {
                    isResetValue = true;
                }

                t = t % max_time;
            }
            else
            {
                // A one-shot job ends at the scaled last key time and snaps to the last value.
                if(t >= max_time)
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
                JLogger.Instance.JDebug_Error($"alpha: section > num_of_times - 1  section={section}  num_of_times-1={nTimes - 1}", null, JLogger.WarningLevel.L3_Important);
                return values[nTimes - 1];
            }


            if (section > 0)
            {
                // Interpolates within the section ending at key section. Example: keys 1 and 2
                // with multiplier 0.5 and t 0.75 give num 0.25 and denom 0.5, so ratio 0.5.
                double num = t - times[section - 1] * speed;
                double denom = speed * (times[section] - times[section - 1]);
                double ratio = num / denom;

                return (float)(values[section - 1] + ratio * (values[section] - values[section - 1]));
            }
            else
            {
                //num is time between zero(0) to first time(times[0])  
                double ratio_time = t / (speed * times[0]);
                float valueCurrent = value_at_time_zero;
                if (isResetValue)
                {
                    valueCurrent = values[nTimes - 1];
                }
                return (float)(valueCurrent + ratio_time * (values[0] - valueCurrent));
            }
        }

        /// <summary>
        /// Returns the first key whose scaled time is greater than t, or the last index when none
        /// is, so the result is never above nTimes − 1.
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
        /// Receives speed already inverted by do_job; a null animation becomes BLINK.
        /// </summary>
        private JAnimateAlphaJob(GameObject _gobj, float _speed = 1, bool _is_repeated = false, float _delay_in_seconds = 0, JAnimateAlpha anim = null, Action<object> _finish_func = null, object _finish_func_param = null)
        {
            start_delay_in_seconds = _delay_in_seconds;
            start_time = DateTime.UtcNow.AddSeconds(_delay_in_seconds);
            gobj = _gobj;
            speed = _speed;                       
            animation = anim;
            if(anim == null)
            {
                animation = JAnimateAlpha.BLINK;
            }            
            is_repeated = _is_repeated;
            finish_func = _finish_func;
            finish_func_param = _finish_func_param;
        }
    }
}
