/*
 * Tests the menus outside a game through the same Harness, checking panel state and the console
 * lines that it collects in Out. Those lines stand for what a device would show or do: toasts,
 * sounds, opened URLs, image picks, and the server's record of the messages it received. Several
 * tests call Restart partway through to check what persists in the PlayerPrefs file shared by one
 * Harness, such as the saved login and the settings.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Harness;

public class MenuTests
{
    [Fact]
    public void StartOpensTheLoginPanelAfterASecondWithTheSavedLogin()
    {
        using var h = new Harness();
        // The login panel must still be closed after 0.8 s and open by 1.2 s.
        Run(0.8f);
        Assert.False(Open(LoginUI.Inst));
        Run(0.4f);
        Assert.True(Open(LoginUI.Inst));
        Assert.False(LoginUI.Inst.termsObj.activeSelf);

        h.Login();
        // After a login, the restart shows the saved name and password, and the terms box is
        // already ticked.
        h.Restart();
        Run(1.2f);
        Assert.Equal(h.Name, LoginUI.Inst.userName.text);
        Assert.Equal("pw", LoginUI.Inst.password.text);
        Assert.True(LoginUI.Inst.termsObj.activeSelf);
    }

    [Fact]
    public void LoginRefusesBlankFieldsUntickedTermsAndNoConnection()
    {
        using var h = new Harness();
        Until(() => Open(LoginUI.Inst) && SocketHandler.Inst.isConnected);
        // The checks run in a fixed order: blank fields first, then the terms box, then the
        // connection.
        Do("send LoginUI OnLoginUIBtnCLick login");
        Assert.Contains("Toast: Username or password blank", Out);
        Do($"type userName {h.Name}", "type password pw", "send LoginUI OnLoginUIBtnCLick login");
        Assert.Contains("Toast: Please accept terms & condition", Out);

        Application.internetReachability = NetworkReachability.NotReachable;
        // The frame lets the game notice that reachability has changed.
        Run(0.1f);
        Do("send LoginUI OnLoginUIBtnCLick termsclick", "send LoginUI OnLoginUIBtnCLick login");
        Assert.True(Open(AlertUI.Inst));
        Assert.Equal("Please check your internet connection!", AlertUI.Inst.msgTxt.text);
        // With no connection, no userLogin reaches the server, so none appears in its recv lines.
        Assert.DoesNotContain("userLogin", Out);

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Run(0.1f);
        h.Login(typed: false);
        Assert.Equal(h.Name, DashboardUI.Inst.userName.text);
        // A new user starts with 10K chips.
        Assert.Equal("10K", DashboardUI.Inst.userChips.text);
    }

    [Fact]
    public void WebLinksOpenTheirPages()
    {
        using var h = new Harness();
        // The uname saved here is what the statement and change-password URLs carry.
        PlayerPrefs.SetString("uname", "ann");
        Do("send LoginUI OnLoginUIBtnCLick register", "send LoginUI OnLoginUIBtnCLick terms",
            "send SettingUI OnSettingBtnClick aboutus", "send SettingUI OnSettingBtnClick privacy",
            "send SettingUI OnSettingBtnClick statement", "send SettingUI OnSettingBtnClick changepass",
            "send WinTypeUI OnChooseBtnClick 2");
        foreach (var page in new[] { "signup.php", "terms.php", "about.php", "privacy.php", "user_statement.php?uname=ann", "change_pwd.php?uname=ann", "refill.php" })
            Assert.Contains("/" + page + "\n", Out.Replace("\r", ""));
    }

    [Fact]
    public void ProfileRenamesAndLogsOut()
    {
        using var h = new Harness();
        h.Login();
        Do("send DashboardUI OnDashboardBtnClick profile");
        Assert.True(Open(ProfileUI.Inst));
        Assert.Equal(h.Name, ProfileUI.Inst._username.text);
        Do("type _username ab", "send ProfileUI OnProfileBtnClick submit");
        // A two-letter name is refused locally, so no EP message is sent.
        Assert.Contains("Toast: Username not valid !", Out);
        Assert.DoesNotContain(" EP ", Out);

        Do("type _username renamed", "send ProfileUI OnProfileBtnClick submit");
        Until(() => DashboardUI.Inst.userName.text == "renamed");
        Run(0.5f);
        Assert.False(Open(ProfileUI.Inst));

        Do("send DashboardUI OnDashboardBtnClick profile", "send ProfileUI OnProfileBtnClick logout");
        Until(() => Open(LoginUI.Inst) && !LoginUI.Inst.isLogin);
        Run(1);
        Assert.False(Open(DashboardUI.Inst));
        Assert.Contains("Toast: User logout successfully", Out);
        // Logging out keeps the saved user name in the login field.
        Assert.Equal(h.Name, LoginUI.Inst.userName.text);
    }

    [Fact]
    public void PickedPictureUploadsAndLoadsOnTheDashboard()
    {
        using var h = new Harness();
        h.Login();
        Do("send DashboardUI OnDashboardBtnClick profile", "send ProfileUI OnProfileBtnClick edit", "send AlertUI OnAlertBtnClick gallery");
        Assert.Contains("PickImage: gallery", Out);

        var file = Path.GetTempFileName();
        var bytes = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
        File.WriteAllBytes(file, bytes);
        // The command hands over the temp file's path as the picked image; its upload sets
        // profilePicUrl.
        Do($"send AndroidNativeListener OnImagePicked {file}");
        Until(() => GS.Inst.userdata.profilePicUrl != "", "upload");
        Assert.Contains("Toast: Upload successfully.", Out);

        Do("send ProfileUI OnProfileBtnClick submit");
        Until(() => DashboardUI.Inst.profilePic.isLoaded, "picture");
        Assert.Equal(bytes, ((Texture2D)DashboardUI.Inst.profilePic.icon.texture).data);
        File.Delete(file);
    }

    [Fact]
    public void SettingsSurviveARestartAndSilenceSounds()
    {
        using var h = new Harness();
        Do("send DashboardUI OnDashboardBtnClick setting");
        Assert.True(Open(SettingUI.Inst));
        Assert.True(SettingUI.Inst.SoundOnOff.activeSelf);
        Do("send SettingUI OnSettingBtnClick sound", "send SettingUI OnSettingBtnClick vibrate");

        h.Restart();
        Do("send DashboardUI OnDashboardBtnClick setting");
        Assert.False(SettingUI.Inst.SoundOnOff.activeSelf);
        Assert.False(SettingUI.Inst.VibrateOnOff.activeSelf);
        // Sound was turned off before the restart, so no "Sound " line may be printed after it.
        Assert.DoesNotContain("Sound ", Out);

        Run(0.6f);
        // The panel has been open for 0.6 s before escape is pressed.
        Do("key escape");
        Run(0.5f);
        Assert.False(Open(SettingUI.Inst));
    }

    [Fact]
    public void RulesOpenAndCloseAndTheLeaderboardListsByRank()
    {
        using var h = new Harness();
        h.Login();
        Do("send DashboardUI OnDashboardBtnClick rule");
        Assert.True(Open(RuleUI.Inst));
        // Escape held over several frames closes the panel once, with one click.
        Run(0.6f);
        // Out is cleared so that only the sound of the closing click is counted.
        ClearOut();
        Engine.keys.Add(KeyCode.Escape);
        // At 1/30 s per frame, the key is held for about five frames.
        Run(0.15f);
        Engine.keys.Clear();
        Run(0.5f);
        Assert.False(Open(RuleUI.Inst));
        Assert.Single(Regex.Matches(Out, "Sound "));

        var peer = new Peer();
        Do("send DashboardUI OnDashboardBtnClick leaderboard");
        Until(() => Open(LeaderboardUI.Inst));
        peer.Send("LB", "{}");
        // The ranking the server sends the peer must match the cells' names in order, with rank 1
        // first.
        var ranked = peer.Next("LB").AsArray().Select(u => (string)u["name"]);
        var cells = LeaderboardUI.Inst.cellParent.GetComponentsInChildren<LeaderboardCell>();
        Assert.Equal(ranked, cells.Select(c => c.name.text));
        Assert.Equal("1", cells[0].rankNo.text);
        Do("send LeaderboardUI onCloseLeaderboard");
        Run(0.5f);
        // Closing the leaderboard removes every cell.
        Assert.Equal(0, LeaderboardUI.Inst.cellParent.childCount);
    }
}
