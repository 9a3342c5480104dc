// The host's part: builds the game's objects as the Unity scene would (names as the scripts Find
// them, components, the inspector's references and values, the buttons' wiring). No art: sprites,
// clips and materials are blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

/// <summary>
/// Creates every object the game's scripts expect, by name and hierarchy, and fills in the
/// references and values their fields need. Build is the only public method: it opens a load with
/// Engine.BeginLoad, makes the managers, sound, camera, AR device, canvas and network objects,
/// builds each screen under the canvas, then the arena, blueprint and other prefabs, and closes
/// with Engine.EndLoad. Small helpers such as Node, UI, Btn, Sprite and Inactive make the nodes.
/// Several layouts are read back by child index in Player, so their child order matters. The static
/// fields keep the roots for other code.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The distance of each clock tile from the arena's centre, also used for the ripple positions,
    /// so tiles and ripples line up.
    /// </summary>
    public const float ClockRadius = 3f;

    /// <summary>
    /// Set by Build: Player searches canvas for taps and texts, and BuildSound needs managers set
    /// before it runs.
    /// </summary>
    public static GameObject canvas, camera, managers, network;

    /// <summary>
    /// Six colours. activatorDarkColors is derived from them entry by entry, so the two arrays stay
    /// the same length.
    /// </summary>
    public static readonly Color[] PlayerColors =
    {
        new Color(1f, 0.45f, 0.1f), new Color(0.1f, 0.75f, 1f), new Color(0.55f, 0.9f, 0.2f),
        new Color(1f, 0.2f, 0.55f), new Color(0.65f, 0.35f, 1f), new Color(1f, 0.85f, 0.1f)
    };

    /// <summary>
    /// Scales each channel to 35% and forces full alpha: (1, 0.45, 0.1) becomes (0.35, 0.1575,
    /// 0.035, 1).
    /// </summary>
    static Color Dark(Color c) => new Color(c.r * 0.35f, c.g * 0.35f, c.b * 0.35f, 1);

    // ---- helpers ----

    static GameObject Node(string name, Transform parent, bool ui = false)
    {
        var go = new GameObject(name, ui);
        // A null parent leaves the object at the root.
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// The cast to RectTransform depends on Node being called with ui true. Size defaults to 200 by
    /// 100 at the parent's origin.
    /// </summary>
    static GameObject UI(string name, Transform parent, float w = 200, float h = 100, float x = 0, float y = 0)
    {
        var go = Node(name, parent, true);
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component, new() => go.AddComponent<T>();

    static Image Img(string name, Transform parent) => Add<Image>(UI(name, parent));

    static Text Txt(string name, Transform parent, string text)
    {
        var t = Add<Text>(UI(name, parent));
        t.text = text;
        return t;
    }

    static TextMeshProUGUI Tmp(string name, Transform parent, string text)
    {
        var t = Add<TextMeshProUGUI>(UI(name, parent));
        t.text = text;
        return t;
    }

    /// <summary>A tappable button: an Image, a Button wired to the action, and the tap sound.</summary>
    static GameObject Btn(string name, Transform parent, Action onClick, string label = null)
    {
        var go = UI(name, parent);
        Add<Image>(go);
        Add<Button>(go).onClick.AddPersistentListener(() => onClick());
        Add<ButtonSound>(go);
        if (label != null) Tmp("Label", go.transform, label);
        return go;
    }

    static SpriteRenderer Sprite(string name, Transform parent, float alpha = 1)
    {
        var sr = Add<SpriteRenderer>(Node(name, parent));
        // Each renderer gets a blank Sprite named after its node, and alpha sets only the colour's
        // alpha.
        sr.sprite = new Sprite { name = name };
        sr.color = new Color(1, 1, 1, alpha);
        return sr;
    }

    static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Read at call time, so the button lambdas below reach ARGameManager only when clicked.
    /// </summary>
    static ARGameManager Game => managers.GetComponent<ARGameManager>();

    /// <summary>Builds the whole scene and wakes it, as Unity loads a scene.</summary>
    public static void Build()
    {
        // Every object and field value below is set between BeginLoad and EndLoad, so all
        // references are filled before the load closes.
        Engine.BeginLoad();

        // Must come before BuildSound, which parents the sound objects under managers.transform.
        managers = Node("GameManagers", null);
        var game = Add<ARGameManager>(managers);
        var android = Add<AndroidHandler>(managers);
        Add<GACustomEvents>(managers);
        Add<AdIntegrator>(managers);
        var fitness = Add<FitnessHandler>(managers);
        var integration = Add<IntegrationHandler>(managers);
        var cloud = Add<CloudSyncHandler>(managers);
        var settings = Add<SettingsHandler>(managers);
        var sound = BuildSound();

        // Must come before BuildArena, which points the arena's Billboard at camera.
        camera = BuildCamera();
        var arDevice = Node("ARCore Device", null);
        var session = Add<GoogleARCore.ARCoreSession>(arDevice);
        session.SessionConfig = new GoogleARCore.ARCoreSessionConfig { name = "SessionConfig" };

        // Sized to the screen and positioned at its centre, so a UI child at anchored position 0,
        // 0 sits in the middle of the screen.
        canvas = UI("Canvas", null, Screen.width, Screen.height, Screen.width / 2f, Screen.height / 2f);
        Transform c = canvas.transform;

        var detector = Add<GameArenaDetector>(Node("PlaneGenerator", null));
        network = Node("NetworkManager", null);
        var manager = Add<CustomNetworkManager>(network);
        var discovery = Add<CustomNetworkDiscovery>(network);

        // inspector values of the managers
        game.playerColors = PlayerColors;
        game.activatorDarkColors = PlayerColors.Select(Dark).ToArray();
        game.ActivatorGrey = new Color(0.3f, 0.3f, 0.3f, 1);
        game.nextDigit = "6";
        game.nextDigits = new List<string>();
        // Twelve sprites, with index 0 named Digit12 and the others after their index: i = 5 gives
        // "Digit5".
        game.sprites = Enumerable.Range(0, 12).Select(i => new Sprite { name = "Digit" + (i == 0 ? 12 : i) }).ToArray();
        android.SplashScreen = null;

        // screens, in the canvas's drawing order
        var splash = UI("SplashScreen", c, Screen.width, Screen.height);
        var warning = Inactive(UI("WarningPanel", c, Screen.width, Screen.height));
        Txt("WarningText", warning.transform, "Be aware of your surroundings while you play. Keep a clear area to run in.");
        // Player can tap this by its label "I UNDERSTAND" or by the name ContinueButton.
        Btn("ContinueButton", warning.transform, () => Game.DisplayHomePanel(), "I UNDERSTAND");
        game.warningPanel = warning;
        android.WarningPanel = warning;
        android.SplashScreen = splash;
        Txt("Logo", splash.transform, "RUSH AROUND");

        // The order of these calls sets the canvas's sibling order, which is also the order in
        // which Show prints the panels.
        game.homePanel = BuildHome(c);
        android.HomePanel = game.homePanel;
        game.modeSelectionPanel = BuildModeSelection(c);
        BuildMultiPlayer(c, game, manager, discovery);
        BuildDetection(c, game, detector);
        BuildPlay(c, game);
        BuildGameOver(c, game);
        game.settingsPanel = BuildSettings(c, settings, cloud, integration);
        game.activityPanel = BuildActivity(c, fitness);
        BuildPopups(c, fitness, integration);
        game.instructionPanel = Inactive(UI("HelpPanel", c, Screen.width, Screen.height));
        Txt("HelpText", game.instructionPanel.transform, "Place the clock on the floor, stand on the 6 and run to the numbers shown in the centre.");
        Btn("CloseHelpButton", game.instructionPanel.transform, () => Game.CloseInstructionPanel(false), "GOT IT");
        game.disconnectAlert = Inactive(UI("DisconnectAlert", c));
        Txt("AlertText", game.disconnectAlert.transform, "DISCONNECTED");
        Btn("AlertHomeButton", game.disconnectAlert.transform, () => Game.BackToHome(), "HOME");
        detector.cameraAlert = Inactive(UI("CameraAlert", c));
        Txt("AlertText", detector.cameraAlert.transform, "CAMERA PERMISSION NEEDED");
        Btn("OpenSettingsButton", detector.cameraAlert.transform, () => GameArenaDetector.instance.ShowCameraAlert(false), "OPEN SETTINGS");
        // An active text under the canvas that starts empty, so Show skips it until it is given
        // text.
        detector.debugText = Txt("DebugText", c, string.Empty);

        // the fade used between screens: child 1 is the inner ring
        var fade = Add<Image>(UI("FadePanel", c, Screen.width, Screen.height));
        // Starts fully transparent.
        fade.color = new Color(0, 0, 0, 0);
        var splashScript = Add<SplashScreenScript>(splash);
        splashScript.warningPanel = warning;
        splashScript.fadePanel = fade.gameObject;
        // Inner is larger than the 4096 square and carries no Image, only a RectTransform.
        var wipe = Inactive(UI("ScreenTransition", c, 4096, 4096));
        Img("Outer", wipe.transform);
        UI("Inner", wipe.transform, 4296, 4296);
        game.screenTransitionObject = (RectTransform)wipe.transform;
        // A plain node, not a UI rect, under the canvas.
        Add<Fps_Show>(Node("FpsCounter", c));

        // the AR side
        detector.FirstPersonCamera = camera.GetComponent<Camera>();
        detector.ARDevice = arDevice;
        detector.session = session;
        detector.sessionConfig = session.SessionConfig;
        detector.planeColor = Color.white;
        detector.randomLoadTexts = new[] { "Mapping the floor", "Saving the clock's place", "Almost there" };
        var plane = Node("DetectedPlane", null);
        Add<MeshRenderer>(plane);
        Add<GoogleARCore.Examples.Common.DetectedPlaneVisualizer>(plane);
        // The plane and the anchor reference are built as root objects and then turned into
        // prefabs for the detector to copy.
        Engine.MakePrefab(plane);
        detector.DetectedPlanePrefab = plane;
        var anchorRef = Node("AnchorReference", null);
        Engine.MakePrefab(anchorRef);
        detector.anchorReferencePrefab = anchorRef;
        game.gameArenaPrefab = BuildArena();
        game.bluePrintPrefab = BuildBluePrint();

        // Built last, before the load closes.
        BuildSamples();
        Engine.EndLoad();
    }

    static ARSoundManager BuildSound()
    {
        var go = Node("SoundManager", managers.transform);
        var sound = Add<ARSoundManager>(go);
        // Every source gets a blank clip named as given, and only the menu music has playOnAwake
        // set.
        AudioSource Source(string name, string clip, bool onAwake = false)
        {
            var s = Add<AudioSource>(Node(name, go.transform));
            s.clip = new AudioClip { name = clip };
            s.playOnAwake = onAwake;
            return s;
        }
        sound.menu = Source("MenuMusic", "menu theme", true);
        sound.bgm = Source("GameMusic", "game theme");
        sound.disperse = Source("Ambience", "crowd");
        sound.cheerSource = Source("Cheer", "cheer");
        sound.buttonTap = Source("ButtonTap", "tap");
        sound.swipe = Source("Swipe", "swipe");
        // The same blank clip object that the game music source holds.
        sound.bgmClip = sound.bgm.clip;
        // Five clips, named "cheer " followed by each phrase.
        sound.cheerClips = new[] { "amazing", "run faster", "keep going", "unbelievable", "perfect" }.Select(n => new AudioClip { name = "cheer " + n }).ToArray();
        sound.audioClips = new AudioClip[0];
        return sound;
    }

    static GameObject BuildCamera()
    {
        var go = Node("Main Camera", null);
        // The MainCamera tag is what makes Camera.main return this object, and Camera.main is what
        // Player.Walk moves.
        go.tag = "MainCamera";
        Add<Camera>(go);
        // The camera carries the collider, so the phone's position is what meets the tiles'
        // trigger boxes.
        Add<Collider>(go);
        Add<PlayerCollider>(go);
        // Tilted 45 degrees about x.
        go.transform.rotation = Quaternion.Euler(45, 0, 0);
        // Builds Main Camera/CameraCanvas/Overlays with three overlays under it, all inactive at
        // the start.
        var overlays = Node("Overlays", Node("CameraCanvas", go.transform).transform);
        Inactive(Node("ScanGroundOverlay", overlays.transform));
        Inactive(Node("SyncOverlay", overlays.transform));
        Inactive(Node("SaveOverlay", overlays.transform));
        return go;
    }

    /// <summary>
    /// Each call passes one less than its page count as the upper limit: 1 for home's two pages, 5
    /// for the six modes, and 2 for the three activity panels. The two relay buttons, PreviousRelay
    /// and NextRelay, carry the previous and next actions.
    /// </summary>
    static SwipeDetector Swipe(Transform parent, int upperLimit, Action previous, Action next)
    {
        var area = UI("SwipeArea", parent, Screen.width, Screen.height);
        var d = Add<SwipeDetector>(area);
        d.UpperLimit = upperLimit;
        d.startAnimation = true;
        d.prevButton = Add<Button>(UI("PreviousRelay", area.transform));
        d.prevButton.onClick.AddPersistentListener(() => previous());
        d.nextButton = Add<Button>(UI("NextRelay", area.transform));
        d.nextButton.onClick.AddPersistentListener(() => next());
        return d;
    }

    /// <summary>An indicator row: child 0 is the Mover, then one dot per page.</summary>
    static Transform Indicator(Transform parent, int dots)
    {
        var row = UI("SwipeIndicator", parent, 400, 40, 0, -700).transform;
        Img("Mover", row);
        // Dots are spread evenly from x -100 to 100. Two dots sit at -100 and 100, and six at
        // -100, -60, -20, 20, 60 and 100. Math.Max keeps a single dot at -100 instead of dividing
        // by zero.
        for (int i = 0; i < dots; i++) Img("Dot" + i, row).transform.localPosition = new Vector3(-100 + 200f * i / Math.Max(1, dots - 1), 0, 0);
        return row;
    }

    /// <summary>A round play button: its root and four rings are the five tinted Images, with a Button and a ButtonPointer.</summary>
    static GameObject PlayButton(string name, Transform parent, SwipeDetector detector, Action onClick)
    {
        // A 300 by 300 button at y -400 with no ButtonSound. Its ButtonPointer means Player.Tap
        // leaves the click to the ButtonPointer instead of invoking onClick.
        var go = UI(name, parent, 300, 300, 0, -400);
        Add<Image>(go);
        for (int i = 1; i <= 4; i++) Img("Ring" + i, go.transform);
        Add<Button>(go).onClick.AddPersistentListener(() => onClick());
        var pointer = Add<ButtonPointer>(go);
        pointer.hasSwipeArea = true;
        pointer.swipeDetector = detector;
        return go;
    }

    static GameObject BuildHome(Transform c)
    {
        var home = Inactive(UI("HomePanel", c, Screen.width, Screen.height));
        var h = Add<HomeScreenHandler>(home);
        // Swiping back selects with true and swiping forward with false.
        var detector = Swipe(home.transform, 1, () => HomeScreenHandler.instance.SetSelection(true), () => HomeScreenHandler.instance.SetSelection(false));
        detector.checkForActivePanels = true;
        // Overrides the startAnimation that Swipe set to true.
        detector.startAnimation = false;
        h.SwipeDetector = detector;

        var title = UI("RushARound", home.transform, 800, 300, 0, 0).transform;
        Img("Stroke", UI("Line", title).transform);
        foreach (string side in new[] { "Left", "Right" })
        {
            var half = Img("Panel", UI(side, title).transform);
            // Both words and the Desc line start at alpha 0, so Show leaves them out until
            // something makes them visible.
            Tmp("Word", half.transform, side == "Left" ? "RUSH" : "AROUND").color = new Color(1, 1, 1, 0);
        }
        Txt("Desc", title, "THE AR RUNNING GAME").color = new Color(1, 1, 1, 0);

        var mode = UI("Mode", home.transform, 800, 200, 0, -100).transform;
        Tmp("ModeTitle", mode, "SINGLE");
        Tmp("SubText", mode, "GAME MODE");
        var t2 = Tmp("ModeTitle2", mode, "MULTI");
        // MULTI and its subtitle sit 1800 units to the side of SINGLE, so in the home panel's
        // first state only one mode's title is placed near the middle.
        t2.transform.localPosition = new Vector3(1800, 55, 0);
        Tmp("SubText2", mode, "GAME MODE").transform.localPosition = new Vector3(1800, -55, 0);

        h.swipeIndicator = Indicator(home.transform, 2);
        // The indicator starts scaled to zero.
        h.swipeIndicator.localScale = Vector3.zero;
        var start = PlayButton("StartButton", home.transform, detector, () => Game.OnStartButtonClick());
        Tmp("StartText", start.transform, "START").color = Color.black;
        h.startButton = start.transform;

        // Matches the start button's size and position, with four rings named Ring0 to Ring3 where
        // the button's are Ring1 to Ring4.
        var ripple = UI("StartRipple", home.transform, 300, 300, 0, -400);
        for (int i = 0; i < 4; i++) Img("Ring" + i, ripple.transform);
        Add<ButtonAnimator>(ripple).animate = true;

        var bar = UI("SettingsBar", home.transform, 1000, 120, 0, 800).transform;
        // The bar buttons have no label and a transparent icon, so Player can reach them only by
        // object name, such as SettingsButton.
        void BarButton(string name, Action click) => Img("Icon", Btn(name, bar, click).transform).color = new Color(1, 1, 1, 0);
        BarButton("SettingsButton", () => Game.ShowSettings(true));
        BarButton("ActivityButton", () => Game.ShowActivityPanel(true));
        BarButton("LeaderboardButton", () => IntegrationHandler.instance.ShowLeaderboardUI());
        BarButton("AchievementsButton", () => IntegrationHandler.instance.ShowAchievementUI());
        h.settingsBar = bar;

        var removeAds = Btn("RemoveAdsButton", home.transform, () => SettingsHandler.instance.ShowBuyPremiumPanel(true), "REMOVE ADS");
        removeAds.transform.localPosition = new Vector3(0, -200, 0);
        h.removeAdsButton = removeAds.transform;
        // The IPhoneXHandler is given a height of 60 and no width.
        Add<IPhoneXHandler>(removeAds).sizeDelta = new Vector2(0, 60);
        Add<PositionHandler>(title.gameObject);
        return home;
    }

    /// <summary>
    /// The order here is the mode index: modes, both description lists and the badge rows follow
    /// it.
    /// </summary>
    static readonly string[] ModeNames = { "TIK TOK MINUTE", "PICK KWIK", "DEFUSE RUN", "FOUR GO", "RESCUE TIME", "KRAZY KLOK" };

    /// <summary>
    /// The same order as ModeNames, one rule each.
    /// </summary>
    static readonly string[] ModeRules =
    {
        "Run to as many numbers as you can in 60 seconds",
        "Pick up the number at the centre, then run to it",
        "Reach the ticking number before it goes off",
        "Reach each number within 4 seconds",
        "Run the ten numbers as fast as you can",
        "The dial turns after every number: 60 seconds"
    };

    static GameObject BuildModeSelection(Transform c)
    {
        var panel = Inactive(UI("ModeSelectionPanel", c, Screen.width, Screen.height));
        var m = Add<ModeSelectionHandler>(panel);
        Tmp("Title", panel.transform, "SINGLE PLAYER");
        var detector = Swipe(panel.transform, 5, () => ModeSelectionHandler.instance.SetSelection(true), () => ModeSelectionHandler.instance.SetSelection(false));
        m.swipeDetector = detector;

        var modes = UI("Modes", panel.transform, Screen.width, 400).transform;
        m.modes = ModeNames.Select((n, i) =>
        {
            // Mode0 is centred and every other mode waits 1500 units to the side.
            var mode = UI("Mode" + i, modes, 800, 300, i == 0 ? 0 : 1500, 0);
            Tmp("ModeTitle", mode.transform, n);
            return mode.transform;
        }).ToArray();

        var play = PlayButton("PlayButton", panel.transform, detector, () => Game.InitializeARMode());
        Tmp("StartText", play.transform, "PLAY").color = Color.black;
        // A Lock image inside the play button starts hidden.
        Inactive(Img("Lock", play.transform).gameObject);
        m.playButton = play.transform;
        m.swipeIndicator = Indicator(panel.transform, 6);

        Transform Descriptions(string name, Func<int, string> text)
        {
            var box = UI(name, panel.transform, 900, 200, 0, -150).transform;
            // Six descriptions each, and only Description0 starts opaque, so Show lists just the
            // first rule until another is faded in.
            for (int i = 0; i < 6; i++) Tmp("Rule", UI("Description" + i, box).transform, text(i)).color = new Color(1, 1, 1, i == 0 ? 1 : 0);
            return box;
        }
        m.singlePlayerDescriptions = Descriptions("SinglePlayerDescriptions", i => ModeRules[i]);
        // Each multiplayer rule is the single-player rule with the first-to-10 sentence in front.
        m.multiPlayerDescriptions = Descriptions("MultiPlayerDescriptions", i => "First to 10 points wins. " + ModeRules[i]);
        var best = UI("BestBox", panel.transform, 300, 100, 0, -600);
        Tmp("BestLabel", best.transform, "BEST");
        m.bestText = Tmp("BestText", UI("BestInner", best.transform).transform, "0");
        var lockText = Tmp("LockDescription", panel.transform, string.Empty);
        // The lock description is transparent, empty and inactive at the start.
        lockText.color = new Color(1, 1, 1, 0);
        m.lockDesc = Inactive(lockText.gameObject);
        m.TextColor = Color.white;
        m.unlockTexts = new string[0];
        Btn("ModeBackButton", panel.transform, () => Game.ModePanelBackButton(), "BACK");
        return panel;
    }

    static void BuildMultiPlayer(Transform c, ARGameManager game, CustomNetworkManager manager, CustomNetworkDiscovery discovery)
    {
        // Holds three children: MainPanel, which is active, and LobbyPanel and
        // MultiPlayerGamePanel, which are hidden.
        var panel = Inactive(UI("MultiPlayerPanel", c, Screen.width, Screen.height));
        game.multiPlayerPanel = panel;
        var main = UI("MainPanel", panel.transform, Screen.width, Screen.height);
        Btn("HostGameButton", main.transform, () => Game.OnPlayerHost(), "HOST");
        Btn("JoinGameButton", main.transform, () => Game.OnPlayerJoin(), "JOIN");
        Btn("MultiBackButton", main.transform, () => Game.BackToHome(), "BACK");

        var lobby = Inactive(UI("LobbyPanel", panel.transform, Screen.width, Screen.height));
        game.lobbyPanel = lobby;
        var searching = Tmp("SearchingText", lobby.transform, "SEARCHING FOR GAMES");
        Add<AvailableTexAnimator>(searching.gameObject);
        discovery.instructionText = searching.gameObject;
        discovery.discoveredNetworkParent = UI("Games", lobby.transform, 900, 900).transform;
        game.field = Add<InputField>(UI("AddressField", lobby.transform));
        Btn("ConnectButton", lobby.transform, () => Game.ConnectToServer(), "CONNECT");
        // A root UI node made into a prefab, carrying two empty texts named DeviceName and
        // GameMode.
        var entry = Node("FoundGame", null, true);
        Add<Image>(entry);
        Add<Button>(entry);
        Txt("DeviceName", entry.transform, string.Empty);
        Txt("GameMode", entry.transform, string.Empty);
        Engine.MakePrefab(entry);
        discovery.discoveredNetworkPrefab = entry;

        var gamePanel = Inactive(UI("MultiPlayerGamePanel", panel.transform, Screen.width, Screen.height));
        game.multiPlayerGamePanel = gamePanel;
        Img("SideGradient", UI("GradientPanel", gamePanel.transform).transform);
        Tmp("GameModeText", gamePanel.transform, string.Empty);
        var objects = UI("GameObjects", gamePanel.transform);
        var scores = Add<MultiPlayerScoreHandler>(UI("Players", objects.transform));
        // Four slots, each with Score as child 0 and Image as child 1.
        scores.players = Enumerable.Range(0, 4).Select(i =>
        {
            var p = UI("Player" + i, scores.transform);
            Add<Image>(p);
            Tmp("Score", p.transform, "0");
            Img("Image", p.transform);
            return p.transform;
        }).ToArray();
        // Reads each slot's child 0, so the Score text must stay the first child.
        game.twoPlayerScoreText = scores.players.Select(p => p.GetChild(0).GetComponent<TextMeshProUGUI>()).ToArray();

        // the lobby once connected: who is in, and the start button with the player count
        var join = Inactive(UI("MultiplayerJoinPanel", c, Screen.width, Screen.height));
        game.MultiplayerJoinPanel = join;
        Tmp("GameMode", join.transform, string.Empty);
        UI("Parent", join.transform, 900, 900);
        var startButton = UI("MultiplayerStartButton", join.transform, 300, 300, 0, -600);
        Add<Image>(startButton);
        for (int i = 1; i <= 3; i++) Img("Ring" + i, startButton.transform);
        Img("Runner", startButton.transform);
        Txt("Text", startButton.transform, "WAITING FOR PLAYERS");
        // There is no ButtonPointer here, so Player.Tap invokes this click itself, and
        // CustomNetworkManager.instance is looked up when it is clicked.
        Add<Button>(startButton).onClick.AddPersistentListener(() => CustomNetworkManager.instance.StartMultiplayerARGame());
        Add<ButtonSound>(startButton);
        Btn("LeaveLobbyButton", join.transform, () => Game.MultiPlayerBackButton(), "LEAVE");
        game.multiplayerButton = startButton;

        // The You marker and the HOST text start hidden in each entry.
        var playerEntry = Node("PlayerEntry", null, true);
        Img("Colour", playerEntry.transform);
        Inactive(Img("You", playerEntry.transform).gameObject);
        var names = UI("Parent", playerEntry.transform);
        Txt("Name", names.transform, string.Empty);
        Inactive(Txt("Host", names.transform, "HOST").gameObject);
        Engine.MakePrefab(playerEntry);
        game.MultiplayerJoinPrefab = playerEntry;

        // A root prefab carrying NetworkTransmissionScript. Player's peer commands look for this
        // component among root objects by its connection.
        var player = Node("Player", null);
        Add<NetworkTransmissionScript>(player);
        Add<FollowCamera>(player);
        Engine.MakePrefab(player);
        manager.playerPrefab = player;
    }

    static void BuildDetection(Transform c, ARGameManager game, GameArenaDetector detector)
    {
        var panel = Inactive(UI("DetectionPanel", c, Screen.width, Screen.height));
        game.detectionPanel = panel;
        game.RedoDetectionButton = Inactive(Btn("RedoDetectionButton", panel.transform, () => Game.RedoDetection(), "REDO"));
        var place = Inactive(Btn("PlaceButton", panel.transform, () => Game.PlaceClock(true), "PLACE"));
        // Adding a ButtonPointer after Btn means Player.Tap does not invoke PLACE's onClick
        // directly.
        Add<ButtonPointer>(place);
        game.placeObjectButton = place;
        // Built by hand so that its Text label sits under Content. Player.Tappable still climbs
        // from "HOST" to this Button, and when both this and the lobby's HOST button are active,
        // the one earlier in the canvas is tapped.
        var host = Inactive(UI("HostButton", panel.transform));
        Add<Image>(host);
        var inner = UI("Content", host.transform);
        Img("Icon", inner.transform);
        Txt("Label", inner.transform, "HOST");
        Add<Button>(host).onClick.AddPersistentListener(() => Game.MapLocation());
        Add<ButtonSound>(host);
        game.hostButton = host;
        Btn("DetectionBackButton", panel.transform, () => Game.BackButtonAction(), "BACK");

        // the instruction banner: its title, and the BG with the icon, the instruction and the OK button
        var ui = Inactive(UI("InstructionUI", c, Screen.width, 600));
        var loading = UI("LoadingText", ui.transform);
        var title = Txt("Title", loading.transform, string.Empty);
        game.loadingText = loading;
        var bg = UI("BG", ui.transform, 1000, 400, 0, -450);
        Img("Icon", bg.transform);
        game.instructionText = Txt("InstructionText", bg.transform, string.Empty);
        Add<InstructionTextAnimation>(game.instructionText.gameObject).continuous = true;
        // The OK button's own listener does nothing, and its ButtonPointer is marked as an
        // instruction and points at the banner title.
        var ok = Inactive(Btn("OkButton", bg.transform, () => { }, "OK"));
        var pointer = Add<ButtonPointer>(ok);
        pointer.isInstruction = true;
        pointer.mainText = title.gameObject;
        // The black background is inactive and starts fully transparent.
        game.blackBG = Inactive(Add<Image>(UI("BlackBG", c, Screen.width, Screen.height)).gameObject);
        game.blackBG.GetComponent<Image>().color = new Color(0, 0, 0, 0);
    }

    static void BuildPlay(Transform c, ARGameManager game)
    {
        var single = Inactive(UI("SinglePlayerGamePanel", c, Screen.width, Screen.height));
        game.singlePlayerGamePanel = single;
        Img("SideGradient", UI("GradientPanel", single.transform).transform);
        var objects = UI("GameObjects", single.transform);
        game.TimerText = Txt("TimerText", objects.transform, "00:00");
        Tmp("GameModeText", objects.transform, string.Empty);
        game.ScoreText = Tmp("Score", objects.transform, "0");

        // One button holding three texts, START, WAITING FOR OTHERS and an empty timer. Its
        // ButtonPointer keeps Player.Tap from calling Tapped directly.
        var tap = Inactive(UI("TapButton", c, 300, 300, 0, -600));
        Add<Image>(tap);
        Img("Ring1", tap.transform);
        Img("Ring2", tap.transform);
        Txt("StartText", tap.transform, "START");
        Txt("WaitingText", tap.transform, "WAITING FOR OTHERS");
        Txt("TimerText", tap.transform, string.Empty);
        Add<Button>(tap).onClick.AddPersistentListener(() => Game.Tapped());
        Add<ButtonPointer>(tap);
        game.tapButton = tap;

        // The pick-up image and the tint both start inactive.
        game.pickUpObject = Inactive(Add<Image>(UI("PickUpObject", c)).gameObject);
        Txt("Number", game.pickUpObject.transform, string.Empty);
        game.tint = Inactive(Add<Image>(UI("Tint", c, Screen.width, Screen.height)).gameObject);
        var cheer = Inactive(UI("CheerUpText", c));
        Add<Text>(cheer);
        Img("Burst", cheer.transform);
        game.cheerUpText = cheer;
    }

    static void BuildGameOver(Transform c, ARGameManager game)
    {
        // FreeStats is active and PremiumStats hidden, so the upsell shows first.
        var over = Inactive(UI("GameOverPanel", c, Screen.width, Screen.height));
        game.gameOverPanel = over;
        var stats = UI("Stats", over.transform);
        var free = UI("FreeStats", stats.transform);
        Tmp("Upsell", free.transform, "GO PREMIUM FOR YOUR RUN'S DETAILS");
        Add<ProceduralImage>(UI("Frame", free.transform));
        var premium = Inactive(UI("PremiumStats", stats.transform));
        var parent = UI("Parent", premium.transform);
        foreach (string n in new[] { "Distance", "Duration", "Calories" })
        {
            var row = UI(n, parent.transform);
            Txt("Label", row.transform, n.ToUpper());
            Txt("Measured", row.transform, string.Empty);
        }
        // There is no ButtonPointer, so a tap on PLAY AGAIN invokes ReplayGame directly.
        var again = UI("PlayAgain", over.transform, 300, 300, 0, -500);
        Add<Image>(again);
        for (int i = 1; i <= 3; i++) Img("Ring" + i, again.transform);
        Img("Runner", again.transform);
        Tmp("Text", again.transform, "PLAY AGAIN");
        Add<Button>(again).onClick.AddPersistentListener(() => Game.ReplayGame());
        Add<ButtonSound>(again);
        var single = UI("SinglePlayer", over.transform);
        Txt("Text", single.transform, "SCORE");
        Txt("Score", single.transform, "0");
        Txt("BestScore", single.transform, string.Empty);
        var multi = UI("MultiPlayer", over.transform);
        UI("Parent", multi.transform);
        Tmp("Result", multi.transform, string.Empty);
        Btn("GameOverHomeButton", over.transform, () => Game.GameOverBackButton(), "HOME");

        // One row prefab is used both as the multiplayer result prefab and as the player info
        // prefab.
        var result = Node("ResultRow", null, true);
        Img("Colour", result.transform);
        Img("Bar", result.transform);
        Txt("Score", result.transform, "0");
        Txt("DeviceName", result.transform, string.Empty);
        Inactive(Img("Flag", result.transform).gameObject);
        Inactive(Img("FadeLine", result.transform).gameObject);
        Engine.MakePrefab(result);
        game.MultiplayerResultPrefab = result;
        game.playerInfoPrefab = result;
    }

    static GameObject BuildSettings(Transform c, SettingsHandler settings, CloudSyncHandler cloud, IntegrationHandler integration)
    {
        var panel = Inactive(UI("SettingsPanel", c, Screen.width, Screen.height));
        Tmp("Title", panel.transform, "SETTINGS");
        var mute = UI("MuteButton", panel.transform);
        Add<ProceduralImage>(mute);
        Tmp("Label", mute.transform, "MUTE");
        // Built by hand with a ProceduralImage instead of an Image.
        Add<Button>(mute).onClick.AddPersistentListener(() => SettingsHandler.instance.OnMuteButtonClick());
        Add<ButtonSound>(mute);
        settings.muteButton = mute.transform;
        settings.buyButton = Btn("BuyPremiumButton", panel.transform, () => SettingsHandler.instance.ShowBuyPremiumPanel(true), "GO PREMIUM").transform;
        Btn("ProfileButton", panel.transform, () => SettingsHandler.instance.ShowProfilePanel(true), "PROFILE");
        Btn("MoreGamesButton", panel.transform, () => SettingsHandler.instance.OnMoreGamesButtonClick(), "MORE GAMES");
        Btn("TwitterButton", panel.transform, () => SettingsHandler.instance.OnTwitterButtonClick(), "TWITTER");
        Btn("FacebookButton", panel.transform, () => SettingsHandler.instance.OnFacebookButtonClick(), "FACEBOOK");
        var sync = UI("CloudSyncButton", panel.transform);
        Add<ProceduralImage>(sync);
        cloud.CloudSyncText = Tmp("CloudSyncText", sync.transform, "CLOUD SYNC OFF");
        cloud.color = PlayerColors[1];
        // Toggles through the cloud handler captured here, not through an instance looked up at
        // click time.
        Add<Button>(sync).onClick.AddPersistentListener(() => cloud.ToggleCloudSync());
        Add<ButtonSound>(sync);
        Btn("CloseSettingsButton", panel.transform, () => Game.ShowSettings(false), "CLOSE");

        // the premium panel, over the settings
        var buy = Inactive(UI("BuyPremiumPanel", c, Screen.width, Screen.height));
        settings.buyPremiumPanel = buy;
        var stripes = Add<BuyPremiumAnimator>(buy);
        stripes.darkGreen = (RectTransform)UI("DarkGreen", buy.transform, 1768, 200).transform;
        stripes.lightGreen = (RectTransform)UI("LightGreen", buy.transform, 1768, 200).transform;
        Tmp("Title", buy.transform, "GO PREMIUM: NO ADS, YOUR RUN'S DETAILS");
        var iap = Add<IAPHandler>(buy);
        iap.priceText = Tmp("Price", buy.transform, string.Empty);
        Btn("PurchaseButton", buy.transform, () => iap.BuyPremium(), "BUY");
        Btn("RestoreButton", buy.transform, () => iap.RestoreProduct(), "RESTORE");
        Btn("ClosePremiumButton", buy.transform, () => SettingsHandler.instance.ShowBuyPremiumPanel(false), "CLOSE");
        // A loading overlay inside the premium panel, inactive until used.
        var loading = Inactive(UI("LoadingPanel", buy.transform, Screen.width, Screen.height));
        var hops = Add<LoadingPanelAnimation>(loading);
        hops.mover = Img("Mover", loading.transform).transform;
        hops.parent = UI("Spots", loading.transform, 600, 600).transform;
        // Four 50 by 50 spots at the corners: i = 0 at (-200, -200), 1 at (200, -200), 2 at (-200,
        // 200) and 3 at (200, 200).
        for (int i = 0; i < 4; i++) UI("Spot" + i, hops.parent, 50, 50, i % 2 == 0 ? -200 : 200, i < 2 ? -200 : 200);
        hops.homeBase = Img("HomeBase", loading.transform).transform;
        iap.loadingPanel = loading;

        // the profile panel: child 1 the locked notice, child 2 the stats
        var profile = Inactive(UI("ProfilePanel", c, Screen.width, Screen.height));
        settings.profilePanel = profile;
        var handler = Add<ProfileHandler>(profile);
        var figure = Img("Figure", profile.transform);
        Tmp("Locked", profile.transform, "PLAY A GAME TO SEE YOUR STATS");
        var statsBox = UI("Stats", profile.transform);
        handler.Image = figure;
        handler.InnerImage = Img("Inner", figure.transform);
        handler.playerName = Tmp("PlayerName", profile.transform, string.Empty);
        handler.subText = Tmp("SubText", profile.transform, string.Empty);
        // Six stat texts, each starting at "0" and named after its label.
        handler.statsText = new[] { "GAMES", "DAYS", "STREAK", "DISTANCE", "CALORIES", "DURATION" }
            .Select(n => Tmp(n, statsBox.transform, "0")).ToArray();
        handler.handler = integration;
        handler.sprites = new[] { new Sprite { name = "runner" }, new Sprite { name = "runner 2" } };
        handler.inner_sprites = new[] { new Sprite { name = "inner" }, new Sprite { name = "inner 2" } };
        var color = UI("ColorButton", profile.transform);
        handler.colorButton = Add<ProceduralImage>(color);
        Add<Button>(color).onClick.AddPersistentListener(() => ProfileHandler.instance.SetColor());
        Add<ButtonSound>(color);
        var share = Btn("ShareButton", profile.transform, () => ProfileHandler.instance.Share(), "SHARE");
        Add<ProceduralImage>(UI("Frame", share.transform));
        var gender = Btn("FigureButton", profile.transform, () => ProfileHandler.instance.SetGender(), "FIGURE");
        var close = Btn("CloseProfileButton", profile.transform, () => SettingsHandler.instance.ShowProfilePanel(false), "CLOSE");
        // Share now has a ProceduralImage on itself beside Btn's Image, as well as on its Frame
        // child.
        share.AddComponent<ProceduralImage>();
        // The three buttons, in the order share, figure, close.
        handler.Objects = new[] { share, gender, close };
        return panel;
    }

    // badge thresholds per activity row, as FitnessHandler unlocks them
    static readonly string[][] Badges =
    {
        new[] { "15", "20", "25", "30" }, new[] { "10", "15", "20", "25" }, new[] { "10", "20", "30", "40" },
        new[] { "25", "50", "100", "150" }, new[] { "40s", "30s", "25s", "20s" }, new[] { "10", "15", "20", "25" },
        new[] { "10", "25", "50", "100" }, new[] { "50", "100", "250", "500" }, new[] { "3", "7", "14", "30" }
    };

    /// <summary>
    /// Nine row titles that go with Badges row by row. Index 4, RESCUE TIME, is the row whose
    /// values are times.
    /// </summary>
    static readonly string[] BadgeRows = { "TIK TOK MINUTE", "PICK KWIK", "DEFUSE RUN", "FOUR GO", "RESCUE TIME", "KRAZY KLOK", "MULTIPLAYER GAMES", "GAMES PLAYED", "BEST STREAK" };

    static GameObject BuildActivity(Transform c, FitnessHandler fitness)
    {
        var panel = Inactive(UI("ActivityPanel", c, Screen.width, Screen.height));
        // Added directly, and handed to the fitness handler before the panel's children exist.
        var a = panel.AddComponent<ActivityHandler>();
        fitness.activityHandler = a;

        var header = UI("Header", panel.transform, 900, 100, 0, 800).transform;
        Img("Underline", header);
        string[] tabs = { "BADGES", "LEVELS", "STATS" };
        for (int i = 0; i < 3; i++)
        {
            // The copy is needed because a for loop's variable is shared by every closure. Without
            // it each tab would call AnimatePanel(3). The tabs sit at x -300, 0 and 300.
            int index = i;
            var tab = Tmp(tabs[i] + "Tab", header, tabs[i]);
            tab.transform.localPosition = new Vector3(-300 + 300 * i, 0, 0);
            tab.gameObject.AddComponent<Button>().onClick.AddPersistentListener(() => a.AnimatePanel(index));
            tab.gameObject.AddComponent<ButtonSound>();
        }
        a.header = header;
        a.darkColor = new Color(0.1f, 0.1f, 0.1f, 1);
        a.lightColor = new Color(0.6f, 0.6f, 0.6f, 1);

        // Builds ScrollView with a Scrollbar Vertical and a Viewport/Content chain, and returns
        // Content for the rows.
        Transform Scroll(Transform panelT)
        {
            var view = UI("ScrollView", panelT, 1000, 1400).transform;
            Add<Scrollbar>(UI("Scrollbar Vertical", view));
            return UI("Content", UI("Viewport", view).transform).transform;
        }

        var badges = UI("BadgesPanel", panel.transform, Screen.width, 1500).transform;
        a.activityScrollContent = Scroll(badges);
        for (int row = 0; row < Badges.Length; row++)
        {
            var entry = UI("Row" + row, a.activityScrollContent);
            Tmp("Title", entry.transform, BadgeRows[row]);
            var parent = UI("Parent", entry.transform).transform;
            foreach (string value in Badges[row])
            {
                // Each badge is named after its value, so a row's four badges are Badge15, Badge20
                // and so on.
                var badge = UI("Badge" + value, parent);
                var face = Img("Face", badge.transform);
                Img("Ring", face.transform);
                var label = Img("Label", face.transform);
                // Only the RESCUE TIME row reads UNDER, because its values are times to beat.
                Tmp("Kind", label.transform, row == 4 ? "UNDER" : "SCORE");
                Tmp("Value", label.transform, value);
                Tmp("Name", badge.transform, BadgeRows[row] + " " + value);
            }
        }

        var levels = UI("LevelsPanel", panel.transform, Screen.width, 1500).transform;
        a.levelScrollContent = Scroll(levels);
        // Eight levels, given as value and unit pairs in the same order as levelNames.
        string[][] levelValues = { new[] { "100", "METERS" }, new[] { "250", "METERS" }, new[] { "500", "METERS" }, new[] { "1", "MILE" }, new[] { "2.5", "MILES" }, new[] { "5", "MILES" }, new[] { "10", "MILES" }, new[] { "25", "MILES" } };
        string[] levelNames = { "BABY'S OUT", "AMAZE-RUNNER", "'FEET'S OF FURY", "LONG WALK HOME", "SOLE SURVIVOR", "HOLY FIT", "LONG DISTANCE RELAY-TIONSHIP", "A RUN TO REMEMBER" };
        for (int i = 0; i < levelValues.Length; i++)
        {
            var entry = UI("Level" + i, a.levelScrollContent);
            var face = Img("Face", UI("Badge", entry.transform).transform);
            Img("Ring", face.transform);
            var label = Img("Label", face.transform);
            Tmp("Unit", label.transform, levelValues[i][1]);
            Tmp("Value", label.transform, levelValues[i][0]);
            Tmp("Name", UI("Title", entry.transform).transform, levelNames[i]);
        }
        // A progress bar at y 650 inside the levels panel, with Fill, Mask and a Knob carrying the
        // Runner and an empty Distance text.
        var bar = UI("LevelBar", levels, 900, 50, 0, 650).transform;
        var fill = UI("Fill", bar, 900, 50).transform;
        var mask = UI("Mask", fill, 900, 50).transform;
        Img("From", mask);
        Img("To", mask);
        Tmp("Distance", Img("Runner", UI("Knob", fill).transform).transform, string.Empty);
        a.levelBar = bar;

        var stats = UI("StatsPanel", panel.transform, Screen.width, 1500).transform;
        // Eight empty stat texts named after what they hold.
        a.statsText = new[] { "TotalDistance", "TotalDuration", "GamesPlayed", "DaysActive", "BestStreak", "TodayDistance", "TodayDuration", "TodayGames" }
            .Select(n => Tmp(n, stats, string.Empty)).ToArray();
        // Ordered to match the tab indices 0 to 2 passed to AnimatePanel.
        a.panels = new[] { badges, levels, stats };
        // Both swipe directions call the same AnimateOnSwipe.
        a.detector = Swipe(panel.transform, 2, () => a.AnimateOnSwipe(), () => a.AnimateOnSwipe());
        Btn("CloseActivityButton", panel.transform, () => Game.ShowActivityPanel(false), "CLOSE");
        return panel;
    }

    static void BuildPopups(Transform c, FitnessHandler fitness, IntegrationHandler integration)
    {
        // Each popup lives in a full-screen inactive holder and starts scaled to zero. A
        // recordName of "Record" gets NEW ACHIEVEMENT, and any other gets LEVEL UP.
        GameObject Popup(string holder, string name, string recordName, Action share, Action close)
        {
            var box = Inactive(UI(holder, c, Screen.width, Screen.height));
            var popup = UI(name, box.transform, 800, 1000);
            popup.transform.localScale = Vector3.zero;
            Btn("ShareButton", popup.transform, share, "SHARE");
            var panel = Img("Panel", popup.transform);
            var content = UI("Content", panel.transform);
            var icon = Img("Icon", content.transform);
            var iconInner = Img("IconInner", Img("IconBG", icon.transform).transform);
            Txt("Kind", iconInner.transform, string.Empty);
            Txt("Value", iconInner.transform, string.Empty);
            Tmp("AchievementText", content.transform, string.Empty);
            Tmp(recordName, content.transform, recordName == "Record" ? "NEW ACHIEVEMENT" : "LEVEL UP");
            var closeButton = UI("ClosePopupButton", panel.transform);
            Add<ProceduralImage>(closeButton);
            Add<Button>(closeButton).onClick.AddPersistentListener(() => close());
            Add<ButtonSound>(closeButton);
            return popup;
        }
        fitness.achievementUnlocked = Popup("AchievementPopup", "AchievementUnlocked", "Record", () =>
        {
            // The share panel is closed before the screenshot share is called.
            fitness.ShareAchievementPanel(false);
            integration.ShareScreenShotUsingShareSheet("I unlocked an achievement in RushARound!");
        }, () => fitness.ShowAchievementUnlocked(false));
        fitness.levelUpgraded = Popup("LevelPopup", "LevelUpgraded", "Level", () =>
        {
            fitness.ShareLevelPanel(false);
            integration.ShareScreenShotUsingShareSheet("I levelled up in RushARound!");
        }, () => fitness.ShowlevelUpgraded(false));
    }

    /// <summary>A tile of the clock: its layers, highlight rings, indicator, digit mask and defuse timer,
    /// and a trigger box reaching up and outward from the tile (the phone stands above it).</summary>
    static void Tile(Transform activators, int hour)
    {
        // The tile's name and tag are both the hour as text, such as "12" or "3".
        var tile = Node(hour.ToString(), activators);
        tile.tag = hour.ToString();
        // Hour 12 gives angle 0 and hour 3 gives pi/2. The position is inward times -3, which is
        // (sin, 0, cos) times 3: hour 12 sits at (0, 0, 3), hour 3 at (3, 0, 0) and hour 6 at
        // about (0, 0, -3).
        float angle = (float)(hour % 12 * Math.PI / 6);
        var inward = new Vector3(-(float)Math.Sin(angle), 0, -(float)Math.Cos(angle));
        tile.transform.localPosition = inward * -ClockRadius;
        // The tile faces the centre, with up set to -y.
        tile.transform.localRotation = Quaternion.LookRotation(inward, new Vector3(0, -1, 0));
        // Tiles start scaled to zero.
        tile.transform.localScale = Vector3.zero;
        // The same grey as ActivatorGrey in Build.
        Add<SpriteRenderer>(tile).color = new Color(0.3f, 0.3f, 0.3f, 1);
        var box = Add<BoxCollider>(tile);
        // The box spans local z from 0 to -50 and is 3.5 units square across.
        box.center = new Vector3(0, 0, -25);
        box.size = new Vector3(3.5f, 3.5f, 50);
        foreach (string layer in new[] { "Layer1", "Layer2", "Layer3", "Layer4" }) Sprite(layer, tile.transform);
        // The highlight animation, with its ground rings and ports, starts inactive. Its sparks
        // start at alpha 0.
        var anim = Inactive(Node("Animation", tile.transform));
        Add<HighlightAnimation>(anim);
        var ground = Node("Ground", anim.transform);
        for (int i = 0; i < 3; i++) Sprite("Ring" + i, ground.transform);
        var port = Node("Port", anim.transform);
        for (int i = 0; i < 4; i++) Sprite("Spark" + i, port.transform, 0);
        Inactive(Sprite("Indicator", tile.transform).gameObject);
        Inactive(Sprite("BlurImage", tile.transform).gameObject);
        var mask = Sprite("Mask", tile.transform);
        Add<SpriteMask>(mask.gameObject);
        Inactive(Sprite("StartMask", tile.transform).gameObject);
        // Fuse is child 0 and Bomb child 1, with Countdown under Bomb. Player.Clock reads the
        // countdown by these indices.
        var defuse = Inactive(Node("Defuse", tile.transform));
        Sprite("Fuse", defuse.transform);
        Sprite("Bomb", defuse.transform);
        Add<TextMeshPro>(Node("Countdown", defuse.transform.GetChild(1)));
        Add<TileAnimation>(tile);
    }

    static GameObject BuildArena()
    {
        var arena = Node("GameArena", null);
        Add<AnimateClock>(arena);
        // Must stay child 0 of the arena, because Player.Walk and Player.Clock reach the clock
        // with GetChild(0).
        var clock = Node("GameObject", arena.transform);
        var activators = Node("Activators", clock.transform);
        // Built in the order 12, 1 … 11, so each tile's child index equals its hour modulo 12.
        foreach (int hour in new[] { 12, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }) Tile(activators.transform, hour);

        var pick = Node("PickUpAndDrop", clock.transform);
        // The Cylinder is child 0 of PickUpAndDrop and Number is its child 0; Player reads both by
        // these indices. The cylinder starts inactive.
        var cylinder = Inactive(Node("Cylinder", pick.transform));
        cylinder.tag = "Packet";
        Add<MeshRenderer>(cylinder).materials = new[] { new Material { name = "Packet" } };
        var cylBox = Add<BoxCollider>(cylinder);
        // The pick-up's collider is 1 by 4 by 1.
        cylBox.size = new Vector3(1, 4, 1);
        Add<CylinderHandler>(cylinder);
        Add<TextMeshPro>(Node("Number", cylinder.transform));

        var arrows = Node("Arrows", clock.transform);
        // Four arrows at the quarter hours, each with three chevrons and its animation switched
        // on.
        foreach (string n in new[] { "12", "3", "6", "9" })
        {
            var arrow = Node(n, arrows.transform);
            for (int i = 0; i < 3; i++) Sprite("Chevron" + i, arrow.transform);
            var a = Add<ArrowAnimation>(arrow);
            a.animate = true;
        }

        var ripples = Node("Ripples", clock.transform);
        var rippleEffect = Add<RippleEffectHandler>(ripples);
        // Position i matches the tile for hour i, with 0 for 12: i = 3 gives (3, 0, 0), the same
        // point as tile 3.
        rippleEffect.positions = Enumerable.Range(0, 12).Select(i => new Vector3((float)Math.Sin(i * Math.PI / 6), 0, (float)Math.Cos(i * Math.PI / 6)) * ClockRadius).ToArray();
        // The ripple prefab is a root object whose line starts at alpha 0 and whose circle starts
        // inactive.
        var ripple = Node("Ripple", null);
        Sprite("Line", ripple.transform, 0);
        Inactive(Sprite("Circle", ripple.transform).gameObject);
        Add<LineAnimation>(ripple);
        Engine.MakePrefab(ripple);
        rippleEffect.ripplePrefab = ripple;

        var next = Node("Next", arena.transform);
        var go = Node("GoToDigit", next.transform);
        var digit = Add<TextMeshPro>(go);
        Node("Plate", go.transform);
        // GoToDigit starts inactive, so the clock line in Show has no digit until the game turns
        // it on.
        Inactive(go);
        var shadow = Add<CopyTextAnimation>(Node("Shadow", go.transform));
        Add<TextMeshPro>(shadow.gameObject);
        // The shadow's CopyTextAnimation points at the GoToDigit text.
        shadow.text = digit;
        var dial = Inactive(Node("DialAnimation", next.transform));
        Add<DialAnimation>(dial);
        Node("Face", dial.transform);
        Node("Button", dial.transform);

        // The dots, confetti and billboard start inactive together under StaticGameObjects.
        var statics = Inactive(Node("StaticGameObjects", arena.transform));
        var outer = Node("OuterDots", statics.transform);
        for (int i = 0; i < 4; i++) Img("Dot" + i, outer.transform);
        Add<OuterDotAnimation>(outer);
        var inner = Node("InnerDots", statics.transform);
        for (int i = 0; i < 4; i++) Img("Dot" + i, inner.transform);
        // The inner dots are the set with left turned on.
        Add<OuterDotAnimation>(inner).left = true;
        var particles = Node("Confetti", statics.transform);
        Add<ParticleSystem>(particles);
        Add<ARParticleHandler>(particles);
        // The billboard looks at the camera made earlier in Build.
        Add<LookAtScript>(Node("Billboard", statics.transform)).refObject = camera;

        Engine.MakePrefab(arena);
        return arena;
    }

    static GameObject BuildBluePrint()
    {
        // The blueprint's mask at half alpha and its inner clock both start scaled to zero. Its
        // twelve activators are named 0 to 11, unlike the arena's 12, 1 … 11.
        var print = Node("BluePrint", null);
        var clock = Node("Clock", print.transform);
        var mask = Sprite("Mask", clock.transform, 0.5f);
        mask.transform.localScale = Vector3.zero;
        var inner = Node("GameObject", clock.transform);
        inner.transform.localScale = Vector3.zero;
        Sprite("MoveImage", inner.transform, 0);
        var activators = Node("Activators", inner.transform);
        for (int i = 0; i < 12; i++) Sprite(i.ToString(), activators.transform, 0);
        Add<PlaneAnimator>(print);
        Engine.MakePrefab(print);
        return print;
    }

    /// <summary>DOTween's sample scripts on their cubes.</summary>
    static void BuildSamples()
    {
        var samples = Node("DOTweenSamples", null);
        // The samples are placed 50 units below the origin.
        samples.transform.position = new Vector3(0, -50, 0);
        var basics = Add<Basics>(samples);
        basics.cubeA = Node("CubeA", samples.transform).transform;
        basics.cubeB = Node("CubeB", samples.transform).transform;
        var seq = Add<Sequences>(Node("SequenceCube", samples.transform));
        // The sequence cube is pointed at its own transform.
        seq.target = seq.transform;
    }
}
