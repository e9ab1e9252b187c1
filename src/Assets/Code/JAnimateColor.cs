/*
 * Holds key times and colors for a color animation that JAnimateColorJob interpolates. The colors
 * and times are kept as parallel lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code
{
    public class JAnimateColor
    {
        public List<float> times;
        
        public List<Color> values;

        /// <summary>
        /// Key i gets time i + 1; three colors give keys at times 1, 2 and 3.
        /// </summary>
        public JAnimateColor(params Color[] color_array)
        {
            times = new List<float>(color_array.Length);
            for (int i = 1; i <= color_array.Length; i++)
            {
                times.Add(i);
            }

            values = new List<Color>(color_array.Length);
            for (int i = 0; i < color_array.Length; i++)
            {
                values.Add(color_array[i]);
            }
        }

        public JAnimateColor(float t1, Color color1, float t2, Color color2)
        {
            times = new List<float>(2);
            times.Add(t1);
            times.Add(t2);

            values = new List<Color>(2);
            values.Add(color1);
            values.Add(color2);
        }

        /// <summary>
        /// The lists are stored as given, without copying.
        /// </summary>
        public JAnimateColor(List<float> _times, List<Color> _values)
        {
            times = _times;
            values = _values;
        }

    }
}
