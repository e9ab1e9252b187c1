/*
 * Appends one numbered line, stamped with local time, to a file under
 * Application.persistentDataPath. The file is opened and closed on each call, and write failures
 * are reported to the Unity console instead of being thrown.
 */
using System;
using System.IO;
using UnityEngine;

namespace Assets.Code
{
    public static class JFileLogger
    {
        static int lineCounter = 0;

        public static void write_to_log_file(string text, string filename = "Jlog.text")
        {
            // The count lives only in memory, so numbering restarts at 1 with each run while the
            // file keeps growing; it also advances when a write fails.
            lineCounter++;
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string line = $"{lineCounter}. [{timestamp}] {text}";
            string path = Path.Combine(Application.persistentDataPath, filename);
            try
            {
                using (StreamWriter writer = new StreamWriter(path, append: true))
                {
                    writer.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to write to log file: " + ex.Message);
            }
        }
    }
}
