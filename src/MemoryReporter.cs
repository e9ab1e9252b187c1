/*
 * Builds memory reports for loaded textures, audio clips and meshes when a key combo is pressed,
 * and shows them as a scrollable on-screen overlay while also writing them to the console. Update
 * watches the combos and calls ToggleReport, which resets the shared totals and StringBuilder,
 * runs one or all Generate methods, and then calls FinalizeReport to publish the text that OnGUI
 * draws. Every Generate method sends each object through ShouldSkip, which keeps the running
 * totals, and then through LogItem. So the totals always cover whatever sections were built since
 * the last reset.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using System.Linq;
using System.Text;

/// <summary>
/// The minSizeInMB field sets the cutoff below which an item is counted but not listed.
/// </summary>
public class MemoryReporter : MonoBehaviour {
    [Header("Settings")]
    public float minSizeInMB = 0.5f;

    /// <summary>
    /// The onScreenReport text is only replaced by FinalizeReport, so OnGUI never shows a
    /// half-built report.
    /// </summary>
    private bool showReport = false;
    private string onScreenReport = "";
    private Vector2 scrollPosition;
    private string currentReportType = "";

    // Track totals for better math and logging
    private StringBuilder sb = new StringBuilder();
    /// <summary>
    /// These counters are shared by all sections, so an "All" report sums textures, audio and
    /// meshes into one total.
    /// </summary>
    private long totalMemory = 0;
    private int hiddenCount = 0;
    private long hiddenMemory = 0;

    void Update() {
        if (Keyboard.current == null) return;

        // T + 0: Textures
        if (CheckCombo(Keyboard.current.tKey, Keyboard.current.digit0Key)) ToggleReport("Textures");
        // S + 0: Sounds (Audio)
        if (CheckCombo(Keyboard.current.sKey, Keyboard.current.digit0Key)) ToggleReport("Audio");
        // M + 0: Meshes
        if (CheckCombo(Keyboard.current.mKey, Keyboard.current.digit0Key)) ToggleReport("Meshes");
        // A + 0: All
        if (CheckCombo(Keyboard.current.aKey, Keyboard.current.digit0Key)) ToggleReport("All");
    }

    /// <summary>
    /// Either key may be held while the other goes down, so T then 0 and 0 then T both work.
    /// Because one side must be wasPressedThisFrame, a held combo fires only once and doesn't
    /// flicker the toggle every frame.
    /// </summary>
    private bool CheckCombo(KeyControl keyA, KeyControl keyB) {
        return (keyA.isPressed && keyB.wasPressedThisFrame) || 
               (keyB.isPressed && keyA.wasPressedThisFrame);
    }

    private void ToggleReport(string type) {
        // Pressing the same combo again hides the report. A different combo while one is open
        // rebuilds the report for the new type.
        if (showReport && currentReportType == type) {
            showReport = false;
            onScreenReport = "";
            return;
        }
        
        showReport = true;
        currentReportType = type;

        // Both branches reset first and finalize last. Without the reset, totals and text from the
        // previous report would pile up.
        if (type == "All") {
            ResetTotals();
            GenerateTextureReport();
            GenerateAudioReport();
            GenerateMeshReport();
            FinalizeReport();
        } else {
            ResetTotals();
            if (type == "Textures") GenerateTextureReport();
            if (type == "Audio") GenerateAudioReport();
            if (type == "Meshes") GenerateMeshReport();
            FinalizeReport();
        }
    }

    void OnGUI() {
        if (!showReport) return;

        // The area is inset 50 px on every side. The scroll position lives in a field so it
        // survives from one OnGUI call to the next.
        GUILayout.BeginArea(new Rect(50, 50, Screen.width - 100, Screen.height - 100), GUI.skin.box);
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        
        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.fontSize = 18;
        style.normal.textColor = Color.white; // White text color
        style.richText = true;
        GUILayout.Label(onScreenReport, style);
        
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    private void ResetTotals() {
        sb = new StringBuilder();
        totalMemory = 0;
        hiddenCount = 0;
        hiddenMemory = 0;
    }

    // --- Helper to find path in Project window ---
    private string GetAssetPath(Object obj) {
        // This always returns an empty string, so the path column of each line is blank.
        return ""; // Path is only available in Editor
    }

    private void StartReportHeader(string title) {
        sb.AppendLine($"<size=25><b>--- {title} REPORT ---</b></size>");
        Debug.Log($"<color=cyan>--- {title} REPORT ---</color>");
    }

    private bool ShouldSkip(string name, long size, long threshold) {
        // Unity built-ins, unnamed objects and hidden shaders are dropped before counting, so they
        // add nothing to the total or the hidden tally.
        if (name.StartsWith("Unity") || name == "" || name.StartsWith("Hidden/")) return true;
        
        totalMemory += size;
        
        // Small items still count toward totalMemory but are only tallied as hidden. The final
        // total therefore includes them, while the listed lines do not.
        if (size < threshold) {
            hiddenCount++;
            hiddenMemory += size;
            return true;
        }
        return false;
    }

    private void LogItem(string name, long bytes, string extraInfo, string path) {
        // Bytes are divided by 1,048,576, so 3,145,728 bytes prints as "3.00 MB".
        float mb = (float)bytes / (1024 * 1024);
        string sizeStr = mb.ToString("F2") + " MB";
        
        sb.AppendLine($"<b>{sizeStr}</b> | {name} | {path}| {extraInfo}");
        Debug.Log($"Size: {sizeStr} | {name} | {path}| {extraInfo}");
    }

    private void FinalizeReport() {
        float totalMB = (float)totalMemory / (1024 * 1024);
        float hiddenMB = (float)hiddenMemory / (1024 * 1024);
        
        sb.AppendLine($"\n...plus {hiddenCount} smaller items: {hiddenMB:F2} MB");
        sb.AppendLine($"<color=yellow>TOTAL ASSET MEMORY: {totalMB:F2} MB</color>");
        
        Debug.Log($"<color=yellow>...plus {hiddenCount} smaller items: {hiddenMB:F2} MB</color>");
        Debug.Log($"<color=red>TOTAL ASSET MEMORY: {totalMB:F2} MB</color>");
        
        onScreenReport = sb.ToString();
    }

    private void GenerateTextureReport() {
        StartReportHeader("TEXTURES");
        
        // Objects are sorted by runtime size, largest first, so the biggest items head each
        // section. The size is queried once for sorting and again in the loop.
        var textures = Resources.FindObjectsOfTypeAll<Texture>().OrderByDescending(o => Profiler.GetRuntimeMemorySizeLong(o)).ToList();
        // With the default 0.5 this is 524,288 bytes.
        long mb_in_bytes = (long)(minSizeInMB * 1024 * 1024);
        foreach (var t in textures) {
            long size = Profiler.GetRuntimeMemorySizeLong(t);
            if (ShouldSkip(t.name, size, mb_in_bytes)) continue;

            
            string extra = $"{t.width}x{t.height}";
            string path = GetAssetPath(t);
            LogItem(t.name, size, extra, path);
        }

        // The terrain audit only writes to the console and adds nothing to the on-screen report.
        AuditTerrain();
    }
    
    private void GenerateAudioReport() {
        StartReportHeader("AUDIO CLIPS");
        var clips = Resources.FindObjectsOfTypeAll<AudioClip>().OrderByDescending(o => Profiler.GetRuntimeMemorySizeLong(o)).ToList();
        long mb_in_bytes = (long)(minSizeInMB * 1024 * 1024);
        foreach (var c in clips) {
            long size = Profiler.GetRuntimeMemorySizeLong(c);
            // Audio uses half the threshold: 262,144 bytes at the default, so smaller clips are
            // still listed.
            if (ShouldSkip(c.name, size, mb_in_bytes/2)) continue;

            // Stereo is shown in red and mono in green.
            string chan = c.channels == 1 ? "<color=green>Mono</color>" : "<color=red>Stereo</color>";
            string extra = $"{chan} | {c.loadType} | {c.frequency}Hz";
            
            string path = GetAssetPath(c);
            LogItem(c.name, size, extra, path);
        }
    }

    private void GenerateMeshReport() {
        StartReportHeader("MESHES");
        var meshes = Resources.FindObjectsOfTypeAll<Mesh>().OrderByDescending(o => Profiler.GetRuntimeMemorySizeLong(o)).ToList();
        long mb_in_bytes = (long)(minSizeInMB * 1024 * 1024);
        foreach (var m in meshes) {
            long size = Profiler.GetRuntimeMemorySizeLong(m);
            if (ShouldSkip(m.name, size, mb_in_bytes)) continue;

            string extra = $"{m.vertexCount} Verts";
            string path = GetAssetPath(m);
            LogItem(m.name, size, extra, path);
        }
    }
    /// <summary>
    /// Logs each terrain detail prototype's texture size and estimates a minimum atlas size from
    /// the widest texture.
    /// </summary>
    private void AuditTerrain() {
        Terrain terrain = Terrain.activeTerrain;
        if (terrain == null) {
            Debug.LogError("No Active Terrain found!");
            return;
        }

        Debug.Log($"<color=cyan>--- TERRAIN AUDIT: {terrain.name} ---</color>");
        
        // 1. Check Grass Detail Textures
        var details = terrain.terrainData.detailPrototypes;
        Debug.Log($"Found {details.Length} Detail Textures (Grass/Flowers).");

        int maxDetailSize = 0;

        for (int i = 0; i < details.Length; i++) {
            DetailPrototype p = details[i];
            Texture2D tex = p.prototypeTexture;

            if (tex != null) {
                // Widths above 256 are flagged red. Only textured slots feed maxDetailSize;
                // mesh-based slots are only named.
                string color = (tex.width > 256) ? "red" : "green"; // Grass usually shouldn't be > 256
                Debug.Log($"Slot {i}: <b>{tex.name}</b> is <color={color}>{tex.width}x{tex.height}</color>");
                if (tex.width > maxDetailSize) maxDetailSize = tex.width;
            } 
            else if (p.usePrototypeMesh) {
                // If 3D plants are used, textures are hidden inside the Mesh
                Debug.Log($"Slot {i}: <b>[3D Mesh]</b> {p.prototype.name} (Check its textures manually!)");
            }
        }

        // 2. Estimate Required Atlas Size
        // Usually, atlas needs to be 2x or 4x larger than the largest helper texture
        Debug.Log($"<color=yellow>Based on inputs, Atlas MUST be at least: {Mathf.ClosestPowerOfTwo(maxDetailSize * 2)} or larger.</color>");
    }
}
