using UnityEngine;
using System;

/// <summary>
/// Helper script to ensure MIDI plugin is properly loaded at runtime
/// </summary>
public class EnsureMidiLoaded : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("Ensuring MIDI plugin is loaded...");
        
        // The outer catch only logs, so a reflection failure never escapes Awake.
        try
        {
            // Try to get the MIDI plugin type
            Type midiPluginType = null;
            
            // Try to find the type by iterating through loaded assemblies
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // This catch is per assembly, so one assembly that throws does not stop the search
                // of the rest.
                try
                {
                    // The names are tried in this order, and the first assembly that yields any of
                    // them ends the loop.
                    midiPluginType = assembly.GetType("jp.kshoji.unity.midi.win32.MidiPlugin");
                    if (midiPluginType == null)
                    {
                        midiPluginType = assembly.GetType("jp.kshoji.unity.midi.MidiPlugin");
                    }
                    if (midiPluginType == null)
                    {
                        midiPluginType = assembly.GetType("jp.kshoji.midi.MidiPlugin");
                    }
                    
                    if (midiPluginType != null)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Ignore exceptions when searching assemblies
                }
            }
            
            if (midiPluginType != null)
            {
                // Use reflection to get the Instance property
                var instanceProperty = midiPluginType.GetProperty("Instance", 
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                
                if (instanceProperty != null)
                {
                    // Instance is static, so GetValue takes a null target.
                    var instance = instanceProperty.GetValue(null);
                    Debug.Log("Successfully accessed MidiPlugin.Instance: " + (instance != null));
                    
                    // Try to manually call Start on the MidiPlugin instance
                    var startMethod = midiPluginType.GetMethod("Start");
                    // Start is invoked only when both the public method and a non-null instance
                    // were found. It takes no arguments.
                    if (startMethod != null && instance != null)
                    {
                        startMethod.Invoke(instance, null);
                        Debug.Log("Called MidiPlugin.Instance.Start()");
                    }
                }
                else
                {
                    Debug.LogWarning("Could not find Instance property on MidiPlugin");
                }
            }
            else
            {
                Debug.LogWarning("Could not find MidiPlugin type in any loaded assembly");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error ensuring MIDI plugin is loaded: " + ex.Message);
        }
    }
}
