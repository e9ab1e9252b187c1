using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Concurrent;
using Assets.Code;

/// <summary>
/// This is the new downloader which downloades the JSON of the product_info and the assets themselves
/// </summary>
public class DownloadAssets : MonoBehaviour
{
    public static DownloadAssets Instance;
    //====================1000s_of_visual_objects====================

    // Static URL base and folder where files will be saved
    private static string m_assets_folder = null;

    private Queue<(string url, long md5, int retry_attempt)> m_files_to_download = new Queue<(string url, long md5, int retry_attempt)>();
    private int m_max_active_downloads = 5;  // Changed to 5 to download 5 files at once and not more
    private int m_active_downloads = 0;
    private int m_max_retry_attempts = 3;
    private static readonly object m_fileWriteLock = new object();
    private HashSet<string> m_files_already_queues_for_download = new HashSet<string>();
    private DateTime m_last_time_master_data_was_saved = DateTime.UtcNow;

    void Awake()
    {
        Instance = this;
        m_assets_folder = Path.Combine(Application.persistentDataPath, LevelManager.m_webAPI_env.ToString(), "Assets");


        // Ensure the folder exists
        if (!Directory.Exists(m_assets_folder))
        {
            Directory.CreateDirectory(m_assets_folder);
        }
    }

    public void QueueDownload(string file_url, long md5)
    {
        //=== Extract the file name from the URL ===
        string fileName = Path.GetFileName(new Uri(file_url).AbsolutePath);
        

        if (m_files_already_queues_for_download.Contains(fileName))
            return;
        
        m_files_already_queues_for_download.Add(fileName);

        //=== Check if we have downloaded this file, before=== So we wont have to download it again...
        long saved_md5;
        if (GameDataManager.m_game_data.DownloadedAsset_MD5.TryGetValue(fileName, out saved_md5))
        {
            if (saved_md5 == md5)
            {//nothing has changed...
                return;
            }
            else
            {//we'll download the newer one...
                GameDataManager.m_game_data.DownloadedAsset_MD5.Remove(fileName);
            }
        }

        //=== Enqueue the file for download ===
        m_files_to_download.Enqueue((file_url, md5, 0));
        try_download();
    }
    private void try_download()
    {
        if (m_files_to_download.Count == 0)
        {//ALl files in queue have finished downloading....
            
            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

            return;
        }

        //============
        
#if !UNITY_WEBGL || UNITY_EDITOR
        if (m_active_downloads >= m_max_active_downloads)
            return;
#endif

        //===Dequeue the next file and start the download===
        var (fileUrl, md5, retry_attempt) = m_files_to_download.Dequeue();
        StartCoroutine(DownloadFileCoroutine(fileUrl, md5, retry_attempt));
    }
    private IEnumerator DownloadFileCoroutine(string fileUrl, long md5, int retry_attempt)
    {
        m_active_downloads++;  // Track active downloads

        try
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(fileUrl))
            {
                yield return webRequest.SendWebRequest();

                //============
                if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                    webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    StartCoroutine(handle_error_in_download(fileUrl, md5, retry_attempt, webRequest.error));
                    yield break;
                }

                //=== Get the file name from the URL ===
                string fileName = Path.GetFileName(new Uri(fileUrl).AbsolutePath);
                byte[] fileData = webRequest.downloadHandler.data;

                //=== Path to save the file ===
                string savePath = Path.Combine(m_assets_folder, fileName);

                //=== Write the file data to the file "system" ===
                try
                {
                    lock (m_fileWriteLock)
                    {
                        File.WriteAllBytes(savePath, fileData);
                    }
                }
                catch (Exception ex)
                {
                    StartCoroutine(handle_error_in_download(fileUrl, md5, retry_attempt, "Exception while writing file: " + ex.Message));
                    yield break;
                }

                //============
                GameDataManager.m_game_data.DownloadedAsset_MD5[fileName] = md5;
                
                //============
                {
                    //=== SAVE data for next time ===
                    //save ONLY once in 10 seconds...
                    var now = DateTime.UtcNow;
                    if ((now - m_last_time_master_data_was_saved).TotalSeconds > 10)
                        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
                    m_last_time_master_data_was_saved = now;
                }
                
                Debug.Log($"File {fileName} downloaded and saved to: {savePath}");
            }
        }

        finally
        {
            m_active_downloads--;
            try_download();  // Check for next download after completion
        }
    }
    private IEnumerator handle_error_in_download(string fileUrl, long md5, int retry_attempt, string error)
    {
        if (retry_attempt < m_max_retry_attempts)
        {
            JLogger.Instance.JDebug_Error($"Error downloading file: url={fileUrl} error={error} retry_attempt={retry_attempt}", null, JLogger.WarningLevel.L3_Important);
            yield return new WaitForSeconds(2f);  // Wait before retrying
            m_files_to_download.Enqueue((fileUrl, md5, retry_attempt + 1));
            try_download();
            yield break;
        }

        //============
        JLogger.Instance.JDebug_Error($"Error downloading file: url={fileUrl} error={error} max_retry_attempts reached ({retry_attempt})", null, JLogger.WarningLevel.L3_Important);

    }
}
