/*
 * Plays the host and guest sides of a local-network game, with scripted peer and found commands
 * supplying the other phones. Host walks the menus, places the clock and returns everything
 * printed up to the lobby. Race then moves every peer through ack, synced and ready, in that
 * order, around the host's own OK, walk to tile 6 and tap. The tests score through Hit and check
 * the lobby list, the live score rows and the game-over line. Host calls Unlock and Start itself,
 * so it always begins from a freshly built scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 15 and 16: hosting a LAN game with stand-in peers, and joining one.</summary>
public class MultiplayerTests : PlayTest
{
    /// <summary>The host's way to the lobby: MULTI, HOST, a mode, the clock placed and its anchor uploaded.</summary>
    string Host(int mode = 0)
    {
        // Unlock must precede Start so the rebuilt scene reads the saved bests.
        Unlock();
        Start();
        Run("tap ContinueButton", "wait 3", "swipe left", "tap StartButton", "wait 1", "tap HostGameButton", "wait 1");
        // Each swipe moves one mode on; mode 2 produces the GAMEMODE$2 broadcast and the DEFUSE
        // RUN label asserted later.
        for (int i = 0; i < mode; i++) Run("swipe left");
        // The three show commands capture the lobby after placement, after HOST and six seconds
        // later, so one returned string holds the initialized, uploading and waiting lines.
        return Run("tap PlayButton", "wait 1", "tap OkButton", "wait 2", "tap OkButton", "tap PlaceButton", "wait 3", "show", "tap HostButton", "wait 2", "show", "wait 6", "show");
    }

    /// <summary>START with the peers in the lobby, game info acknowledged, everyone synced and ready.</summary>
    void Race(int peers)
    {
        Run("tap MultiplayerStartButton", "wait 1");
        // All peers acknowledge before any of them syncs.
        for (int i = 1; i <= peers; i++) Run("peer " + i + " ack");
        for (int i = 1; i <= peers; i++) Run("peer " + i + " synced");
        Run("wait 1", "tap OkButton", "walk 6", "tap TapButton");
        // Peers report ready only after the host has tapped at tile 6; the four-second wait covers
        // the start delay.
        for (int i = 1; i <= peers; i++) Run("peer " + i + " ready");
        Run("wait 4");
    }

    [Fact]
    public void TheHostUploadsTheClockFillsTheLobbyAndWinsTheRaceToTen()
    {
        string lobby = Host(2);
        Assert.Contains("[InstructionUI] Arena Initialized | Look Around And Host The Game", lobby);
        Assert.Contains("[InstructionUI] UPLOADING GAME INFO | Mapping the floor", lobby);
        Assert.Matches(@"\[lan\] broadcasting Guest\d{4}\$GAMEMODE\$2", lobby);
        Assert.Matches(@"\[MultiplayerJoinPanel\] DEFUSE RUN \| Guest\d{4} \| HOST \| WAITING FOR PLAYERS", lobby);
        Assert.Contains("| HOST | Alice | 2 Player |", Run("peer join Alice", "show"));

        Assert.Contains("[InstructionUI] Sending game info", Run("tap MultiplayerStartButton", "wait 1", "show"));
        Assert.Contains("Waiting for opponent to sync", Run("peer 1 ack", "show"));
        Assert.Contains("Go to the highlighted point | OK", Run("peer 1 synced", "wait 1", "show"));
        Assert.Contains("[TapButton] WAITING FOR OTHERS", Run("tap OkButton", "walk 6", "tap TapButton", "show"));
        Run("peer 1 ready", "wait 4");
        Assert.True(Game.isPlaying);
        // Once play begins, the network pipeline must sit at the camera's position.
        Assert.Equal(Camera.main.transform.position, CustomNetworkManager.instance.pipeline.transform.position);

        // One peer point and nine host hits give the "9 | 1" row; the tenth hit ends the race at
        // 10.
        Run("peer 1 score");
        for (int i = 0; i < 9; i++) Hit();
        Assert.Contains("| 9 | 1", Screen());
        string over = Hit() + Run("wait 1", "show");
        Assert.Matches(@"\[GameOverPanel\] .*PLAY AGAIN \| 10 \| Guest\d{4} \| 1 \| Alice \| YOU WON", over);
        Assert.Contains("[analytics] design MultiPlayer:Defuserun:Complete:Host:2", over);
        Assert.Contains("Go to the highlighted point | OK", Run("tap PlayAgain", "wait 1", "show"));
        // PLAY AGAIN must reset the peer's score slot to zero.
        Assert.Equal(0, Game.twoPlayerScore[1]);
    }

    [Fact]
    public void FourPlayersRankLiveWithTiesAndAPeerMayLeaveBeforeAndDuringTheGame()
    {
        // The expected lobby and game-over lines below hold a fixed host name, so they depend on
        // this seed.
        UnityEngine.Random.InitState(1); // the host is Guest3237: its name holds the leaving peers' ids
        Host();
        Run("peer join Alice", "peer join Bob", "peer join Cara");
        // With the host and three peers the game holds four, so a fifth join is refused.
        Assert.Contains("[lan] peer-Eve refused: the game is full", Run("peer join Eve"));
        Assert.Contains("Guest3237 | HOST | Alice | Cara | 3 Player |", Run("peer 2 leave", "show"));
        Assert.Contains("| HOST | Alice | Cara | Dan | 4 Player |", Run("peer join Dan", "show"));
        Race(3);
        Assert.True(Game.isPlaying);

        // Peers 1 and 3 each reach three points, peer 3 first; the host and the remaining row stay
        // at zero.
        Run("peer 1 score", "peer 3 score", "peer 3 score", "peer 3 score", "peer 1 score", "peer 1 score");
        var rows = MultiPlayerScoreHandler.instance.players;
        // Maps each sibling position 0 to 3 to the row's index in players. The expected [1, 3, 0,
        // 2] puts the two three-point rows above the two zero rows, and within each tie the lower
        // array index comes first, even though peer 3 reached three before peer 1.
        Assert.Equal(new[] { 1, 3, 0, 2 }, Enumerable.Range(0, 4).Select(i => rows.Single(r => r.GetSiblingIndex() == i)).Select(r => System.Array.IndexOf(rows, r)));

        Run("peer 2 leave");
        // With more than two players a leaver is only recorded in disconnectClients; no alert
        // opens, unlike the two-player case below.
        Assert.Contains(2, CustomNetworkManager.instance.disconnectClients);
        Assert.False(Game.disconnectAlert.activeSelf);
        // A score from the departed peer is refused with a printed note, while peer 3's still
        // counts.
        Assert.Contains("peer 2 left", Run("peer 2 score", "peer 3 score"));
        for (int i = 0; i < 10; i++) Hit();
        // The departed player's row stays on the game-over line with its last score.
        Assert.Matches(@"PLAY AGAIN \| 10 \| Guest\d{4} \| 4 \| Dan \| 3 \| Alice \| 0 \| Cara \| YOU WON", Run("wait 1", "show"));
    }

    [Fact]
    public void APeerLeavingATwoPlayerGameShowsTheDisconnectAlert()
    {
        Host();
        Run("peer join Alice");
        Race(1);
        // With a single peer, its leaving ends the game with the disconnect alert.
        Assert.Contains("[DisconnectAlert] DISCONNECTED | HOME", Run("peer 1 leave", "show"));
        Assert.Contains("[HomePanel]", Run("tap AlertHomeButton", "wait 1", "show"));
    }

    [Fact]
    public void AGuestListsTheGamesFoundAndJoinsByTapOrByAddress()
    {
        Run("tap ContinueButton", "wait 3", "swipe left", "tap StartButton", "wait 1", "tap JoinGameButton", "wait 1");
        Assert.Contains("[MultiPlayerPanel] SEARCHING FOR GAMES", Screen());
        // The third line repeats the first host, so the list must show it once.
        Run("found runner-phone.local Runner5$GAMEMODE$2", "found other-phone.local Guest1234$GAMEMODE$4", "found runner-phone.local Runner5$GAMEMODE$2");
        // The number after GAMEMODE selects the label: 2 gives DEFUSE RUN, 4 gives RESCUE TIME.
        Assert.Contains("[MultiPlayerPanel] Runner5 | - DEFUSE RUN - | Guest1234 | - RESCUE TIME - | CONNECT", Screen());
        string join = Run("tap Runner5", "wait 1");
        Assert.Contains("[lan] connected to runner-phone.local", join);
        Assert.False(Game.multiPlayerPanel.activeSelf);

        // Start rebuilds the scene, so the second join begins from the home screen again.
        Start();
        Run("tap ContinueButton", "wait 3", "swipe left", "tap StartButton", "wait 1", "tap JoinGameButton", "wait 1");
        // Typing an address and tapping CONNECT joins without any discovered entry.
        Assert.Contains("[lan] connected to host-phone.local", Run("type host-phone.local", "tap ConnectButton", "wait 1"));
        Assert.False(Game.lobbyPanel.activeSelf);
    }
}
