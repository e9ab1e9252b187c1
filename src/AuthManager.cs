/*
 * Signs the user in with the OAuth 2.0 authorization-code flow using PKCE, keeps the tokens and
 * player id, and hands them to other components. SignIn stores a random verifier and state, then
 * opens the browser. The redirect returns as a deep link that OnDeepLinkActivated checks against
 * that state. ExchangeCodeForTokens then trades the code and verifier for tokens, fetches user
 * info and saves everything to PlayerPrefs. Awake reloads saved tokens, and IsAuthenticated and
 * LoadTokens start RefreshAuthToken when the token is within five minutes of expiry; outcomes go
 * out through the two events.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class AuthManager : MonoBehaviour
{
    [SerializeField] private string authServerUrl = "https://auth.musicapp.example";
    [SerializeField] private string apiUrl = "https://auth.musicapp.example/api";
    [SerializeField] private string clientId = "YOUR_CLIENT_ID";
    [SerializeField] private string redirectUri = "pianopatrol://auth";
    
    private string accessToken;
    private string refreshToken;
    /// <summary>
    /// UTC. It stays at default(DateTime) when unknown, which the expiry checks treat as expired.
    /// </summary>
    private DateTime tokenExpiry;
    private string lPlayerId;
    /// <summary>
    /// Set true only after a token exchange, a refresh, or a load of unexpired saved tokens.
    /// </summary>
    private bool isAuthenticated = false;
    /// <summary>
    /// Keeps a second refresh from starting while one is waiting on the server.
    /// </summary>
    private bool isRefreshing = false;
    /// <summary>
    /// Kept from SignIn until the token exchange; a new SignIn replaces it.
    /// </summary>
    private string codeVerifier;
    /// <summary>
    /// Cleared after one matching redirect, so the same redirect arriving again is rejected.
    /// </summary>
    private string authState;
    
    public static AuthManager Instance { get; private set; }
    
    // Events
    public event Action<bool> OnAuthenticationComplete;
    /// <summary>
    /// Both events can fire during Awake, before components that subscribe in Start are attached;
    /// AuthUI also reads IsAuthenticated in Start to cover that case.
    /// </summary>
    public event Action<string> OnAuthenticationError;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // On mobile, we get deep links directly
            Application.deepLinkActivated += OnDeepLinkActivated;
            
            // Check for a deep link (will be null if not using a deep link)
            if (!string.IsNullOrEmpty(Application.absoluteURL))
            {
                // Handles the link the app was launched with. The exchange it starts runs as a
                // coroutine, so it finishes after LoadTokens below.
                OnDeepLinkActivated(Application.absoluteURL);
            }
            
            LoadTokens();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public bool IsAuthenticated()
    {
        if (!isAuthenticated || string.IsNullOrEmpty(accessToken))
            return false;
            
        // Check if token is about to expire (within 5 minutes)
        if (DateTime.UtcNow.AddMinutes(5) >= tokenExpiry)
        {
            StartCoroutine(RefreshAuthToken());
            return false;
        }
        
        return true;
    }
    
    public string GetLPlayerId()
    {
        return lPlayerId;
    }

    public void SignIn()
    {
        // Generate PKCE code verifier
        codeVerifier = GenerateCodeVerifier();
        var codeChallenge = GenerateCodeChallenge(codeVerifier);
        
        // Add a unique state parameter for security
        string state = Guid.NewGuid().ToString("N");
        // Stored before the browser opens so the redirect can be matched against it.
        authState = state;
        
        // Redirect to auth server
        string signInUrl =
            $"{authServerUrl}/connect/authorize?" +
            $"client_id={clientId}&" +
            $"redirect_uri={Uri.EscapeDataString(redirectUri)}&" +
            "response_type=code&" +
            "scope=openid profile offline_access pianopatrolapi&" +
            $"state={state}&" +
            $"code_challenge={codeChallenge}&" +
            "code_challenge_method=S256";
            
        Debug.Log("Signin. Call=" + signInUrl);
            
        // Open the URL in a browser
        Application.OpenURL(signInUrl);
    }
    
    public void SignOut()
    {
        isAuthenticated = false;
        accessToken = null;
        refreshToken = null;
        lPlayerId = null;
        
        PlayerPrefs.DeleteKey("access_token");
        PlayerPrefs.DeleteKey("refresh_token");
        PlayerPrefs.DeleteKey("token_expiry");
        PlayerPrefs.DeleteKey("lplayer_id");
        PlayerPrefs.Save();
        
        OnAuthenticationComplete?.Invoke(false);
    }

    private void OnDeepLinkActivated(string url)
    {
        // Only the part before '?' is logged, so the code and state in the query are kept out of
        // the log.
        Debug.Log("Deep link activated: " + url?.Split('?')[0]);
        
        // Parse the URI to extract the code
        Uri uri = new Uri(url);
        
        if (uri.Scheme != "pianopatrol" || uri.Host != "auth")
        {
            OnAuthenticationError?.Invoke("Invalid deep link format");
            return;
        }
        
        // Extract query parameters
        string query = uri.Query;
        if (string.IsNullOrEmpty(query))
        {
            OnAuthenticationError?.Invoke("No query parameters in redirect");
            return;
        }
        
        // Parse the query string manually for .NET Standard 2.1 compatibility
        Dictionary<string, string> queryParams = new Dictionary<string, string>();
        
        // Remove the leading '?' if present
        if (query.StartsWith("?"))
            query = query.Substring(1);
            
        // A parameter with no '=', or with more than one, is skipped; a repeated key keeps its
        // last value.
        foreach (string param in query.Split('&'))
        {
            string[] keyValue = param.Split('=');
            if (keyValue.Length == 2)
            {
                queryParams[keyValue[0]] = Uri.UnescapeDataString(keyValue[1]);
            }
        }
        
        // Check for error
        if (queryParams.ContainsKey("error"))
        {
            string error = queryParams["error"];
            string errorDescription = queryParams.ContainsKey("error_description") 
                ? queryParams["error_description"] 
                : "Unknown error";
                
            OnAuthenticationError?.Invoke($"{error}: {errorDescription}");
            return;
        }
        
        // Check if we have an authorization code
        if (!queryParams.ContainsKey("code"))
        {
            OnAuthenticationError?.Invoke("No authorization code received");
            return;
        }
        
        // Make sure the redirect belongs to the sign-in started by this app
        string returnedState;
        // Rejected when no sign-in is pending, when state is missing, or when it differs from the
        // stored one.
        if (string.IsNullOrEmpty(authState) ||
            !queryParams.TryGetValue("state", out returnedState) ||
            returnedState != authState)
        {
            OnAuthenticationError?.Invoke("Invalid state parameter in redirect");
            return;
        }
        authState = null;
        
        // Exchange code for tokens
        string code = queryParams["code"];
        StartCoroutine(ExchangeCodeForTokens(code));
    }

    private IEnumerator ExchangeCodeForTokens(string code)
    {
        // Sent form-encoded to the token endpoint.
        WWWForm form = new WWWForm();
        form.AddField("client_id", clientId);
        // Note: For mobile/desktop apps using PKCE, client_secret is not needed
        form.AddField("grant_type", "authorization_code");
        form.AddField("code", code);
        // Must equal the redirect_uri sent in SignIn, which reads the same field.
        form.AddField("redirect_uri", redirectUri);
        form.AddField("code_verifier", codeVerifier); // Required for PKCE

        using (UnityWebRequest www = UnityWebRequest.Post($"{authServerUrl}/connect/token", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Token exchange failed: " + www.error);
                OnAuthenticationError?.Invoke("Failed to exchange code: " + www.error);
                yield break;
            }

            // Process token response
            var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(www.downloadHandler.text);
            accessToken = tokenResponse.access_token;
            refreshToken = tokenResponse.refresh_token;
            // Example: expires_in 3600 sets the expiry one hour after the response arrives.
            tokenExpiry = DateTime.UtcNow.AddSeconds(tokenResponse.expires_in);
            
            // Get user info including lplayer_id
            yield return StartCoroutine(GetUserInfo());
            
            SaveTokens();
            // Set only after user info and saving, so IsAuthenticated stays false until then.
            isAuthenticated = true;
            
            OnAuthenticationComplete?.Invoke(true);
        }
    }

    private IEnumerator RefreshAuthToken()
    {
        if (isRefreshing)
            yield break;

        if (string.IsNullOrEmpty(refreshToken))
        {
            isAuthenticated = false;
            OnAuthenticationComplete?.Invoke(false);
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("client_id", clientId);
        form.AddField("grant_type", "refresh_token");
        form.AddField("refresh_token", refreshToken);

        using (UnityWebRequest www = UnityWebRequest.Post($"{authServerUrl}/connect/token", form))
        {
            // The flag covers only the wait and is cleared before the result is checked, so a
            // failed refresh also releases it.
            isRefreshing = true;
            yield return www.SendWebRequest();
            isRefreshing = false;

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Token refresh failed: " + www.error);
                isAuthenticated = false;
                OnAuthenticationComplete?.Invoke(false);
                yield break;
            }

            var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(www.downloadHandler.text);
            accessToken = tokenResponse.access_token;
            // The server may leave out a new refresh token, in which case the old one is kept.
            refreshToken = tokenResponse.refresh_token ?? refreshToken;
            tokenExpiry = DateTime.UtcNow.AddSeconds(tokenResponse.expires_in);
            
            SaveTokens();
            isAuthenticated = true;
        }
    }
    
    private IEnumerator GetUserInfo()
    {
        using (UnityWebRequest www = UnityWebRequest.Get(apiUrl + "/user/info"))
        {
            // The header is set directly because isAuthenticated is still false here, so
            // AddAuthHeader would add nothing.
            www.SetRequestHeader("Authorization", "Bearer " + accessToken);
            yield return www.SendWebRequest();
            
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to get user info: " + www.error);
                yield break;
            }
            
            var userInfo = JsonConvert.DeserializeObject<UserInfoResponse>(www.downloadHandler.text);
            lPlayerId = userInfo.lPlayerId;
            
            // Save lplayer_id to PlayerPrefs
            PlayerPrefs.SetString("lplayer_id", lPlayerId);
            PlayerPrefs.Save();
        }
    }

    public void AddAuthHeader(UnityWebRequest request)
    {
        // When no usable session exists, the request goes out without an Authorization header.
        if (IsAuthenticated())
        {
            request.SetRequestHeader("Authorization", "Bearer " + accessToken);
        }
    }
    
    // PKCE helper methods
    private string GenerateCodeVerifier()
    {
        // 32 bytes give 44 Base64 characters with one '=', so 43 remain after padding is removed;
        // PKCE allows 43 to 128.
        byte[] randomBytes = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(randomBytes);
        }
        // Base64url form: '+' and '/' are swapped for URL-safe characters and padding is dropped.
        return Convert.ToBase64String(randomBytes)
            .Replace('+', '-')
            .Replace('/', '_')
            .Replace("=", "");
    }
    
    private string GenerateCodeChallenge(string verifier)
    {
        using (var sha256 = SHA256.Create())
        {
            // The SHA-256 of the verifier text is 32 bytes, which encodes to 43 characters for the
            // S256 method.
            byte[] challengeBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(verifier));
            return Convert.ToBase64String(challengeBytes)
                .Replace('+', '-')
                .Replace('/', '_')
                .Replace("=", "");
        }
    }

    private void SaveTokens()
    {
        PlayerPrefs.SetString("access_token", accessToken);
        PlayerPrefs.SetString("refresh_token", refreshToken);
        // The "o" format keeps the UTC kind, which the RoundtripKind parse in LoadTokens restores.
        PlayerPrefs.SetString("token_expiry", tokenExpiry.ToString("o"));
        PlayerPrefs.Save();
    }

    private void LoadTokens()
    {
        // Without both tokens nothing is loaded and the manager stays signed out without raising
        // any event.
        if (PlayerPrefs.HasKey("access_token") && PlayerPrefs.HasKey("refresh_token"))
        {
            accessToken = PlayerPrefs.GetString("access_token");
            refreshToken = PlayerPrefs.GetString("refresh_token");
            
            if (PlayerPrefs.HasKey("token_expiry"))
            {
                DateTime tempExpiry;
                // If parsing fails, tokenExpiry stays at its default and the refresh branch below
                // is taken.
                if (DateTime.TryParse(PlayerPrefs.GetString("token_expiry"), null, DateTimeStyles.RoundtripKind, out tempExpiry))
                {
                    tokenExpiry = tempExpiry;
                }
            }
            
            if (PlayerPrefs.HasKey("lplayer_id"))
            {
                lPlayerId = PlayerPrefs.GetString("lplayer_id");
            }
            
            // Uses the same five-minute margin as IsAuthenticated, so a token loaded close to
            // expiry is refreshed at once.
            if (DateTime.UtcNow.AddMinutes(5) < tokenExpiry)
            {
                isAuthenticated = true;
                OnAuthenticationComplete?.Invoke(true);
            }
            else
            {
                StartCoroutine(RefreshAuthToken());
            }
        }
    }
}

/// <summary>
/// Field names match the snake_case keys of the token endpoint's JSON; expires_in is in seconds.
/// </summary>
[Serializable]
public class TokenResponse
{
    public string access_token;
    public string refresh_token;
    public int expires_in;
    public string token_type;
    public string scope;
}

[Serializable]
public class UserInfoResponse
{
    /// <summary>
    /// Only this field is read during sign-in.
    /// </summary>
    public string lPlayerId;
    public string email;
    public string displayName;
}
