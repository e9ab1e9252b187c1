using System.Collections.Generic;
using Assets.Code;
using UnityEngine;
using Xunit;
using static TestGame;

/// Sign-in through the sign-in stand-in: AuthManager's code + PKCE flow from AuthUI's button, cloud
/// progress through AuthBasedPlayerWebServices, tokens kept over a restart, a forged redirect refused.
public class SignInTests
{
    const string Auth = "Panels/Settings/Group_Left/Content_Account/Auth";

    static string Status() => Text(Auth + "/statusText");

    /// The settings panel's Account tab with AuthUI, opened as Character_Select's settings button opens it.
    static GameHost OpenSettings(string data)
    {
        var host = new GameHost(data);
        LevelManager.switch_to_Panels("Settings");
        host.Frame();
        host.Command("click Panels/Settings/Group_Left/MenuText_Account");
        return host;
    }

    static void SignIn(GameHost host)
    {
        Assert.Equal("", host.Command($"click {Auth}/Unauthenticated/Button_SignIn"));
        WaitFor(host, () => GameObject.Find(Auth + "/Authenticated") != null);
        Assert.Equal("Signed in as Player: " + Servers.SignInStandIn.UserId, Status());
    }

    [Fact]
    public void A_level_passed_by_a_signed_in_player_reaches_the_sign_in_servers_progress()
    {
        PlayLevelTests.Play((host, notes) =>
        {
            foreach (var (at, line) in PlayLevelTests.Timeline(notes)) { PlayLevelTests.WaitUntil(host, at); host.Command(line); }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");

            // The progress the game reads back from the server, asked again until the level's save has arrived.
            List<PlayerProgressItem> progress = null;
            bool asking = false;
            WaitFor(host, () =>
            {
                if (!asking) { asking = true; AuthBasedPlayerWebServices.Instance.GetProgress(p => { progress = p; asking = false; }); }
                return progress?.Count > 0;
            });
            var item = Assert.Single(progress);
            Assert.Equal((GameDataManager.m_all_levels[0].LevelId.ToString(), 100, 3, "Completed"), (item.levelId, item.score, item.stars, item.completionStatus));
        }, first: host =>
        {
            AuthManager.Instance.SignIn();
            Assert.True(WaitFor(host, () => AuthManager.Instance.IsAuthenticated()), "not signed in");
        });
    }

    [Fact]
    public void A_restart_keeps_the_session_and_sign_out_ends_it()
    {
        InDataFolder(data =>
        {
            using (var host = OpenSettings(data))
            {
                SignIn(host);
                bool? saved = null;
                AuthBasedPlayerWebServices.Instance.SaveProgress("2000000000", 100, 3, ok => saved = ok);     // as a passed level 1 saves it
                Assert.True(WaitFor(host, () => saved == true), "the progress was not saved");
            }

            using (var host = OpenSettings(data))
            {
                Assert.True(AuthManager.Instance.IsAuthenticated());
                Assert.Equal("Signed in as Player: " + Servers.SignInStandIn.UserId, Status());
                // The sign-in server still knows the kept token and the progress stored before the restart.
                List<PlayerProgressItem> progress = null;
                AuthBasedPlayerWebServices.Instance.GetProgress(p => progress = p);
                Assert.True(WaitFor(host, () => progress != null));
                Assert.Equal("2000000000", Assert.Single(progress).levelId);
                Assert.Equal("", host.Command($"click {Auth}/Authenticated/Button_SignOut"));
                Assert.Equal("Not signed in", Status());
                Assert.NotNull(GameObject.Find(Auth + "/Unauthenticated/Button_SignIn"));
            }

            using (var host = OpenSettings(data))
            {
                Assert.False(AuthManager.Instance.IsAuthenticated());
                Assert.Equal("Not signed in", Status());
            }
        });
    }

    [Fact]
    public void A_redirect_with_another_state_is_refused()
    {
        InDataFolder(data =>
        {
            using var host = OpenSettings(data);
            var errors = new List<string>();
            AuthManager.Instance.OnAuthenticationError += errors.Add;

            // A redirect nobody asked for: no sign-in is pending.
            string url = $"{SignInUrl()}/connect/authorize?client_id=x&redirect_uri=pianopatrol%3A%2F%2Fauth&response_type=code&state=forged&code_challenge=abc&code_challenge_method=S256";
            Application.OpenURL(url);
            WaitFor(host, () => errors.Count == 1);
            Assert.Equal(new[] { "Invalid state parameter in redirect" }, errors);
            Assert.Equal("Error: Invalid state parameter in redirect", Status());

            // While a sign-in is pending, a redirect with another state is refused and the real one still signs in.
            host.Command($"click {Auth}/Unauthenticated/Button_SignIn");
            Application.OpenURL(url);
            WaitFor(host, () => errors.Count == 2 && AuthManager.Instance.IsAuthenticated());
            Assert.Equal(new[] { "Invalid state parameter in redirect", "Invalid state parameter in redirect" }, errors);
            Assert.True(AuthManager.Instance.IsAuthenticated());
        });
    }

    static string SignInUrl()
    {
        var field = typeof(AuthManager).GetField("authServerUrl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return (string)field.GetValue(AuthManager.Instance);
    }
}
