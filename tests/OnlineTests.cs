/*
 * Runs online races against a fake Photon server, joining remote players, publishing scores,
 * moving the room's session clock and exchanging duel messages, then checks the HUD and the RPCs
 * sent. Race waits out the countdown, joins Bob and splits pipe-joined script lines. Sent formats
 * the last RPC as target, field and value. SessionStartedAgo rewrites the room's sessionStart
 * property, and Box reads then closes the message box. These helpers act on the shared
 * PhotonServer and PhotonNetwork state that each new Play resets.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    /// <summary>
    /// One drift and its win, written as a single pipe-separated string so Race and Split can
    /// expand it into commands.
    /// </summary>
    const string Drift = "move 10 5|wait 1|move 10 0|wait 1.5";

    static Play Race(params string[] script)
    {
        // Starts in plus mode, waits 4 s past the countdown, has Bob join and waits 0.5 s more.
        // Each argument is then split on '|' before running.
        return new Play("plus", "wait 4", "join Bob", "wait 0.5").Run(script.SelectMany(s => s.Split('|')).ToArray());
    }

    static string Sent()
    {
        // The last recorded RPC is read as "target field value", with parameters[1] shown as its
        // DataField name, for example "Bob InvitationSent 0".
        var rpc = PhotonServer.Sent.Last();
        return rpc.target.name + " " + (NetEntity.DataField)(int)rpc.parameters[1] + " " + rpc.parameters[2];
    }

    static NetEntity.State State(Play play)
    {
        return play.Car.GetNetEntity().getState();
    }

    static void SessionStartedAgo(double seconds)
    {
        var properties = new Hashtable();
        // Moves the session start back by the given seconds on the server clock, so the session
        // appears to have been running that long.
        properties["sessionStart"] = PhotonNetwork.time - seconds;
        PhotonNetwork.room.SetCustomProperties(properties);
    }

    static string Box(Play play)
    {
        // Returns null when no message box is shown. It closes the box either way, so the next
        // check starts with none.
        string text = play.Hud.messageBoxContainer.activeSelf ? play.Hud.messageBoxDescriptionLabel.text : null;
        play.Run("press messageBoxCloseButton");
        return text;
    }

    [Fact]
    public void RaceJoinsARoomShowsOnlineAndCountsTheRoomsSessionClock()
    {
        var play = new Play("plus", "wait 0.6");
        Assert.True(PhotonNetwork.inRoom);
        Assert.Equal("Online", play.Hud.pingLabel.text);
        // At 0.6 s the session label is still hidden.
        Assert.False(play.Hud.sessionTimeLabel.gameObject.activeSelf);

        play.Run("wait 3");
        // At 3.6 s, 180 − 3.6 = 176.4 is shown as 176. After the start is moved back 100 s and 0.1
        // s passes, 79.9 is shown as 79.
        Assert.Equal("Session ends in 176 secs", play.Hud.sessionTimeLabel.text);
        SessionStartedAgo(100);
        play.Run("wait 0.1");
        Assert.Equal("Session ends in 79 secs", play.Hud.sessionTimeLabel.text);
    }

    [Fact]
    public void SessionEndRingsTheBellShowsTheCompletePanelAndLeavesASmallRoom()
    {
        var play = Race("score Bob 300");
        Assert.Equal(0, play.Hud.bell.timesPlayed);
        SessionStartedAgo(170.5);
        play.Run("wait 1");
        Assert.Equal("Session ends in 8 secs", play.Hud.sessionTimeLabel.text);
        // At 171.5 s, 8.5 s are left and shown as 8. The bell has played once.
        Assert.Equal(1, play.Hud.bell.timesPlayed);

        play.Run("wait 4");
        // With 4.5 s left the number is wrapped in red markup, and the bell is at 0.8 volume or
        // louder.
        Assert.Equal("Session ends in [ff5555]4[-] secs", play.Hud.sessionTimeLabel.text);
        Assert.True(play.Hud.bell.volume >= 0.8f);
        Assert.Equal(GameManager.eRoundState.Playing, play.Game.RoundState);

        play.Run("wait 5");
        Assert.Equal(GameManager.eRoundState.Goal, play.Game.RoundState);
        Assert.True(play.Hud.sessionCompleteContainer.activeSelf);
        Assert.Equal("+0", play.Hud.sessionCompletePointsLabel.text);
        Assert.Equal("1. Bob\n2. [FF6A00]You[-]\n\n\n", play.Hud.sessionCompleteLeaderboardLabel.text);
        // At 180.5 s the round ends with Bob's 300 ranked first and our 0, and the client leaves
        // the room.
        Assert.False(PhotonNetwork.inRoom);
        // 29 seconds are shown: a 30 s break after the 180 s session gives 210 − 180.5 = 29.5.
        Assert.Equal("New session starts in\n29 seconds", play.Hud.newSessionLabel.text);
    }

    [Fact]
    public void SessionRankFollowsThePublishedScoresAndSessionsRepeatAfterTheirBreak()
    {
        var play = Race("score Bob 300");
        SessionStartedAgo(179.5);
        play.Run("wait 1");
        Assert.Equal("2", play.Hud.sessionCompleteRankingLabel.text);

        play.Run("wait 40");
        Assert.Equal("New session starts in\n30 seconds", play.Hud.newSessionLabel.text);

        play = new Play("plus", "wait 3.5");
        SessionStartedAgo(215);
        play.Run("wait 0.1");
        Assert.Equal(GameManager.eRoundState.Playing, play.Game.RoundState);
        // 215.1 s fits a repeat of a 180 s session plus a 30 s break: 215.1 − 210 = 5.1 s in, so
        // 174.9 is left and shown as 174.
        Assert.Equal("Session ends in 174 secs", play.Hud.sessionTimeLabel.text);
    }

    [Fact]
    public void PingLabelSaysServerFullWhenRefusedAndOfflineWhenDroppedWithoutAKick()
    {
        var play = new Play("plus");
        PhotonServer.RefuseConnections = DisconnectCause.MaxCcuReached;
        play.Run("wait 1");
        Assert.False(PhotonNetwork.inRoom);
        // A refusal for MaxCcuReached keeps the client out of the room and shows "Server is full".
        Assert.Equal("Server is full", play.Hud.pingLabel.text);

        play = new Play("plus", "wait 1");
        PhotonServer.DropConnection(DisconnectCause.DisconnectByServer);
        play.Run("wait 1");
        Assert.Equal("Offline", play.Hud.pingLabel.text);
        // A drop by the server shows "Offline" without the connection-lost dialog, which the kick
        // test shows instead.
        Assert.False(play.Hud.connectionLostDialog.activeSelf);
    }

    [Fact]
    public void LeaderboardRanksPublishedScoresOursColouredBracketsStripped()
    {
        var play = Race("join [X]Cat", Drift);
        int ours = (int)play.Car.GetTotalScore();
        Assert.True(ours > 0);
        // Our total score is published as the player's "score" property.
        Assert.Equal(ours, PhotonNetwork.player.customProperties["score"]);

        play.Run("score Bob " + (ours + 1), "wait 0.5");
        // Bob at one point more ranks first, our name is shown coloured as You, and "[X]Cat" is
        // listed with its brackets removed as XCat.
        Assert.Equal("1. Bob\n2. [FF6A00]You[-]\n3. XCat\n\n", play.Hud.leaderboardLabel.text);
    }

    [Fact]
    public void NewLeaderIsAnnouncedOnlyAfterTenSecondsWithOthersIn()
    {
        var play = new Play("plus", "wait 0.5", "join Bob", "score Bob 10", "wait 9");
        Assert.False(play.Hud.leaderSwitchMessage.gameObject.activeSelf);
        play.Run("wait 1");
        // Bob's lead is not announced 9 s after his score arrives, and it is announced after 10 s.
        Assert.Equal("Bob takes the lead!", play.Hud.leaderSwitchMessage.text);

        play.Run("leave Bob", "wait 5");
        Assert.False(play.Hud.leaderSwitchMessage.gameObject.activeSelf);
        play.Run("join Cat", "wait 0.5");
        Assert.Equal("You takes the lead!", play.Hud.leaderSwitchMessage.text);
        // With Bob gone, Cat's arrival announces our lead. The takeTheLead sound has played once,
        // so Bob's lead did not play it.
        Assert.Equal(1, play.Hud.takeTheLead.timesPlayed);
    }

    [Fact]
    public void PlayerTagOpensItsPanelUntilItLeavesAndAKickOffersTheMenu()
    {
        var play = Race("join Cat", "wait 0.5", "select Bob");
        Assert.Equal(new[] { "Bob", "Cat" }, Object.FindObjectsOfType<RemoteCarUI>().Select(t => t.nameLabel.text).OrderBy(n => n));
        Assert.True(play.Hud.playerStatusContainer.activeSelf);
        Assert.Equal("Bob", play.Hud.playerStatusName.text);

        play.Run("leave Cat", "wait 0.2");
        // The status panel stays open while the selected Bob is in the room, even after Cat
        // leaves.
        Assert.True(play.Hud.playerStatusContainer.activeSelf);
        play.Run("leave Bob", "wait 0.2");
        Assert.False(play.Hud.playerStatusContainer.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<RemoteCarUI>());

        play.Run("kick", "wait 0.1");
        Assert.True(play.Hud.connectionLostDialog.activeSelf);
        // A kick shows the connection-lost dialog, and its OK button loads the menu scene.
        play.Run("press connectionLostOkSprite", "wait 1");
        Assert.Equal("menu", Application.loadedLevelName);
    }

    [Fact]
    public void AcceptedDuelCountsDownRunsFortyFiveSecondsAndShowsTheResult()
    {
        var play = Race("press duelButtonSprite");
        // Pressing the duel button with no player selected sends nothing.
        Assert.Empty(PhotonServer.Sent);
        play.Run("select Bob", "press duelButtonSprite", "wait 0.1");
        Assert.Equal("Bob InvitationSent 0", Sent());
        Assert.Equal("Duel request sent", play.Hud.duelStatusLabel.text);

        play.Run("send Bob InvitationAccepted 0", "wait 0.1");
        Assert.Equal("Opponent accepted duel!", play.Hud.duelStatusLabel.text);
        Assert.Equal("3", play.Hud.countdownLabel.text);
        play.Run("wait 3.4", "send Bob DuelScore 100", "wait 0.1");
        Assert.Equal("In duel", play.Hud.duelStatusLabel.text);
        Assert.Equal(NetEntity.State.Dueling, State(play));
        Assert.Equal("Bob\n100", play.Hud.opponentDuelScoreLabel.text);

        play.Run("wait 44");
        // The duel runs 45 s after the 3 s countdown. The timer is visible near the end, and
        // DuelFinished with our 0 is sent about 0.7 s later.
        Assert.True(play.Hud.timerObject.activeSelf);
        play.Run("wait 0.7");
        Assert.Equal("Bob DuelFinished 0", Sent());
        play.Run("send Bob DuelFinished 120", "wait 0.1");
        // Bob's final 120 against our 0 shows a loss, and 3.1 s later we are Ready again with the
        // duel panel hidden.
        Assert.Equal("You lost!", play.Hud.duelResultLabel.text);
        play.Run("wait 3.1");
        Assert.Equal(NetEntity.State.Ready, State(play));
        Assert.False(play.Hud.duelStatusContainer.activeSelf);
    }

    [Fact]
    public void InvitationAsksWhileReadyAndOkAcceptsAndStartsTheDuel()
    {
        var play = Race("send Bob InvitationSent 0");
        Assert.Equal("Bob wants to duel with you. Accept?", play.Hud.confirmationDescription.text);
        play.Run("press confirmationOkButton");
        // Accepting replies InvitationAccepted and starts the countdown. Equal final scores of 0
        // show a draw.
        Assert.Equal("Bob InvitationAccepted 0", Sent());
        Assert.Equal("3", play.Hud.countdownLabel.text);
        play.Run("wait 3.1", "send Bob DuelFinished 0", "wait 0.1");
        Assert.Equal("Draw!", play.Hud.duelResultLabel.text);
    }

    [Fact]
    public void InvitationIsRejectedByCancelAndIgnoredWithDuelsOff()
    {
        var play = Race("send Bob InvitationSent 0", "press confirmationCancelButton");
        Assert.Equal("Bob InvitationRejected 0", Sent());
        Assert.False(play.Hud.confirmationContainer.activeSelf);

        play.Run("press duelsToggle", "send Bob InvitationSent 0");
        Assert.Equal("Off", play.Hud.duelsLabel.text);
        // With duels switched off, an incoming invitation opens no confirmation.
        Assert.False(play.Hud.confirmationContainer.activeSelf);
    }

    [Fact]
    public void RequestEndsOnTheOpponentsRejectOrAfterEightSilentSeconds()
    {
        var play = Race("join Cat", "select Bob", "press duelButtonSprite", "send Cat InvitationAccepted 0", "wait 0.1");
        // Cat's acceptance is ignored, because the request went to Bob.
        Assert.Equal("Duel request sent", play.Hud.duelStatusLabel.text);
        play.Run("send Bob InvitationRejected 0", "wait 0.1");
        Assert.Equal("Opponent rejected duel!", play.Hud.duelStatusLabel.text);
        play.Run("wait 2.1");
        Assert.Equal(NetEntity.State.Ready, State(play));

        play.Run("press duelButtonSprite", "wait 7.9");
        Assert.Equal("Duel request sent", play.Hud.duelStatusLabel.text);
        play.Run("wait 0.2");
        // With no answer, the request is still pending at 7.9 s and is cancelled by 8.1 s.
        Assert.Equal("Duel canceled", play.Hud.duelStatusLabel.text);
        play.Run("wait 2.1");
        Assert.Equal(NetEntity.State.Ready, State(play));
        Assert.False(play.Hud.duelStatusContainer.activeSelf);
    }

    [Fact]
    public void DuelRequestIsRefusedWithAMessageForEachReason()
    {
        var play = Race("select Bob", "state Bob Dueling", "press duelButtonSprite");
        Assert.Equal("Bob is already dueling!", Box(play));
        play.Run("state Bob NotAvailable", "press duelButtonSprite");
        Assert.Equal("Bob is not available for duel!", Box(play));

        play.Run("state Bob Ready");
        SessionStartedAgo(124.5);
        play.Run("press duelButtonSprite");
        // At 124.5 s, 55.5 s are left, too few for a duel. At 123.5 s, 56.5 s are left and the
        // invitation is sent.
        Assert.Equal("Not enough time for dueling!", Box(play));
        SessionStartedAgo(123.5);
        play.Run("press duelButtonSprite", "press duelButtonSprite");
        Assert.Equal("Bob InvitationSent 0", Sent());
        // A second press while our own request is pending is refused.
        Assert.Equal("You are not ready for duel!", Box(play));
    }

    [Fact]
    public void DuelCountsOnlyPointsFromItsStartAndAnOpponentWhoLeavesLoses()
    {
        var play = Race(Drift, "select Bob", "press duelButtonSprite", "send Bob InvitationAccepted 0", "send Bob DuelScore 70", "wait 2.5");
        int before = (int)play.Car.GetTotalScore();
        Assert.True(before > 0);
        // Bob's score of 70 sent before the duel starts, and our earlier drift, both count as 0.
        Assert.Equal("You\n0", play.Hud.myDuelScoreLabel.text);
        Assert.Equal("Bob\n0", play.Hud.opponentDuelScoreLabel.text);

        play.Run("send Bob DuelScore 50000").Run(Drift.Split('|'));
        int gained = (int)play.Car.GetTotalScore() - before;
        // Only the points gained since the duel began are sent to Bob and shown as our duel score.
        Assert.Equal("Bob DuelScore " + gained, Sent());
        Assert.Equal("You\n" + gained, play.Hud.myDuelScoreLabel.text);

        play.Run("leave Bob", "wait 0.2");
        Assert.Equal("Opponent left", play.Hud.duelStatusLabel.text);
        // An opponent who leaves mid-duel ends it as our win.
        Assert.Equal("You won!", play.Hud.duelResultLabel.text);
    }
}
