// File: PlatformSafeStorage.cs
using UnityEngine;
using System;
using System.IO; // Needed for Path, DirectoryInfo
using System.IO.Compression;
using System.Text;

/// <summary>
/// Provides a simple API for file operations (Write, Read, CreateDirectory, Delete)
/// that logs failures instead of crashing where possible.
/// </summary>
public static class PlatformSafeStorage
{
    // --- Configuration ---
    // Set to true to enable detailed logging for debugging save/load issues
    public const bool DEBUG_MODE = false;

    // --- Public API ---

    /// <summary>
    /// Writes text content to a specified file path, creating its directory if needed.
    /// </summary>
    /// <param name="keyOrPath">The full file path.</param>
    /// <param name="content">The string content to write.</param>
    public static void WriteAllText(string keyOrPath, string content)
    {
        try
        {
            // --- Ensure directory exists and write file ---
            string directory = Path.GetDirectoryName(keyOrPath);
            if (!string.IsNullOrEmpty(directory))
            {
               CreateDirectory(directory); // Use our safe CreateDirectory first
            }
            File.WriteAllText(keyOrPath, content);
        }
        catch (Exception e)
        {
            Debug.LogError($"File.WriteAllText FAILED for path: {keyOrPath}. Error: {e.Message}");
            throw; // Re-throw critical error
        }
    }

    /// <summary>
    /// Reads text content from a specified file path.
    /// </summary>
    /// <param name="keyOrPath">The full file path.</param>
    /// <returns>The string content read, or null if the file doesn't exist or an error occurred.</returns>
    public static string ReadAllText(string keyOrPath)
    {
        try
        {
            // --- Check existence, read file ---
            if (File.Exists(keyOrPath))
            {
                string content = File.ReadAllText(keyOrPath);
                return content;
            }
            else
            {
                // File doesn't exist is often normal, don't log as error/warning
                return null; // Return null if file doesn't exist
            }
        }
        catch (Exception e) // Catch other read errors (permissions, IO issues)
        {
            Debug.LogError($"File.ReadAllText FAILED for path: {keyOrPath}. Error: {e.Message}");
            return null; // Return null on error
        }
    }

    /// <summary>
    /// Creates a directory if it doesn't already exist.
    /// </summary>
    /// <param name="path">The directory path to create.</param>
    public static void CreateDirectory(string path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Directory.CreateDirectory FAILED for path: {path}. Error: {e.Message}");
        }
    }

    public static void delete_product_file(int product_id)
    {
#if UNITY_EDITOR
        if (GameDataManager.get_is_testing_with_new_product())
        {
            return;
        }
#endif
        string file_name = GameDataManager.get_data_file_name(JFileDataType.Product, product_id);
        if (string.IsNullOrEmpty(file_name))
            return;
        DeleteFile(file_name);
    }

    public static void delete_product_session_file(int product_id)
    {
#if UNITY_EDITOR
        if (SongSelectionPanel.m_is_product_saved_in_the_past_when_opening_product == false)
        {
            return;
        }

        if (GameDataManager.get_is_testing_with_new_product())
        {
            return;
        }
#endif
        string file_name = GameDataManager.get_data_file_name(JFileDataType.ProductSession, product_id);
        if (string.IsNullOrEmpty(file_name))
            return;
        DeleteFile(file_name);
    }

    private static void DeleteFile(string file_name)
    {
        try
        {
            // --- Delete file; a missing file is not an error ---
            if (File.Exists(file_name))
            {
                File.Delete(file_name);
            }
        }
        catch (Exception e) // Catch other deletion errors (permissions, IO issues)
        {
            Debug.LogError($"File.Delete FAILED for path: {file_name}. Error: {e.Message}");
        }
    }
}

/// <summary>
/// WebGL-Specific implementations for PlatformSafeStorage.
/// Uses PlayerPrefs with GZip compression and Base64 encoding to store text content.
/// Compression is applied only if content exceeds a threshold.
/// </summary>
public static class PlatformSafeStorage_WebGL
{
    // --- Configuration ---
    private const int COMPRESSION_THRESHOLD = 1024; // Apply compression if string length exceeds this (e.g., 1KB)
    private const string GZIP_BASE64_PREFIX = "gzip_b64:"; // Prefix to identify compressed data

    // --- Compression Helper Methods ---
    private static string CompressStringToBase64(string text)
    {
        if (text == null) return null;
        byte[] inputBytes = Encoding.UTF8.GetBytes(text);
        using (MemoryStream ms = new MemoryStream())
        {
            // Leave open is true to avoid closing ms prematurely
            using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress, true))
            {
                gs.Write(inputBytes, 0, inputBytes.Length);
            }
            return Convert.ToBase64String(ms.ToArray());
        }
    }

    private static string DecompressStringFromBase64(string base64CompressedString)
    {
        if (base64CompressedString == null) return null;
        byte[] compressedBytes = Convert.FromBase64String(base64CompressedString);
        using (MemoryStream ms = new MemoryStream(compressedBytes))
        using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress))
        using (StreamReader sr = new StreamReader(gs, Encoding.UTF8))
        {
            return sr.ReadToEnd();
        }
    }
    // --- End Compression Helper Methods ---

    // --- WebGL Implementations (Using PlayerPrefs & Compression) ---
    internal static void WriteAllText_WebGL(string key, string content, bool enableDebugLogging)
    {
        try
        {
            string dataToStore = content;
            if (!string.IsNullOrEmpty(content) && content.Length > COMPRESSION_THRESHOLD)
            {
                if (enableDebugLogging) Debug.Log($"<color=purple>Compressing data for key:</color> {key} (Original size: {content.Length})");
                string base64String = CompressStringToBase64(content);
                dataToStore = GZIP_BASE64_PREFIX + base64String; // Prepend prefix
                if (enableDebugLogging) Debug.Log($"   Compressed+Base64 size: {dataToStore.Length}");
            }

            PlayerPrefs.SetString(key, dataToStore);
            PlayerPrefs.Save(); // CRUCIAL: Ensure data is written to persistent storage

            if (enableDebugLogging) Debug.Log($"<color=orange>Saved to PlayerPrefs:</color> Key: {key}, Saved Size: {dataToStore?.Length ?? 0}");
        }
        catch (PlayerPrefsException pe)
        {
            // This can happen if storage is full or write permissions are denied
            Debug.LogError($"PlayerPrefs.SetString FAILED for key: {key}. Error: {pe.Message}");
            if (pe.Message.Contains("Could not store preference value") && content?.Length > COMPRESSION_THRESHOLD)
            {
                string finalSize = "Unknown (Compression failed?)";
                try
                {
                    finalSize = (GZIP_BASE64_PREFIX + CompressStringToBase64(content)).Length.ToString();
                }
                catch
                {
                }
                Debug.LogError($"   >>> Data might STILL be too large even after compression! Final Base64 Size: {finalSize}");
            }
        }
        catch (Exception e)
        {
            // Catch potential compression errors too
            Debug.LogError($"Failed to write key '{key}'. Error: {e.Message}");
        }
    }

    internal static string ReadAllText_WebGL(string key, bool enableDebugLogging)
    {
        try
        {
            if (!PlayerPrefs.HasKey(key))
            {
                if (enableDebugLogging) Debug.Log($"<color=yellow>PlayerPrefs key not found:</color> {key}");
                return null; // Key doesn't exist
            }

            string storedData = PlayerPrefs.GetString(key);

            // Check if data has the expected compression prefix
            if (!string.IsNullOrEmpty(storedData) && storedData.StartsWith(GZIP_BASE64_PREFIX))
            {
                if (enableDebugLogging) Debug.Log($"<color=teal>Decompressing data for key:</color> {key} (Stored size: {storedData.Length})");
                string base64String = storedData.Substring(GZIP_BASE64_PREFIX.Length);
                string decompressedString = DecompressStringFromBase64(base64String);
                if (enableDebugLogging) Debug.Log($"   Decompressed size: {decompressedString?.Length ?? 0}");
                return decompressedString;
            }
            else
            {
                // Data is not compressed (likely saved before compression was added, or below threshold)
                if (enableDebugLogging) Debug.Log($"<color=green>Loaded from PlayerPrefs (uncompressed):</color> Key: {key}, Size: {storedData?.Length ?? 0}");
                return storedData; // Return raw stored data
            }
        }
        catch (PlayerPrefsException pe)
        {
            Debug.LogError($"PlayerPrefs.GetString FAILED for key: {key}. Error: {pe.Message}");
            return null;
        }
        catch (Exception e)
        {
            // Catch Base64 conversion or GZip decompression errors
            Debug.LogError($"Failed to read/decompress key '{key}'. Data might be corrupted. Error: {e.Message}");
            return null;
        }
    }

    internal static void DeleteKey_WebGL(string key, bool enableDebugLogging)
    {
        try
        {
            if (PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.DeleteKey(key);
                PlayerPrefs.Save(); // Persist the deletion
                 if (enableDebugLogging) Debug.Log($"<color=red>Deleted PlayerPrefs key:</color> {key}");
            }
             else if (enableDebugLogging)
             {
                 Debug.Log($"<color=yellow>PlayerPrefs key not found for deletion:</color> {key}");
             }
        }
        catch (Exception e) // Catch unexpected errors
        {
            Debug.LogError($"Error during PlayerPrefs deletion for key: {key}. Error: {e.Message}");
        }
    }
}
