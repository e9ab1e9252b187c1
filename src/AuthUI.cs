/*
 * Shows whether the user is signed in by switching between two panels and setting a status text,
 * and wires two buttons to AuthManager's SignIn and SignOut. It subscribes to AuthManager's events
 * in Start and unsubscribes in OnDestroy, and each event reaches UpdateUI.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AuthUI : MonoBehaviour
{
    [SerializeField] private Button signInButton;
    [SerializeField] private Button signOutButton;
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private GameObject authenticatedPanel;
    [SerializeField] private GameObject unauthenticatedPanel;
    
    private void Start()
    {
        // Subscribe to authentication events
        AuthManager.Instance.OnAuthenticationComplete += OnAuthenticationComplete;
        AuthManager.Instance.OnAuthenticationError += OnAuthenticationError;
        
        // The event subscriptions above stay in place even when this early return skips the
        // listeners and the first UI update.
        if (signInButton == null || signOutButton == null)
        {
            Debug.LogError("Sign In or Sign Out button not assigned in the inspector");
            return;
        }
        
        // Add button listeners
        signInButton.onClick.AddListener(OnSignInButtonClicked);
        signOutButton.onClick.AddListener(OnSignOutButtonClicked);
        
        // Update initial UI state
        UpdateUI(AuthManager.Instance.IsAuthenticated());
    }
    
    private void OnDestroy()
    {
        // The manager may already be gone at shutdown, so there is nothing to unsubscribe from.
        if (AuthManager.Instance != null)
        {
            AuthManager.Instance.OnAuthenticationComplete -= OnAuthenticationComplete;
            AuthManager.Instance.OnAuthenticationError -= OnAuthenticationError;
        }
    }
    
    private void OnSignInButtonClicked()
    {
        // SignIn only opens a browser, so this text stays until an event arrives.
        statusText.text = "Signing in...";
        AuthManager.Instance.SignIn();
    }
    
    private void OnSignOutButtonClicked()
    {
        AuthManager.Instance.SignOut();
    }
    
    private void OnAuthenticationComplete(bool success)
    {
        UpdateUI(success);
    }
    
    private void OnAuthenticationError(string errorMessage)
    {
        // UpdateUI goes first because it overwrites statusText.
        UpdateUI(false);
        statusText.text = "Error: " + errorMessage;
    }
    
    private void UpdateUI(bool isAuthenticated)
    {
        authenticatedPanel.SetActive(isAuthenticated);
        unauthenticatedPanel.SetActive(!isAuthenticated);
        
        if (isAuthenticated)
        {
            // This is null if the user info request failed, and then shows as empty.
            var lPlayerId = AuthManager.Instance.GetLPlayerId();
            statusText.text = $"Signed in as Player: {lPlayerId}";
        }
        else
        {
            statusText.text = "Not signed in";
        }
    }
}
