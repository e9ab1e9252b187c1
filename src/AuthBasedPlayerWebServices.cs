/*
 * Sends and fetches the signed-in player's level progress as JSON over HTTP, from one instance
 * that survives scene loads. Each public method first asks AuthManager.Instance whether the
 * session is usable. If it is not, the callback gets false or null at once and no request is made.
 * Otherwise a coroutine builds the request, lets AuthManager add the bearer header, waits for the
 * response and reports through the callback. Saving uses POST and reading uses GET on the same
 * path, and PlayerProgressItem is the shape the read result is parsed into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class AuthBasedPlayerWebServices : MonoBehaviour
{
    /// <summary>
    /// The endpoint path is appended to this value directly, with no separator added.
    /// </summary>
    [SerializeField] private string apiUrl = "https://auth.musicapp.example/api";
    
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static AuthBasedPlayerWebServices Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps this object, and so its running request coroutines, alive across scene
            // changes.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SaveProgress(string levelId, int score, int stars, Action<bool> callback = null)
    {
        // IsAuthenticated also returns false, and starts a token refresh, when the token expires
        // within five minutes; the save is then reported as failed and is not retried here.
        if (!AuthManager.Instance.IsAuthenticated())
        {
            Debug.LogWarning("Cannot save progress: User not authenticated");
            callback?.Invoke(false);
            return;
        }

        StartCoroutine(SaveProgressCoroutine(levelId, score, stars, callback));
    }

    private IEnumerator SaveProgressCoroutine(string levelId, int score, int stars, Action<bool> callback)
    {
        // Property names become the JSON keys. Example: stars 3 gives "Completed", while stars 0
        // or a negative value gives "InProgress"; the date is UTC in round-trip ISO 8601 form.
        var progressData = new
        {
            levelId = levelId,
            score = score,
            stars = stars,
            completionStatus = stars > 0 ? "Completed" : "InProgress",
            lastPlayedDate = DateTime.UtcNow.ToString("o")
        };

        string jsonData = JsonConvert.SerializeObject(progressData);
        
        using (UnityWebRequest www = new UnityWebRequest(apiUrl + "/player/progress", "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            // A request built with the constructor has no handlers, so the body and a response
            // buffer are attached by hand.
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            
            // Add authorization header
            AuthManager.Instance.AddAuthHeader(www);
            
            yield return www.SendWebRequest();
            
            // Connection errors and HTTP error status codes both count as failure.
            bool success = www.result == UnityWebRequest.Result.Success;
            if (!success)
            {
                Debug.LogError("Failed to save progress: " + www.error);
            }
            
            callback?.Invoke(success);
        }
    }

    public void GetProgress(Action<List<PlayerProgressItem>> callback)
    {
        if (!AuthManager.Instance.IsAuthenticated())
        {
            Debug.LogWarning("Cannot get progress: User not authenticated");
            // Null means either no usable session or a failed request; callers can't tell the two
            // apart.
            callback?.Invoke(null);
            return;
        }

        StartCoroutine(GetProgressCoroutine(callback));
    }

    private IEnumerator GetProgressCoroutine(Action<List<PlayerProgressItem>> callback)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(apiUrl + "/player/progress"))
        {
            // Add authorization header
            AuthManager.Instance.AddAuthHeader(www);
            
            yield return www.SendWebRequest();
            
            if (www.result == UnityWebRequest.Result.Success)
            {
                // lastPlayedDate strings are parsed into DateTime by the JSON library.
                var progress = JsonConvert.DeserializeObject<List<PlayerProgressItem>>(www.downloadHandler.text);
                callback?.Invoke(progress);
            }
            else
            {
                Debug.LogError("Failed to get progress: " + www.error);
                callback?.Invoke(null);
            }
        }
    }
}

/// <summary>
/// Field names match the JSON keys written by SaveProgressCoroutine.
/// </summary>
[Serializable]
public class PlayerProgressItem
{
    public string levelId;
    public int score;
    public int stars;
    public string completionStatus;
    public DateTime lastPlayedDate;
}
