/*
 * Runs the whole AR clock game from one singleton MonoBehaviour: ground detection, placing the
 * clock arena, a ready phase where each player steps onto tile 6, the timed play loop, scoring,
 * and the game-over and menu screens. Tile trigger callbacks (TriggerEntered, TriggerStay,
 * TriggerExit) feed Tapped. A correct hit scores, shrinks the centre digit and, through
 * OnDigitScaledDown, calls GenerateNext, which picks the next target and starts any per-target
 * timer. Single player keeps its score here; multiplayer sends hits through
 * CustomNetworkManager.instance.pipeline and gets scores back in SetTwoPlayerScore. Menu changes
 * swap panels inside the OnComplete of the sequence AnimateFadeIn returns, then call
 * AnimateFadeOut; ResetVariables tears everything down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class ARGameManager : MonoBehaviour
{

    #region EnumDeclarations

    //Game mode enum
    public enum GameMode { SPEED_RUN, PICK_QUICK, DEFUSE, TICKING_CLOCK, RESTORE_TIME, TURNING_DIAL }
    //Multiplayer game mode enum
    public enum MultiPlayerGameMode { TWO_PLAYER, THREE_PLAYER, FOUR_PLAYER, CLIENT }

#endregion

#region VariableDeclarations
    /// <summary>
    /// Set in Start by the first instance only. Other classes reach the manager through it, and
    /// several methods here also go through instance.gameArena rather than this.
    /// </summary>
    public static ARGameManager instance;
    /// <summary>
    /// Set by GenerateBluePrint once a ground position is known; PlaceClock won't place the arena
    /// until it is true.
    /// </summary>
    public bool horizontalAnchorFound;
    /// <summary>
    /// Raised by TurnOnGroundDetection and cleared by ResetVariables.
    /// </summary>
    public bool canDetectPlane;
    /// <summary>
    /// True from the end of a countdown until GameOver. While it is true, entering a tile counts as
    /// a tap and wrong tiles flash.
    /// </summary>
    public bool isPlaying;
    
    //GameObject declarations
    public GameObject homePanel;
    public GameObject settingsPanel;
    public GameObject modeSelectionPanel;
    public GameObject MultiplayerResultPrefab;
    public GameObject MultiplayerJoinPrefab;
    public GameObject MultiplayerJoinPanel;
    public GameObject gameArenaPrefab;
    public GameObject gameArena;
    public GameObject tapButton;
    public GameObject lobbyPanel;
    public GameObject loadingText;
    public GameObject singlePlayerGamePanel;
    public GameObject multiPlayerPanel;
    public GameObject multiPlayerGamePanel;
    public GameObject warningPanel;
    public GameObject gameOverPanel;
    public GameObject RedoDetectionButton;
    public GameObject placeObjectButton;
    public GameObject disconnectAlert;
    public GameObject detectionPanel;
    public GameObject tint;
    public GameObject playerInfoPrefab;
    public GameObject cheerUpText;
    public GameObject multiplayerButton;
    public GameObject bluePrint;
    public GameObject bluePrintPrefab;
    public GameObject pickUpObject;
    public GameObject activityPanel;
    public GameObject instructionPanel;
    /// <summary>
    /// Screen wipe: AnimateFadeIn shrinks it to zero size and AnimateFadeOut grows it back to 4096
    /// before hiding it.
    /// </summary>
    public RectTransform screenTransitionObject;
    
    //String declarations
    public string nextDigit;
    public List<string> nextDigits;

    //Text declarations
    public Text TimerText;
    public Text instructionText;
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI[] twoPlayerScoreText;

    //Integer declarations
    private int score;

    //Boolean declarations
    public bool checkPlayerReady;
    public bool isMultiPlayerMode;
    public bool isServer;
    public bool gameStarting;

    //Integer Array declarations
    public int[] nextList;
    /// <summary>
    /// Next position to read in nextList. It is reset to 0 before each run and advanced by
    /// GenerateNext, so it equals the number of targets issued so far.
    /// </summary>
    public int currentTimeIndex;

    //Boolean declarations
    public bool placedObject;
    
    //Color Array declarations
    public Color[] playerColors;
    public Color[] activatorDarkColors;

    //Color declarations
    public Color ActivatorGrey;

    //Sequences
    public Sequence alertSeq;
    /// <summary>
    /// Holds at most one live tap animation: EnableTap kills the previous one before building
    /// another, and OnComplete sets the field back to null. A non-null value therefore means a fade
    /// is still running. nextSeq, cheerTextSeq and mirrorSequence follow the same pattern.
    /// </summary>
    public Sequence tapSequence;
    private Sequence nextSeq;
    private Sequence cheerTextSeq;
    private Sequence destroySequence;
    private Sequence mirrorSequence;
    private Sequence defuseSeq;
   
    //Boolean declarations
    public bool showedTapButton;
    /// <summary>
    /// While true, single-player entries onto tile 6 don't bring up the tap button; SavedMap clears
    /// it.
    /// </summary>
    public bool savingMap;
    /// <summary>
    /// Picks EnableClock's branch. When true, a placed arena starts networking at once instead of
    /// showing the host button, and PlaceClock skips the blueprint fade. SpawnClock clears it.
    /// </summary>
    public bool loadedFromMap;
    /// <summary>
    /// Set by TotalTimerRecorder when the score rose by two or more between its checks;
    /// CheckAndCheer consumes it.
    /// </summary>
    public bool cheer;

    //String declarations
    public string colliderTag = string.Empty;
    
    //Gamemode declarations
    public GameMode ARGameMode;

    //Multiplayer gamemode declarations
    public MultiPlayerGameMode multiPlayerGameMode;

    //Float declarations
    public float timer;

    //Boolean declarations
    public bool islocked;

    //Sprite declarations
    public Sprite[] sprites;

    //Float declarations
    public float totalTime;
    /// <summary>
    /// A client's copy of the host's elapsed time, taken from score updates whose duration isn't
    /// -1.
    /// </summary>
    public float serverDuration;

    //Integer declarations
    private int prevDigitIndex;

    //Integer array declarations
    public int[] order;
    public int rotationOffset;

    //Boolean declarataions
    private bool isTutorial;
    /// <summary>
    /// True during the post-tutorial countdown. It stops OnDigitScaledDown from issuing a target
    /// and stops TriggerExit from hiding the tap button that shows the countdown.
    /// </summary>
    private bool isTutorialDone;
    /// <summary>
    /// Lets Update move the blueprint by touch; it is set only after the place-clock instruction is
    /// confirmed.
    /// </summary>
    private bool canEnableDrag;
    /// <summary>
    /// Gate for TriggerEntered. It is cleared while an instruction with a button is shown, and that
    /// button's listener sets it again.
    /// </summary>
    private bool canEnableTap;

    //Integer array declarations
    public int[] twoPlayerScore = new int[4];

    //Boolean array declarations
    public bool[] playerReady = new bool[4];

    //String array declarations
    public string[] randomCheerText = { "AMAZING!", "RUN FASTER", "KEEP GOING", "UNBELIEVABLE!", "PERFECT!" };
    /// <summary>
    /// Display names indexed by the GameMode value; the game panels and GetGameModeName read from
    /// it.
    /// </summary>
    private string[] Gamemodes = { "TIK TOK MINUTE", "PICK KWIK", "DEFUSE RUN", "FOUR GO", "RESCUE TIME", "KRAZY KLOK" };

    //Game Object declarations
    public GameObject blackBG;
    public GameObject hostButton;

    //IEnumerator declarations
    private IEnumerator tickingClockCoroutine;

    //Input field declarations
    public InputField field;

    //Boolean declarations
    public bool wasMapping;
    /// <summary>
    /// Together with wasMapping, chooses which failure event BackButtonAction reports;
    /// ResetVariables clears both.
    /// </summary>
    public bool wasSyncing;

    #endregion

    internal int GetSinglePlayerScore()
    {
        return score;
    }

    /// <summary>
    /// Throws for any index outside 0 to 5.
    /// </summary>
    internal string GetGameModeName(int index)
    {
        return Gamemodes[index];
    }

    /// <summary>
    /// Duration shown on the game-over stats. Single-player SPEED_RUN, PICK_QUICK and TURNING_DIAL
    /// report their fixed 60-second length, and the other single-player modes report the counted
    /// totalTime. In multiplayer the host reports its own totalTime and a client reports the host's
    /// last sent serverDuration, so every device shows the host's figure.
    /// </summary>
    internal float GetCurrentGameDuration()
    {
        if (!isMultiPlayerMode)
        {
            if (ARGameMode == GameMode.SPEED_RUN || ARGameMode == GameMode.PICK_QUICK || ARGameMode == GameMode.TURNING_DIAL)
            {
                return 60;
            }
        }
        if (isMultiPlayerMode)
        {
            if (isServer)
            {
                return totalTime;
            }
            else
            {
                return serverDuration;
            }
        }
        return totalTime;
    }

    #region BuiltInFunctions

    // Use this for initialization
    void Start()
    {
        // The first instance wins; a later one keeps running, but instance still points to the
        // first.
        if(instance == null)
        {
            instance = this;
        }
        // Stops the screen from dimming or sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Clock faces in the order the activator tiles sit in the hierarchy, with 12 in the first
        // slot; TurnDial(true) restores the tile names from this array.
        order = new int[] { 12, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        Application.targetFrameRate = 60;
    }

    public void SetUp()
    {
        // A fixed position is used in place of a detected ground hit, and GenerateBluePrint takes
        // it from here.
        Vector3 position = new Vector3(0, -2.44f, 1.06f);
        planePosition = position;
        GenerateBluePrint(position);
    }

    // Update is called once per frame
    public void Update()
    {
        // Drags the blueprint with the first touch while it is unplaced and dragging is enabled.
        // Touches over the place button are skipped, so pressing that button doesn't also move the
        // arena.
        if (bluePrint != null && !placedObject && canEnableDrag && Input.touchCount > 0 && !placeObjectButton.GetComponent<ButtonPointer>().pointerOver)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Moved)
            {
                GameArenaDetector.instance.SetObjectPosition(touch.position);
            }

        }

        // Polled every frame until each handler reports itself initialized, so setup happens
        // whenever its instance turns up.
        if (FitnessHandler.instance != null && !FitnessHandler.instance.hasInitialized)
        {
            FitnessHandler.instance.InitializeStats();            
        }

        if (SettingsHandler.instance != null && !SettingsHandler.instance.hasInitialized)
        {
            SettingsHandler.instance.UpdateIndices();
        }
    }

    #endregion

    #region PlacingGameArena

    public void EnableDetectionPanel(bool val, bool imageVal = false)
    {
        // A camera child object that imageVal shows or hides separately from the panel;
        // RedoDetection and EnableDetection turn it on.
        Camera.main.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(imageVal);
        detectionPanel.SetActive(val);
        if (val)
        {
            // While the detection panel shows, the Android back button is routed to it instead of
            // the home screen.
            AndroidHandler.instance.homeScreenBackButton = false;
            AndroidHandler.instance.detectionPanelBackButton = true;
        }
    }

    public void EnableClock()
    {
        // Called once the arena is in place. In multiplayer a fresh placement shows the host
        // button, and a map-loaded one marks mapping done and starts networking as host. Single
        // player hides the detection mesh, starts the tile idle animations and enters the ready
        // phase through InitializeArena.
        placedObject = true;
        if (isMultiPlayerMode)
        {
            if (!loadedFromMap)
            {
                EnableHostButton(true);
            }
            else
            {
                CustomNetworkManager.instance.mappingDone = true;
                CustomNetworkManager.instance.InitializeNetwork(true);
            }
        }
        else
        {
            
            GameArenaDetector.instance.DisableMesh();
            InitializeStaticAnimations();
            InitializeArena();
        }
    }

    #endregion

    public void CreateGameArena(Transform parent)
    {
        // RedoDetection and ResetVariables destroy both this arena and its parent, so the parent
        // must be an object that belongs to this arena alone.
        gameArena = Instantiate(gameArenaPrefab, parent);
    }

    public void PlaceClock(bool placed)
    {
        // true confirms placement. false shows the place-clock instruction again; its button
        // (index 1) calls PlaceClockInstruction, which enables dragging and the place and redo
        // buttons.
        if (placed)
        {
            if (horizontalAnchorFound && !placedObject)
            {
                if (!loadedFromMap)
                {
                    // Fades every blueprint sprite out together over 0.5 s. Only when the fade
                    // completes is the anchor created, the blueprint destroyed and EnableClock
                    // run, so the arena never appears while the blueprint is still visible.
                    destroySequence = DOTween.Sequence();
                    foreach (SpriteRenderer sp in bluePrint.transform.GetComponentsInChildren<SpriteRenderer>())
                    {
                        destroySequence.Join(sp.DOFade(0, 0.5f).SetEase(Ease.Linear));
                    }
                    destroySequence.OnComplete(() =>
                    {
                        GameArenaDetector.instance.CreateAnchor();
                        Destroy(bluePrint);
                        EnableClock();
                    });

                }
                else
                {
                    EnableClock();
                }
            }
            // Hidden whether or not placement went ahead, so a second press can't start a second
            // fade.
            RedoDetectionButton.SetActive(false);
            placeObjectButton.SetActive(false);
        }
        else
        {
            canEnableDrag = false;
            SetLoadingText("PLACE THE CLOCK", "Drag to move the area, make sure you have enough space to play", 1);
            EnableDetectionPanel(true);
        }
    }

    internal void EnableHostButton(bool enable, bool rehost = false)
    {
        // rehost switches the instruction and button label to the retry wording after a failed
        // host. enable false only hides the button.
        if (enable)
        {
            if (rehost)
            {
                SetLoadingText("Hosting Failed", "Look Around And Re-Host The Game", -1);
                hostButton.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = "RE-HOST";
            }
            else
            {
                SetLoadingText("Arena Initialized", "Look Around And Host The Game", -1);
                hostButton.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = "HOST";
            }
        }
        hostButton.SetActive(enable);
    }

    internal void SetMultiPlayerMode(int connectionCount)
    {
        // Counts other than 2, 3 or 4 leave multiPlayerGameMode unchanged but still become the
        // connection limit.
        switch (connectionCount)
        {
            case 2:
                multiPlayerGameMode = MultiPlayerGameMode.TWO_PLAYER;
                break;
            case 3:
                multiPlayerGameMode = MultiPlayerGameMode.THREE_PLAYER;
                break;
            case 4:
                multiPlayerGameMode = MultiPlayerGameMode.FOUR_PLAYER;
                break;
        }
        CustomNetworkManager.instance.connectionLimit = connectionCount;
    }

    public void InitializeStaticAnimations()
    {
        // Starts each activator tile's idle animation and shows the centre dial and static props;
        // both single-player and multiplayer arenas go through this.
        foreach (Transform child in gameArena.transform.GetChild(0).Find("Activators"))
        {
            child.GetComponent<TileAnimation>().SetValues();
            child.GetComponent<TileAnimation>().EnableStaticAnimation();
        }
        gameArena.transform.Find("Next").Find("DialAnimation").gameObject.SetActive(true);
        gameArena.transform.Find("StaticGameObjects").gameObject.SetActive(true);
    }

    private void CheckAndChangePosition()
    {
        if (!placedObject)
        {
        }
    }

    //Redo detection
    public void RedoDetection()
    {
        // Clears any placed arena (with its parent) and the blueprint, resets the AR session and
        // shows the detecting instruction. Detection is switched back on one second later by
        // TurnOnGroundDetectionWithDelay, after the session reset.
        RedoDetectionButton.SetActive(false);
        if (gameArena != null)
        {
            Destroy(gameArena);
            Destroy(gameArena.transform.parent.gameObject);
        }
        if (bluePrint != null)
        {
            Destroy(bluePrint);
        }
        placedObject = false;
        placeObjectButton.SetActive(false);
        EnableHostButton(false);
        SetLoadingText("DETECTING GROUND", "Point at the ground to find the surface", -1);
        EnableDetectionPanel(true, true);
        GameArenaDetector.instance.ResetSession();
        StartCoroutine(TurnOnGroundDetectionWithDelay());
    }

    /// <summary>
    /// Parses a Vector3 string such as "(1.0, 2.0, 3.0)" by dropping the first and last characters
    /// and splitting on commas; the numbers are read with a dot whatever the phone's culture.
    /// </summary>
    public Vector3 GetVector3(string str)
    {
        // Example: "(1.5, -2, 0.25)" becomes "1.5, -2, 0.25" and splits into three parts;
        // float.Parse accepts the leading spaces. Any string that isn't bracketed around three
        // comma-separated numbers throws.
        string[] tempVector = str.Substring(1, str.Length - 2).Split(',');
        Vector3 result = new Vector3(float.Parse(tempVector[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(tempVector[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(tempVector[2], System.Globalization.CultureInfo.InvariantCulture));
        return result;
    }

    //Spawn clock from map data
    public void SpawnClock(Vector3 position, Quaternion rotation)
    {
        
        // Cleared here, so a placement that starts here goes through the blueprint fade in
        // PlaceClock.
        loadedFromMap = false;
        // Does nothing if an arena already exists. The host and single player get a draggable
        // blueprint at planePosition. A multiplayer client anchors at once and counts as placed,
        // with no blueprint.
        if(gameArena == null)
        {
            if (isMultiPlayerMode)
            {
                if (isServer)
                {
                    bluePrint = Instantiate(bluePrintPrefab, planePosition, bluePrintPrefab.transform.rotation);
                }
                else
                {
                    GameArenaDetector.instance.CreateAnchor();
                    placedObject = true;
                }
            }
            else
            {
                bluePrint = Instantiate(bluePrintPrefab, planePosition, bluePrintPrefab.transform.rotation);
            }
        }  
    }

    public void GenerateBluePrint(Vector3 position)
    {
        // Setting horizontalAnchorFound here is what later lets PlaceClock go ahead.
        horizontalAnchorFound = true;
        planePosition = position;
        SpawnClock(planePosition, gameArenaPrefab.transform.rotation);
    }

    public void ResizeColliders()
    {
        // Play-time collider shape: the height grows from 3.5 to 10 and the centre drops to y
        // -3.5, which extends each trigger volume downward. StartSinglePlayerGame applies it, and
        // ActivateArrow(true) puts back the ready-phase shape through ResetColliders.
        foreach (Transform child in gameArena.transform.GetChild(0).Find("Activators"))
        {
            BoxCollider col = child.GetComponent<BoxCollider>();
            col.center = new Vector3(0, -3.5f, -25);
            col.size = new Vector3(3.5f, 10, 50);
        }
    }

    public void ResetColliders()
    {
        // Ready-phase shape: a 3.5 by 3.5 cross-section centred on the tile, the same 50 deep.
        foreach (Transform child in gameArena.transform.GetChild(0).Find("Activators"))
        {
            BoxCollider col = child.GetComponent<BoxCollider>();
            col.center = new Vector3(0, 0, -25);
            col.size = new Vector3(3.5f, 3.5f, 50);
        }
    }

    //Tap clock collider related functions
    public void TriggerEntered(string tag)
    {
        // The tag is recorded even when taps are gated off, so a later Tapped call uses the tile
        // the player is actually standing on.
        colliderTag = tag;
        // In the ready phase only tile 6 reacts. It shows the tap button and highlights the tile
        // in this player's colour, through the network in multiplayer, and only until this player
        // is ready. During play, stepping onto any tile is the tap itself, unless input is locked
        // by a hit animation.
        if (canEnableTap)
        {
            if (checkPlayerReady)
            {
                if (tag.Equals("6"))
                {
                    if (isMultiPlayerMode)
                    {
                        if (!playerReady[CustomNetworkManager.instance.pipeline.index])
                        {
                            EnableTap(true);
                            Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(colliderTag);
                            CustomNetworkManager.instance.pipeline.CmdHighlightTag(tile.localPosition, CustomNetworkManager.instance.pipeline.index);
                            showedTapButton = true;
                        }
                    }
                    else
                    {
                        if (!savingMap)
                        {
                            EnableTap(true);
                            Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(colliderTag);
                            HighLightTag(tile.localPosition, true, 0);
                            showedTapButton = true;
                        }
                    }

                }
            }
            else
            {
                if (isPlaying && !islocked)
                {
                    Tapped();
                }
            }
        }
    }

    public void TriggerStay(string tag)
    {
        // Runs the entry logic again while the player stands on a tile, so a tile entered while
        // taps were gated off takes effect as soon as the gate opens.
        if (checkPlayerReady)
        {
            if (!savingMap)
            {
                showedTapButton = true;
                TriggerEntered(tag);
            }
        }
        else if (isTutorial)
        {
            showedTapButton = true;
            TriggerEntered(tag);
        }
        else if (isPlaying)
        {
            showedTapButton = true;
            TriggerEntered(tag);
        }

    }

    public void TriggerExit(string TagName)
    {
        // In the ready phase, leaving tile 6 before getting ready brings back the go-to
        // instruction and arrow; in multiplayer the tile highlight is also cleared for everyone.
        // During play, leaving a tile clears its highlight, through the network in multiplayer.
        if (checkPlayerReady)
        {
            if (isMultiPlayerMode)
            {
                if (!playerReady[CustomNetworkManager.instance.pipeline.index] && canEnableTap)
                {
                    SetLoadingText(string.Empty, "Go to the highlighted point");
                    ActivateArrow(true);
                }
                Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(TagName);
                CustomNetworkManager.instance.pipeline.CmdDisableTag(tile.localPosition, CustomNetworkManager.instance.pipeline.index);
            }
            else
            {
                if (!savingMap && canEnableTap)
                {
                    SetLoadingText(string.Empty, "Go to the highlighted point");
                    ActivateArrow(true);
                }
            }
           
        }
        else
        {
            if (isMultiPlayerMode)
            {
                if (CustomNetworkManager.instance.pipeline != null)
                {
                    Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(TagName);
                    CustomNetworkManager.instance.pipeline.CmdDisableTag(tile.localPosition, CustomNetworkManager.instance.pipeline.index);
                }
                else
                {
                    Debug.Log("Pipeline is null");
                }
            }
            else
            {
                Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(TagName);
                tile.GetComponent<TileAnimation>().DisableHighLight();
            }
        }
        // The tap button stays up while a start countdown or the post-tutorial countdown is using
        // it to show the timer.
        if (!gameStarting && !isTutorialDone)
        {
            EnableTap(false);
        }
        showedTapButton = false;
    }

    public void EnableTap(bool val)
    {
        // Showing kills any running tap fade, then, after 0.25 s, fades the button's images to
        // alphas 0.1, 0.2 and 1 and its texts to full. Hiding cuts input at once and deactivates
        // the button only when the fade ends.
        if (val)
        {
            if (tapSequence != null)
            {
                tapSequence.Kill();
                tapSequence = null;
            }
            tapButton.SetActive(val);
            ChangeTapText(true, false);
            tapSequence = DOTween.Sequence();
            tapSequence.AppendInterval(0.25f);
            int counter = 0;
            // One target per Image in hierarchy order, so the button must hold at most three
            // Images; a fourth would index past the array.
            float[] targetAlphas = { 0.1f, 0.2f, 1 };
            Color tempColor = tapButton.GetComponentInChildren<Text>().color;
            tempColor.a = 0f;
            tapButton.GetComponentInChildren<Text>().color = tempColor;
            foreach (Image im in tapButton.GetComponentsInChildren<Image>())
            {
                Color imageColor = playerColors[0];
                if (isMultiPlayerMode)
                {
                    // In multiplayer every image takes this player's colour instead of player 0's.
                    imageColor = playerColors[CustomNetworkManager.instance.pipeline.index];
                }
                imageColor.a = 0f;
                im.color = imageColor;
                tapSequence.Join(im.DOFade(targetAlphas[counter], 0.1f));
                counter++;
            }
            foreach (Text txt in tapButton.GetComponentsInChildren<Text>())
            {
                Color textColor = txt.color;
                textColor.a = 0f;
                txt.color = textColor;
                tapSequence.Join(txt.DOFade(1, 0.1f));
            }
            tapSequence.OnComplete(() => { tapSequence = null; });
        }
        else
        {
            // Input is cut before the fade starts, so the button can't be pressed while it
            // disappears.
            tapButton.GetComponent<Image>().raycastTarget = false;
            if (tapSequence != null)
            {
                tapSequence.Kill();
                tapSequence = null;
            }
            tapSequence = DOTween.Sequence();
            foreach (Image im in tapButton.GetComponentsInChildren<Image>())
            {
                tapSequence.Join(im.DOFade(0, 0.1f));
            }
            foreach (Text txt in tapButton.GetComponentsInChildren<Text>())
            {
                tapSequence.Join(txt.DOFade(0, 0.1f));
            }
            tapSequence.OnComplete(() =>
            {
                tapSequence = null;
                // Puts back the start label for the next time the button is shown.
                ChangeTapText(true, false);
                tapButton.SetActive(val);
            });
        }

    }

    public void ChangeTapText(bool reset, bool timer = false)
    {
        // reset shows the start label and accepts presses. Otherwise the timer or waiting label
        // shows at full alpha and presses are blocked, for a countdown or while waiting on other
        // players.
        if (reset)
        {
            tapButton.GetComponent<Image>().raycastTarget = true;
            tapButton.transform.Find("StartText").gameObject.SetActive(true);
            tapButton.transform.Find("WaitingText").gameObject.SetActive(false);
            tapButton.transform.Find("TimerText").gameObject.SetActive(false);
        }
        else
        {
            tapButton.transform.Find("StartText").gameObject.SetActive(false);
            tapButton.transform.Find("WaitingText").gameObject.SetActive(!timer);
            tapButton.transform.Find("TimerText").gameObject.SetActive(timer);
            Color temp = tapButton.transform.Find("WaitingText").GetComponent<Text>().color;
            temp.a = 1f;
            tapButton.transform.Find("WaitingText").GetComponent<Text>().color = temp;
            tapButton.transform.Find("TimerText").GetComponent<Text>().color = temp;
            tapButton.GetComponent<Image>().raycastTarget = false;
        }
    }

    public void Tapped()
    {
        // Reached from the tap button in the ready phase and from TriggerEntered during play.
        if (isPlaying)
        {
            EnableTap(false);
        }

        // Ready phase. In multiplayer this player is marked ready through the pipeline and waits
        // for the others. Single player leaves the ready phase and starts the game coroutine.
        if (checkPlayerReady)
        {
            if (isMultiPlayerMode)
            {
                gameStarting = true;
                ChangeTapText(false);
                CustomNetworkManager.instance.pipeline.Ready();
            }
            else
            {
                checkPlayerReady = false;
                playerReady[0] = true;
                StartCoroutine(StartSinglePlayerGame());
            }
            gameArena.GetComponent<AnimateClock>().ShowClock();
        }
        else
        {
            // A hit needs the current tile to be the target and, in PICK_QUICK, the number to have
            // been picked up first (HasPacket).
            if (colliderTag.Equals(nextDigit) && HasPacket())
            {
                Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(colliderTag);
                // Slot of the hit tile, kept so TurnDial won't put the next target under the
                // player.
                prevDigitIndex = tile.GetSiblingIndex();
                if (isMultiPlayerMode)
                {
                    // Hides the instruction once this player already has two points.
                    if (twoPlayerScore[CustomNetworkManager.instance.pipeline.index] > 1)
                    {
                        EnableInstructionText(false);
                    }
                    // Only the host's update carries its elapsed time. Clients send -1, which
                    // SetTwoPlayerScore ignores when it updates serverDuration.
                    if (isServer)
                    {
                        CustomNetworkManager.instance.pipeline.IncrementScore(twoPlayerScore[CustomNetworkManager.instance.pipeline.index] + 1, totalTime);
                    }
                    else
                    {
                        CustomNetworkManager.instance.pipeline.IncrementScore(twoPlayerScore[CustomNetworkManager.instance.pipeline.index] + 1, -1);
                    }
                    // The local tally is raised here too; the value sent above is already this new
                    // total.
                    twoPlayerScore[CustomNetworkManager.instance.pipeline.index]++;
                    CustomNetworkManager.instance.pipeline.CmdHighlightTag(tile.localPosition, CustomNetworkManager.instance.pipeline.index);
                }
                else
                {
                    SetScore();
                    HighLightTag(tile.localPosition, true);
                }
                // RESTORE_TIME reveals the hit tile's number mask. Single player ends after the
                // last of the ten targets, when currentTimeIndex has reached nextList.Length.
                if (ARGameMode == GameMode.RESTORE_TIME)
                {
                    tile.Find("Mask").gameObject.SetActive(true);
                    tile.Find("Mask").DOScale(Vector3.one, 0.5f);
                    if (!isMultiPlayerMode)
                    {
                        if (currentTimeIndex == nextList.Length)
                        {
                            GameOver();
                        }
                    }
                }
                // In multiplayer TICKING_CLOCK the target advances from SetTwoPlayerScore instead,
                // so every score update moves all devices to the next list entry together.
                if (!isMultiPlayerMode || (isMultiPlayerMode && ARGameMode != GameMode.TICKING_CLOCK))
                {
                    ScaleDownDigitAndGenerate();
                }
            }
            else
            {
                // A wrong tile only flashes during play; in multiplayer the flash goes through the
                // network.
                if (isPlaying)
                {
                    Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(colliderTag);
                    if (isMultiPlayerMode)
                    {
                        CustomNetworkManager.instance.pipeline.CmdEnableTag(tile.localPosition, CustomNetworkManager.instance.pipeline.index);
                    }
                    else
                    {
                        HighLightTag(tile.localPosition, false);
                    }

                }
            }
        }
    }

    //Highlighting tag
    public bool CheckMode(int index)
    {
        // True in single player, or when index is this device's player, so HighLightTag flashes
        // the screen tint only for the local player's own hits.
        if (!isMultiPlayerMode)
        {
            return true;
        }
        else
        {
            if (CustomNetworkManager.instance.pipeline.index == index)
            {
                return true;
            }
        }
        return false;
    }
    public void HighLightTag(Vector3 TaggedObjectPosition, bool right = true, int index = 0)
    {
        // The tile is found by localPosition, which is what the network commands carry, and not by
        // name, which TurnDial rewrites. The position must match a tile exactly or tag stays null.
        // right picks the correct or the wrong highlight animation.
        if (right && CheckMode(index))
        {
            // The tint, in the player's colour, fades to half alpha over 0.25 s, then back to zero
            // after a 0.25 s delay, and HideTint then deactivates it.
            tint.SetActive(true);
            Color temp = tint.GetComponent<Image>().color;
            // The temp read just above is replaced by this player's own colour.
            temp = playerColors[index];
            temp.a = 0f;
            tint.GetComponent<Image>().color = temp;
            tint.transform.GetComponent<Image>().DOFade(0.5f, 0.25f);
            tint.transform.GetComponent<Image>().DOFade(0f, 0.25f).SetDelay(0.25f).OnComplete(HideTint);
        }
        Transform tag = null;
        foreach (Transform child in gameArena.transform.GetChild(0).Find("Activators"))
        {
            if (child.localPosition == TaggedObjectPosition)
            {
                tag = child;
                break;
            }
        }
        tag.transform.Find("Indicator").GetComponent<SpriteRenderer>().color = playerColors[index];
        tag.GetComponent<TileAnimation>().EnableHighlightAnimation(right, index);
    }

    private void HideTint()
    {
        tint.SetActive(false);
    }

    public void EnableGoToDigit(bool value)
    {
        // false animates the centre digit away. true kills any running digit animation and snaps
        // the digit to its small resting scale 0.3, with label and dial at local origin, ready for
        // ScaleUpDigit.
        if (gameArena != null)
        {
            if (!value)
            {
                AnimateDisableGoToDigit();
            }
            else
            {
                if (nextSeq != null)
                {
                    nextSeq.Kill();
                    nextSeq = null;
                }
                gameArena.transform.Find("Next").Find("GoToDigit").localScale = new Vector3(0.3f, 0.3f, 0.3f);
                gameArena.transform.Find("Next").Find("GoToDigit").GetChild(0).localPosition = Vector3.zero;
                gameArena.transform.Find("Next").Find("GoToDigit").gameObject.SetActive(value);
                Transform dial = instance.gameArena.transform.Find("Next").Find("DialAnimation");
                dial.GetChild(1).localPosition = Vector3.zero;
            }
        }
    }

    //Next digit to tap
    public void ScaleUpDigit()
    {
        // Unlocks input, then grows the centre digit to full size over 0.1 s and lifts label and
        // dial to z -0.3. GenerateNext ends with this, so the lock from ScaleDownDigitAndGenerate
        // lasts until a new target is on show.
        islocked = false;
        showedTapButton = false;
        if (nextSeq != null)
        {
            nextSeq.Kill();
            nextSeq = null;
        }
        if (gameArena != null)
        {
            nextSeq = DOTween.Sequence();
            nextSeq.Append(gameArena.transform.Find("Next").Find("GoToDigit").DOScale(1, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.Join(gameArena.transform.Find("Next").Find("GoToDigit").GetChild(0).DOLocalMoveZ(-0.3f, 0.1f).SetEase(Ease.Linear));
            Transform dial = instance.gameArena.transform.Find("Next").Find("DialAnimation");
            nextSeq.Join(dial.GetChild(1).DOLocalMoveZ(-0.3f, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.OnComplete(() => { nextSeq = null; });
        }
    }

    public Sequence ScaleDown()
    {
        // Same shrink as ScaleDownDigitAndGenerate, a 0.4 s wait then 0.1 s, but it hands the
        // sequence to the caller instead of issuing a target. Returns null when there is no arena.
        if (nextSeq != null)
        {
            nextSeq.Kill();
            nextSeq = null;
        }
        if (gameArena != null)
        {
            nextSeq = DOTween.Sequence();
            nextSeq.AppendInterval(0.4f);
            nextSeq.Append(gameArena.transform.Find("Next").Find("GoToDigit").DOScale(0.3f, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.Join(gameArena.transform.Find("Next").Find("GoToDigit").GetChild(0).DOLocalMoveZ(0f, 0.1f).SetEase(Ease.InOutCirc));
            Transform dial = instance.gameArena.transform.Find("Next").Find("DialAnimation");
            nextSeq.Join(dial.GetChild(1).DOLocalMoveZ(0f, 0.1f).SetEase(Ease.InOutCirc));
            return nextSeq;
        }
        return null;
    }

    public void ScaleDownDigitAndGenerate()
    {
        // Locks input at once; after 0.4 s the digit shrinks over 0.1 s, and OnDigitScaledDown
        // then issues the next target. Killing nextSeq first means a later call replaces a pending
        // shrink instead of queueing a second GenerateNext.
        islocked = true;
        if (nextSeq != null)
        {
            nextSeq.Kill();
            nextSeq = null;
        }
        if (gameArena != null)
        {
            nextSeq = DOTween.Sequence();
            nextSeq.AppendInterval(0.4f);
            nextSeq.Append(gameArena.transform.Find("Next").Find("GoToDigit").DOScale(0.3f, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.Join(gameArena.transform.Find("Next").Find("GoToDigit").GetChild(0).DOLocalMoveZ(0, 0.1f).SetEase(Ease.InOutCirc));
            Transform dial = instance.gameArena.transform.Find("Next").Find("DialAnimation");
            nextSeq.Join(dial.GetChild(1).DOLocalMoveZ(0f, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.OnComplete(OnDigitScaledDown);
        }
    }

    public void AnimateDisableGoToDigit()
    {
        // Shrinks the digit and deactivates it when done; does nothing when there is no arena.
        if (gameArena != null)
        {
            if (nextSeq != null)
            {
                nextSeq.Kill();
                nextSeq = null;
            }
            nextSeq = DOTween.Sequence();
            nextSeq.Append(gameArena.transform.Find("Next").Find("GoToDigit").DOScale(0.3f, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.Join(gameArena.transform.Find("Next").Find("GoToDigit").GetChild(0).DOLocalMoveZ(0f, 0.1f).SetEase(Ease.InOutCirc));
            Transform dial = instance.gameArena.transform.Find("Next").Find("DialAnimation");
            nextSeq.Join(dial.GetChild(1).DOLocalMoveZ(0f, 0.1f).SetEase(Ease.InOutCirc));
            nextSeq.OnComplete(() =>
            {
                gameArena.transform.Find("Next").Find("GoToDigit").gameObject.SetActive(false);
                nextSeq = null;
            });
        }
    }

    //Start button clicked
    public void OnStartButtonClick()
    {
        // Menu changes follow this pattern: panels are swapped in the wipe's OnComplete, then
        // AnimateFadeOut reveals them.
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            homePanel.SetActive(false);
            // Single player or multiplayer is chosen on the home screen and fixed here.
            isMultiPlayerMode = HomeScreenHandler.instance.GetGameMode();
            // Only the key's presence is checked, so any stored value stops the instruction panel
            // from opening.
            if (!PlayerPrefs.HasKey("ShowInstructionPanel"))
            {
                ShowInstructionPanel(true);
            }

            if (!isMultiPlayerMode)
            {
                modeSelectionPanel.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = "SINGLE PLAYER";
                modeSelectionPanel.GetComponent<ModeSelectionHandler>().ResetModePanel();
                modeSelectionPanel.SetActive(true);
            }
            else
            {
                multiPlayerPanel.SetActive(true);
                AndroidHandler.instance.multiplayerBackButton = true;
                multiPlayerPanel.transform.Find("MainPanel").gameObject.SetActive(true);
                multiPlayerPanel.transform.Find("LobbyPanel").gameObject.SetActive(false);
                multiPlayerGamePanel.gameObject.SetActive(false);
            }
            AnimateFadeOut();
        });
    }

    public void OnPlayerHost()
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            multiPlayerPanel.SetActive(false);
            // This device's host role is set later, when a mode is chosen in InitializeARMode.
            modeSelectionPanel.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = "MULTIPLAYER";
            modeSelectionPanel.GetComponent<ModeSelectionHandler>().ResetModePanel();
            modeSelectionPanel.SetActive(true);
            AnimateFadeOut();
        });
    }

    public void OnPlayerJoin()
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            multiPlayerPanel.transform.Find("MainPanel").gameObject.SetActive(false);
            // Joining makes this device a client and starts networking straight away.
            isServer = false;
            lobbyPanel.SetActive(true);
            AndroidHandler.instance.multiplayerBackButton = false;
            AndroidHandler.instance.lobbyBackButton = true;
            CustomNetworkManager.instance.InitializeNetwork(false);
            AnimateFadeOut();
        });
    }

    public void InitializeARMode()
    {
        // Nothing happens for a locked mode.
        if (ModeSelectionHandler.instance.IsGameIndexUnlocked())
        {
            Sequence screenWipe = AnimateFadeIn();
            screenWipe.OnComplete(() =>
            {
                // The index from the mode list is cast straight to GameMode, so the list order
                // must follow the enum.
                ARGameMode = (GameMode)ModeSelectionHandler.instance.GetGameIndex();
                EnableDetectionPanel(true);
                SetLoadingText("DETECTING GROUND", "Point at the ground to find the surface", 0);
                if (isMultiPlayerMode)
                {
                    // In multiplayer, choosing a mode is what makes this device the host.
                    isServer = true;
                    GACustomEvents.instance.ReportMultiPlayerGameSelect((int)ARGameMode);
                }
                else
                {
                    GACustomEvents.instance.ReportSinglePlayerGameSelect((int)ARGameMode);
                }
                modeSelectionPanel.SetActive(false);
                AnimateFadeOut();
            });
        }
    }

    //Change player choosen color
    public void ChangeButtonColor(Transform button, int colorIndex)
    {
        // Alphas for the non-Runner images in hierarchy order; more than four such images would
        // index past the array.
        float[] targetAlphas = { 0.1f, 0.2f, 1, 0.2f };
        int counter = 0;
        Color temp = playerColors[colorIndex];
        foreach (Image im in button.GetComponentsInChildren<Image>())
        {
            
            if (!im.transform.name.Equals("Runner"))
            {
                temp.a = targetAlphas[counter];
                im.color = temp;
                counter++;
            }
        }
    }

    public int[] SwapIndices(int[] indices, int pos1, int pos2)
    {
        // Swaps in place and returns the same array.
        int temp = indices[pos1];
        indices[pos1] = indices[pos2];
        indices[pos2] = temp;
        return indices;
    }

    public int[] ShiftIndices(int[] indices, int count)
    {
        // Rotates left in place, count times: {0,1,2,3} with count 2 becomes {2,3,0,1}.
        for (int i = 0; i < count; i++)
        {
            int first = indices[0];
            for (int j = 0; j < indices.Length - 1; j++)
            {
                indices[j] = indices[j + 1];
            }
            indices[indices.Length - 1] = first;
        }
        return indices;
    }

    public void ActivateTwoPlayerArrow(bool value, bool all = true, int index = 0)
    {
        // After the swap or shift, the first entry equals this player's index; for example, index
        // 2 shifts {0,1,2,3} to {2,3,0,1}. The arrow on tile 6 is therefore drawn in the local
        // player's colour.
        int[] activatorIndices = { 0, 1, 2, 3 };
        switch (CustomNetworkManager.instance.pipeline.index)
        {
            case 1:
                if(multiPlayerGameMode == MultiPlayerGameMode.TWO_PLAYER)
                    activatorIndices = SwapIndices(activatorIndices, 0, 1);
                else
                    activatorIndices = ShiftIndices(activatorIndices, 1);
                break;
            case 2:
                activatorIndices = ShiftIndices(activatorIndices, 2);
                break;
            case 3:
                activatorIndices = ShiftIndices(activatorIndices, 3);
                break;
        }
        ActivateArrow(value, "6", activatorIndices[0]);
    }

    private void ActivateArrow(bool value, string clockStartTag = "6", int index = 0)
    {
        // value true colours the start tile's indicator, puts back the ready-phase colliders,
        // starts its arrow animation and leaves only the 6 arrow visible. value false shows all
        // four arrows again.
        Transform tile = gameArena.transform.GetChild(0).Find("Activators").Find(clockStartTag);
        if (value)
        {
            tile.transform.Find("Indicator").GetComponent<SpriteRenderer>().color = playerColors[index];
            ResetColliders();
            tile.GetComponent<TileAnimation>().SetValues();
            tile.GetComponent<TileAnimation>().EnableArrowTileAnimation();
        }
        Transform Arrows = gameArena.transform.GetChild(0).Find("Arrows");
        Arrows.Find("12").gameObject.SetActive(!value);
        Arrows.Find("3").gameObject.SetActive(!value);
        Arrows.Find("9").gameObject.SetActive(!value);
        Arrows.Find("6").gameObject.SetActive(true);
    }

    //Check if all players ready
    internal void CheckReady()
    {
        bool allReady = true;
        // Disconnected players count as ready, so a dropped device can't block the start.
        if (CustomNetworkManager.instance.disconnectClients.Count > 0)
        {
            foreach (var item in CustomNetworkManager.instance.disconnectClients)
            {
                playerReady[item] = true;
            }
        }
        // Only the first connectionLimit slots are checked.
        for (int i = 0; i < CustomNetworkManager.instance.connectionLimit; i++)
        {
            if (!playerReady[i])
            {
                allReady = false;
                break;
            }
        }
        if (allReady)
        {
            int connectionCount = CustomNetworkManager.instance.connectionLimit;
            // This is 9n + 1 targets: 19 for two players, 28 for three and 37 for four. That is
            // the most points all players together can score before one of them reaches 10 and
            // ends the game. It matters in TICKING_CLOCK, where each score update advances the
            // shared list.
            int numberCount = (connectionCount * 10) - (connectionCount - 1);
            int[] values = MultiPlayerGenerateNext(numberCount);
            CustomNetworkManager.instance.pipeline.CmdSendList(values);
        }
    }

    //Reset ARArena
    public void ResetSequences()
    {
        // Kills the tap, alert, digit, cheer, blueprint and dial sequences and nulls their fields,
        // so the null checks elsewhere start clean.
        if (tapSequence != null)
        {
            tapSequence.Kill();
            tapSequence = null;
        }
        if (alertSeq != null)
        {
            alertSeq.Kill();
            alertSeq = null;
        }
        if (nextSeq != null)
        {
            nextSeq.Kill();
            nextSeq = null;
        }
        if (cheerTextSeq != null)
        {
            cheerTextSeq.Kill();
            cheerTextSeq = null;
        }
        if(destroySequence != null)
        {
            destroySequence.Kill();
            destroySequence = null;
        }
        if(mirrorSequence != null)
        {
            mirrorSequence.Kill();
            mirrorSequence = null;
        }
    }

    public void InitializeArena()
    {
        // Enters the single-player ready phase. The back button returns home, the game panel shows
        // without its in-game objects, and player 0 is not ready. The instruction (index 2) keeps
        // taps off until its button calls StartHighlight, and the arrow points the player to tile
        // 6.
        AndroidHandler.instance.homeScreenBackButton = true;
        AndroidHandler.instance.detectionPanelBackButton = false;
        EnableDetectionPanel(false);
        singlePlayerGamePanel.SetActive(true);
        singlePlayerGamePanel.transform.Find("GameObjects").gameObject.SetActive(false);
        playerReady[0] = false;
        checkPlayerReady = true;
        SetLoadingText(string.Empty, "Go to the highlighted point", 2);
        ActivateArrow(true);
        ResetScore();
        GACustomEvents.instance.ReportSinglePlayerGameStart((int)ARGameMode);
        Debug.Log("Arena Initialized");
    }

    private IEnumerator StartSinglePlayerCountDown()
    {
        // Countdown after the tutorial's two hits. isTutorialDone keeps TriggerExit from hiding
        // the timer and stops the pending OnDigitScaledDown from issuing a target. Afterwards the
        // real run starts with a fresh target and, for the 60-second modes, the game timer.
        isPlaying = false;
        isTutorialDone = true;
        EnableTap(true);
        ChangeTapText(false, true);
        for (int i = 3; i > 0; i--)
        {
            tapButton.transform.Find("TimerText").GetComponent<Text>().text = "<size=50>GAME STARTS IN</size>" + "\n" + i;
            yield return new WaitForSeconds(1.0f);
        }
        EnableTap(false);
        isTutorialDone = false;
        isPlaying = true;
        if (ARGameMode != GameMode.DEFUSE)
        {
            singlePlayerGamePanel.transform.Find("GameObjects").Find("TimerText").gameObject.SetActive(true);
        }
        GenerateNext();
        // TICKING_CLOCK and DEFUSE use per-target timers from CheckModeAndAddTimer, and
        // RESTORE_TIME counts up, so only the remaining modes get the 60-second timer.
        if (ARGameMode != GameMode.TICKING_CLOCK && ARGameMode != GameMode.RESTORE_TIME && ARGameMode != GameMode.DEFUSE)
        {
            StartCoroutine(StartGameTimer());
        }
    }

    public bool ShowTutorial()
    {
        // A mode counts as never played when its stored best is 0, or for RESTORE_TIME when its
        // best duration is -1; then the tutorial runs.
        bool result = false;
        switch (ARGameMode)
        {
            case GameMode.SPEED_RUN:
                result = FitnessHandler.instance.GetSpeedRunHighScore() == 0;
                break;
            case GameMode.PICK_QUICK:
                result = FitnessHandler.instance.GetPickQuickHighScore() == 0;
                break;
            case GameMode.TICKING_CLOCK:
                result = FitnessHandler.instance.GetTickingClockHighScore() == 0;
                break;
            case GameMode.RESTORE_TIME:
                result = (int)FitnessHandler.instance.GetRestoreTimeDuration() == -1;
                break;
            case GameMode.TURNING_DIAL:
                result = FitnessHandler.instance.GetTurningDialHighScore() == 0;
                break;
            case GameMode.DEFUSE:
                result = FitnessHandler.instance.GetDefuseRunHighScore() == 0;
                break;
        }
        return result;
    }

    public IEnumerator StartSinglePlayerGame()
    {
        // Single-player start after the ready tap. Without a tutorial, a 3-2-1 countdown shows on
        // the tap button first. With one, the countdown is skipped and taps stay off until the
        // instruction's button (index 3) calls StartGameTag.
        isTutorial = false;
        isTutorialDone = false;
        FitnessHandler.instance.ResetValues();
        // Play-time colliders and the full arrow set replace the ready-phase setup.
        ResizeColliders();
        ActivateArrow(false);
        gameStarting = true;
        EnableInstructionText(false);
        if (!ShowTutorial())
        {
            ChangeTapText(false, true);
            for (int i = 3; i > 0; i--)
            {
                tapButton.transform.Find("TimerText").GetComponent<Text>().text = "<size=50>GAME STARTS IN</size>" + "\n" + i;
                yield return new WaitForSeconds(1.0f);
            }
            if (ARGameMode == GameMode.DEFUSE)
            {
                singlePlayerGamePanel.transform.Find("GameObjects").Find("TimerText").gameObject.SetActive(false);
            }
            else
            {
                singlePlayerGamePanel.transform.Find("GameObjects").Find("TimerText").gameObject.SetActive(true);
            }
        }
        else
        {
            isTutorial = true;
            canEnableTap = false;
            if (ARGameMode == GameMode.RESTORE_TIME)
            {
                singlePlayerGamePanel.transform.Find("GameObjects").Find("TimerText").gameObject.SetActive(true);
            }
            else
            {
                singlePlayerGamePanel.transform.Find("GameObjects").Find("TimerText").gameObject.SetActive(false);
            }
        }
        singlePlayerGamePanel.transform.Find("GameObjects").Find("GameModeText").GetComponent<TextMeshProUGUI>().text = Gamemodes[(int)ARGameMode];
        string message = string.Empty;
        switch (ARGameMode)
        {
            case GameMode.PICK_QUICK:
                message = "Rush to the clock center, pick up the number, rush to clock point";
                break;
            case GameMode.DEFUSE:
                message = "Find and rush to the ticking clock point";
                break;
            default:
                message = "Look at the clock center and rush to clock point";
                break;
        }
        if (isTutorial)
        {
            // The tutorial's instruction carries a confirm button (index 3); otherwise the
            // instruction sits at the bottom with no button.
            SetLoadingText(string.Empty, message, 3);
        }
        else
        {
            SetLoadingText(string.Empty, message, -1);
        }
        ARSoundManager.instance.FadeIn();
        EnableTap(false);
        // Short pause so the tap button's 0.1 s fade-out finishes before the game objects appear.
        yield return new WaitForSeconds(0.1f);
        gameStarting = false;
        singlePlayerGamePanel.transform.Find("GameObjects").gameObject.SetActive(true);
        pickUpObject.SetActive(false);
        pickUpObject.GetComponent<Image>().color = playerColors[0];
        isPlaying = true;
        // Counts elapsed time in every mode and also drives the cheer check.
        StartCoroutine(TotalTimerRecorder());
        switch (ARGameMode)
        {
            case GameMode.DEFUSE:
            case GameMode.TICKING_CLOCK:
                GenerateNext();
                break;
            case GameMode.RESTORE_TIME:
                // RESTORE_TIME plays through a fixed list of ten distinct targets built up front.
                currentTimeIndex = 0;
                nextList = MultiPlayerGenerateNext(10);
                GenerateNext();
                break;
            case GameMode.SPEED_RUN:
            case GameMode.PICK_QUICK:
            case GameMode.TURNING_DIAL:
                GenerateNext();
                // During the tutorial the 60-second timer waits; StartSinglePlayerCountDown starts
                // it once the tutorial is done.
                if (!ShowTutorial())
                {
                    StartCoroutine(StartGameTimer());
                }
                break;
        }
    }



    //Start 60s timer
    private IEnumerator StartGameTimer()
    {
        // Counts down from 60 by frame time. The display is seconds and hundredths: 12.345 s shows
        // "12:34", because Milliseconds 345 divided by 10 is 34 in integer division.
        timer = 60;
        int prevSeconds = 0;
        TimeSpan timeCacl = TimeSpan.FromSeconds(timer);
        while (timer > 0)
        {
            timeCacl = TimeSpan.FromSeconds(timer);
            TimerText.text = string.Format("{0:D2}:{1:D2}", timeCacl.Seconds, Mathf.RoundToInt(timeCacl.Milliseconds / 10));
            // Once timer is under 11, the red alert flashes each time the whole-second part
            // changes. At 10.9 s Seconds is 10, which differs from the starting prevSeconds of 0,
            // so it flashes; it flashes again at 9.99 s.
            if (timer < 11)
            {
                if (prevSeconds != timeCacl.Seconds)
                {
                    prevSeconds = timeCacl.Seconds;
                    TimerAlertAnimation();
                }
            }
            yield return new WaitForEndOfFrame();
            timer -= Time.deltaTime;
        }
        GameOver();
    }

    //Start rush timer
    private IEnumerator RushTimer()
    {
        // Per-target limit in TICKING_CLOCK: four seconds to reach each target.
        // CheckModeAndAddTimer restarts it whenever a target is issued, and running out ends the
        // game.
        timer = 4;
        TimeSpan timeCacl = TimeSpan.FromSeconds(timer);
        while (timer > 0)
        {
            timeCacl = TimeSpan.FromSeconds(timer);
            TimerText.text = string.Format("{0:D2}:{1:D2}", timeCacl.Seconds, Mathf.RoundToInt(timeCacl.Milliseconds / 10));
            yield return new WaitForEndOfFrame();
            timer -= Time.deltaTime;
        }
        GameOver();
    }

    //Start total timer
    private IEnumerator TotalTimerRecorder()
    {
        // Counts up with no end condition of its own, since totalTime only grows. It runs until
        // StopAllCoroutines in GameOver or ResetVariables.
        totalTime = 0;
        TimeSpan timeCacl = TimeSpan.FromSeconds(totalTime);
        int prevScore = score;
        while (totalTime > -1)
        {
            timeCacl = TimeSpan.FromSeconds(totalTime);
            // On every frame within a whole second that is a multiple of 5, prevScore follows
            // score. cheer is raised when two or more points came in since the last frame of the
            // previous such second: a score of 3 at 5.99 s and 5 at 10.0 s sets it.
            if (timeCacl.Seconds % 5 == 0)
            {
                if (score - prevScore >= 2)
                {
                    cheer = true;
                }
                prevScore = score;
            }
            if (!isMultiPlayerMode)
            {
                if (ARGameMode == GameMode.RESTORE_TIME)
                {
                    // RESTORE_TIME shows elapsed whole seconds with minutes folded in; for example
                    // 75.5 s shows as "75:50".
                    TimerText.text = string.Format("{0:D2}:{1:D2}", ((timeCacl.Minutes * 60) + timeCacl.Seconds), Mathf.RoundToInt(timeCacl.Milliseconds / 10));
                }
            }
            yield return new WaitForEndOfFrame();
            totalTime += Time.deltaTime;
        }
    }

    //Check and cheer if tapping quick
    internal void CheckAndCheer()
    {
        if (cheer)
        {
            cheer = false;
            AnimateCheerUpText();
        }
    }

    //Cheer text animation
    public void AnimateCheerUpText()
    {
        if (cheerTextSeq != null)
        {
            cheerTextSeq.Kill();
            cheerTextSeq = null;
        }
        // Scale, child and alpha are reset first, because a killed sequence may have stopped part
        // way.
        cheerUpText.transform.localScale = Vector2.zero;
        cheerUpText.SetActive(true);
        cheerUpText.transform.GetChild(0).localScale = Vector2.zero;
        cheerUpText.transform.GetChild(0).localPosition = Vector2.zero;
        Color tempColor = cheerUpText.GetComponent<Text>().color;
        tempColor.a = 1;
        // The same random index picks both the message and the sound track, so the tracks must
        // line up with randomCheerText.
        int index = UnityEngine.Random.Range(0, randomCheerText.Length);
        cheerUpText.GetComponent<Text>().text = randomCheerText[index];
        cheerUpText.GetComponent<Text>().color = tempColor;
        cheerUpText.transform.GetChild(0).GetComponent<Image>().color = tempColor;
        ARSoundManager.instance.PlayTrack(index);
        // Pops the text in over 0.25 s while its child jumps to scale 110 and offset (300, -450)
        // in 0.05 s. It then holds for 0.25 s, fades over 0.25 s and hides.
        cheerTextSeq = DOTween.Sequence();
        cheerTextSeq.Append(cheerUpText.transform.DOScale(Vector2.one, 0.25f).SetEase(Ease.Linear));
        cheerTextSeq.Join(cheerUpText.transform.GetChild(0).DOScale(110, 0.05f).SetEase(Ease.Linear));
        cheerTextSeq.Join(cheerUpText.transform.GetChild(0).DOLocalMove(new Vector2(300, -450), 0.05f).SetEase(Ease.Linear));
        cheerTextSeq.AppendInterval(0.25f);
        cheerTextSeq.Append(cheerUpText.transform.GetComponent<Text>().DOFade(0f, 0.25f).SetEase(Ease.Linear));
        cheerTextSeq.OnComplete(() =>
        {
            cheerTextSeq = null;
            cheerUpText.transform.localScale = Vector2.zero;
            cheerUpText.SetActive(false);
        });
    }

    //Check mode for timer
    public void CheckModeAndAddTimer()
    {
        // Only TICKING_CLOCK and DEFUSE have per-target timers. Stopping the old coroutine first
        // means only the newest target's timer can end the game.
        if (ARGameMode == GameMode.TICKING_CLOCK || ARGameMode == GameMode.DEFUSE)
        {
            if (isPlaying && !isTutorial)
            {
                if (tickingClockCoroutine != null)
                {
                    StopCoroutine(tickingClockCoroutine);
                }
                if (ARGameMode == GameMode.DEFUSE)
                {
                    tickingClockCoroutine = DefuseTimer();
                }
                else
                {
                    tickingClockCoroutine = RushTimer();
                }
                
                StartCoroutine(tickingClockCoroutine);
            }
        }
    }

    private IEnumerator DefuseTimer()
    {
        // Shows the defuse marker on the target tile in player 0's colour, hides any other marker
        // and counts the limit down on it. GameOver runs if it reaches zero before the next target
        // restarts it.
        TextMeshPro defuseTimerText = null;
        Transform activators = gameArena.transform.GetChild(0).Find("Activators");
        foreach(Transform child in activators)
        {
            GameObject defuse = child.Find("Defuse").gameObject;
            if (child.name.Equals(nextDigit))
            {
                defuse.SetActive(true);
                defuse.transform.GetChild(1).GetComponent<SpriteRenderer>().color = playerColors[0];
                defuseTimerText = defuse.transform.GetChild(1).GetChild(0).GetComponent<TextMeshPro>();
            }
            else
            {
                if (defuse.activeSelf)
                {
                    defuse.SetActive(false);
                }
            }
        }
        float defuseTime = 0f;
        // The limit shrinks as the score grows: 6 s below 5 points, 5 s below 10, 4.5 s below 15,
        // 4 s below 30, else 3.5 s. For example, a score of 12 gives 4.5 s.
        if (score < 5)
        {
            defuseTime = 6f;
        }
        else if (score < 10)
        {
            defuseTime = 5f;
        }
        else if (score < 15)
        {
            defuseTime = 4.5f;
        }
        else if (score < 30)
        {
            defuseTime = 4f;
        }
        else
        {
            defuseTime = 3.5f;
        }
        TimeSpan timeCacl = TimeSpan.FromSeconds(defuseTime);
        while (defuseTime > 0)
        {
            timeCacl = TimeSpan.FromSeconds(defuseTime);
            // defuseTimerText stays null if no tile is named nextDigit, so the target must always
            // name a tile.
            defuseTimerText.text = string.Format("{0:D2}:{1:D2}", timeCacl.Seconds, Mathf.RoundToInt(timeCacl.Milliseconds / 10));
            yield return new WaitForEndOfFrame();
            defuseTime -= Time.deltaTime;
        }
        GameOver();
    }

    internal void StartTwoPlayerGame(int[] val)
    {
        // The host's target list arrives here; leaving the ready phase hides the arrow and starts
        // the shared countdown.
        nextList = val;
        checkPlayerReady = false;
        ActivateTwoPlayerArrow(false, true);
        StartCoroutine(StartGameCountDown());
    }

    //Reset LAN game
    public void ResetTwoPlayer(bool retry = true)
    {
        // Multiplayer ready phase, used for the first setup and for each retry. Exceptions are
        // logged and swallowed, so a failure part way leaves the rest of the steps undone.
        try
        {
            SetLoadingText(string.Empty, "Go to the highlighted point", 2);
            checkPlayerReady = true;
            // The arrow is switched on 0.1 s later through an empty sequence, after the panels
            // below are set up.
            Sequence dummySeq = DOTween.Sequence();
            dummySeq.AppendInterval(0.1f);
            dummySeq.OnComplete(() =>
            {
                dummySeq = null;
                ActivateTwoPlayerArrow(true);
            });

            multiPlayerPanel.SetActive(true);
            multiPlayerPanel.transform.Find("MainPanel").gameObject.SetActive(false);
            lobbyPanel.SetActive(false);

            multiPlayerGamePanel.SetActive(true);
            multiPlayerGamePanel.transform.Find("GradientPanel").Find("SideGradient").GetComponent<Image>().color = playerColors[CustomNetworkManager.instance.pipeline.index];
            multiPlayerGamePanel.transform.Find("GameObjects").gameObject.SetActive(false);
            multiPlayerGamePanel.transform.Find("GameModeText").GetComponent<TextMeshProUGUI>().text = Gamemodes[(int)ARGameMode];
            ResetScore();
            // retry false keeps the ready flags, as on the first arena setup.
            if (retry)
            {
                ResetMultiPlayerReady();
            }
            CustomNetworkManager.instance.pipeline.winners.Clear();
            AndroidHandler.instance.homeScreenBackButton = true;
            AndroidHandler.instance.detectionPanelBackButton = false;
            AndroidHandler.instance.lobbyBackButton = false;
            EnableDetectionPanel(false);
            GACustomEvents.instance.ReportMultiPlayerGameStart((int)ARGameMode, isServer, CustomNetworkManager.instance.connectionLimit);
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
        
    }

    public void ResetMultiPlayerReady()
    {
        // Clears all four slots whatever the connection limit is.
        for (int i = 0; i < 4; i++)
        {
            playerReady[i] = false;
        }
    }

    //Finish server life setup
    public void InitializeTwoPlayerGame(bool server)
    {
        // Only a client closes the lobby panels here.
        if (!server)
        {
            lobbyPanel.SetActive(false);
            multiPlayerPanel.SetActive(false);
        }
    }

    internal void InitializeTwoPlayerArena(Vector3 position, Quaternion rotation)
    {
        // A client spawns its clock once; the pipeline's spawned flag guards against a second
        // arena.
        if (!isServer)
        {
            if (!CustomNetworkManager.instance.pipeline.spawned)
            {
                CustomNetworkManager.instance.pipeline.spawned = true;
                SpawnClock(position, rotation);
            }
        }

        ResetTwoPlayer(false);
        InitializeStaticAnimations();
    }

    //Enable lobby panel
    internal void EnableMultiPlayerConnectionPanel(string[] list, int serverGameMode)
    {
        // Also takes on the host's mode, so joined clients play the mode the host picked.
        ARGameMode = ((GameMode)serverGameMode);
        CustomNetworkManager.instance.clientNames = list.ToList();
        if (!MultiplayerJoinPanel.activeSelf)
        {
            MultiplayerJoinPanel.SetActive(true);
            AndroidHandler.instance.multiplayerJoinPanelBackButton = true;
        }
        MultiplayerJoinPanel.transform.Find("GameMode").GetComponent<TextMeshProUGUI>().text = Gamemodes[(int)serverGameMode];
        MultiplayerJoinPanel.transform.Find("GameMode").GetComponent<TextMeshProUGUI>().color = playerColors[CustomNetworkManager.instance.pipeline.index];
        Transform Parent = MultiplayerJoinPanel.transform.Find("Parent");
        // Rows are rebuilt from scratch on every update.
        foreach (Transform child in Parent)
        {
            Destroy(child.gameObject);
        }
        for (int i = 0; i < list.Length; i++)    //Loop through list of connections
        {
            GameObject temp = Instantiate(MultiplayerJoinPrefab, Parent);
            temp.transform.GetChild(0).GetComponent<Image>().color = playerColors[i];
            Transform nameParent = temp.transform.Find("Parent");
            // Each entry is a display name followed by the manager's separator, and only the part
            // before it is shown. The name field is 24 units wide per character of the full entry.
            string unifiedName = list[i].Split(new string[] { CustomNetworkManager.instance.seperator }, StringSplitOptions.None)[0];
            nameParent.GetChild(0).GetComponent<Text>().text = unifiedName;
            RectTransform nameRect = nameParent.GetChild(0).GetComponent<RectTransform>();
            nameRect.sizeDelta = new Vector2(24 * list[i].Length, nameRect.sizeDelta.y);

            // The local player's row gets a highlight in its colour and black text.
            if (i == CustomNetworkManager.instance.pipeline.index)
            {
                temp.transform.GetChild(1).gameObject.SetActive(true);
                temp.transform.GetChild(1).GetComponent<Image>().color = playerColors[i];
                nameParent.GetChild(0).GetComponent<Text>().color = Color.black;
            }
            // Row 0 gets its extra label, coloured unless it is the local row.
            if(i == 0)
            {
                nameParent.GetChild(1).gameObject.SetActive(true);
                if (i != CustomNetworkManager.instance.pipeline.index)
                {
                    nameParent.GetChild(1).GetComponent<Text>().color = playerColors[i];
                }
            }
        }

        ChangeButtonColor(multiplayerButton.transform, CustomNetworkManager.instance.pipeline.index);
        // The host sees the player count once someone has joined; everyone else sees the waiting
        // text.
        if (isServer)
        {
            if (list.Length > 1)
            {
                multiplayerButton.GetComponentInChildren<Text>().text = "<size=100>" + list.Length + "</size>" + "\nPlayer";
            }
            else
            {
                multiplayerButton.GetComponentInChildren<Text>().text = "WAITING FOR PLAYERS";
            }
        }
        else
        {
            multiplayerButton.GetComponentInChildren<Text>().text = "WAITING FOR PLAYERS";
        }
    }

    public IEnumerator StartGameCountDown()
    {
        // Shared multiplayer start: a 3-2-1 count on the tap button, then the in-game objects, the
        // instruction for the mode, the first target from nextList and the elapsed-time counter.
        FitnessHandler.instance.ResetValues();
        EnableInstructionText(false);
        ChangeTapText(false, true);
        for (int i = 3; i > 0; i--)
        {
            tapButton.transform.Find("TimerText").GetComponent<Text>().text = "<size=50>GAME STARTS IN</size>" + "\n" + i;
            yield return new WaitForSeconds(1.0f);
        }
        ARSoundManager.instance.FadeIn();
        EnableTap(false);
        yield return new WaitForSeconds(0.1f);
        gameStarting = false;

        multiPlayerGamePanel.transform.Find("GameObjects").gameObject.SetActive(true);
        currentTimeIndex = 0;

        if (ARGameMode == GameMode.PICK_QUICK)
        {
            // The picked-up number badge takes this player's colour.
            pickUpObject.GetComponent<Image>().color = playerColors[CustomNetworkManager.instance.pipeline.index];
        }
        switch (ARGameMode)
        {
            case GameMode.PICK_QUICK:
                SetLoadingText(string.Empty, "Rush to the clock center, Pick up the number, Rush to clock point");
                break;
            case GameMode.DEFUSE:
                SetLoadingText(string.Empty, "Find and rush to the ticking clock point");
                break;
            default:
                SetLoadingText(string.Empty, "Look at the clock center and rush to clock point");
                break;
        }
        GenerateNext();
        isPlaying = true;
        StartCoroutine(TotalTimerRecorder());
    }

    //Instruction text
    public void EnableInstructionText(bool value)
    {
        // Toggles only on a change, so repeated calls don't reactivate the panel.
        if (loadingText.transform.parent.gameObject.activeSelf != value)
        {
            loadingText.transform.parent.gameObject.SetActive(value);
        }
    }

    public void SetLoadingText(string message, string instruction = "", int index = -1)
    {
        // message fills the heading and instruction the panel body. With no instruction only the
        // heading shows. Index -1 puts the instruction at the bottom without a button. Any other
        // index dims the screen to 0.75 over 0.1 s, places the panel 100 pixels above screen
        // centre and wires its button: 0 detection, 1 placement, 2 ready highlight, 3 game tag, 4
        // cloud host, 6 relocalise, 5 nothing.
        EnableInstructionText(true);
        loadingText.transform.GetChild(0).GetComponent<Text>().text = message;
        instructionText.text = instruction;
        Transform BG = loadingText.transform.parent.Find("BG");
        if (instruction.Equals(string.Empty))
        {
            BG.gameObject.SetActive(false);
            loadingText.transform.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            BG.gameObject.SetActive(true);
            if (index != -1)
            {
                Color temp = blackBG.GetComponent<Image>().color;
                temp.a = 0;
                blackBG.GetComponent<Image>().color = temp;
                blackBG.SetActive(true);
                blackBG.GetComponent<Image>().DOFade(0.75f, 0.1f);
                float toggleHeight = Screen.height / 2;
                BG.position = new Vector2(Screen.width / 2, toggleHeight + 100);
                BG.GetChild(2).gameObject.SetActive(true);
                Button Val = BG.GetChild(2).GetComponent<Button>();
                // Clearing first keeps listeners from earlier instructions off the button.
                Val.onClick.RemoveAllListeners();
                switch (index)
                {
                    case 0:
                        Val.onClick.AddListener(EnableDetection);
                        break;
                    case 1:
                        Val.onClick.AddListener(PlaceClockInstruction);
                        break;
                    case 2:
                        // Taps stay off until the player confirms with the button.
                        canEnableTap = false;
                        Val.onClick.AddListener(StartHighlight);
                        break;
                    case 3:
                        Val.onClick.AddListener(StartGameTag);
                        break;
                    case 4:
                        Val.onClick.AddListener(MapLocation);
                        break;
                    case 5:
                        break;
                    case 6:
                        Val.onClick.AddListener(Relocalize);
                        break;
                }
                loadingText.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                blackBG.SetActive(false);
                loadingText.transform.GetChild(0).gameObject.SetActive(true);
                BG.GetChild(2).gameObject.SetActive(false);
                // Button-less instructions sit 450 units below their anchor with no dimming.
                BG.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -450);
            }
        }
    }

    private void Relocalize()
    {
        CustomNetworkManager.instance.pipeline.Relocalize();
    }

    public void MapLocation()
    {
        
        // Only in multiplayer: hides the host button and starts hosting the anchor.
        if (isMultiPlayerMode)
        {
            EnableHostButton(false);
            GameArenaDetector.instance.HostCloudAnchor();
        }
    }

    private void StartHighlight()
    {
        // StartHighlight and StartGameTag reopen taps; clearing showedTapButton lets the current
        // tile react again.
        canEnableTap = true;
        showedTapButton = false;
    }
    private void StartGameTag()
    {
        canEnableTap = true;
        showedTapButton = false;
    }
    private void EnableDetection()
    {
        TurnOnGroundDetection();
        EnableDetectionPanel(true, true);
    }

    public void TurnOnGroundDetection()
    {
        // planeDetected false lets the detector report a plane again.
        canDetectPlane = true;
        GameArenaDetector.instance.planeDetected = false;
    }

    private IEnumerator TurnOnGroundDetectionWithDelay()
    {
        yield return new WaitForSeconds(1f);
        TurnOnGroundDetection();
    }

    private void PlaceClockInstruction()
    {
        // Dragging and the place and redo buttons open only after the instruction is confirmed.
        canEnableDrag = true;
        RedoDetectionButton.SetActive(true);
        placeObjectButton.SetActive(true);
    }

    public void TurnDial(bool reset = false)
    {
        if(mirrorSequence != null)
        {
            mirrorSequence.Kill();
            mirrorSequence = null;
        }

        // newArray starts as order itself. Rotate returns a new array, so order never changes and
        // each turn rotates from the base layout, not from the previous turn.
        int[] newArray = order;
        Transform activators = gameArena.transform.GetChild(0).Find("Activators");
        // reset puts the base layout back at once. Tiles are renamed and retagged from order,
        // masks show at full size, and masks, centre and arrows take tile 6's orientation.
        if (reset)
        {
            int index = 0;
            foreach (Transform child in activators)
            {
                // Face 12 uses sprite 0, and sprite 4's mask gets a small offset. Tags "1" to "12"
                // must exist in the project's tag list, since Unity throws when a tag is unknown.
                int spriteIndex = newArray[index] == 12 ? 0 : newArray[index];
                child.tag = newArray[index].ToString();
                child.name = newArray[index].ToString();
                Transform mask = child.Find("Mask");
                mask.localScale = Vector3.one;
                mask.GetComponent<SpriteRenderer>().sprite = sprites[spriteIndex];
                mask.GetComponent<SpriteMask>().sprite = sprites[spriteIndex];
                if (spriteIndex == 4)
                {
                    mask.localPosition = new Vector3(-0.1f, 0.15f, 0f);
                }
                else
                {
                    mask.localPosition = Vector3.zero;
                }
                index++;
            }
            activators.Find("6").Find("Mask").localRotation = Quaternion.Euler(0f, 0f, 0f);
            Vector3 targetRot = activators.Find("6").Find("Mask").rotation.eulerAngles;
            foreach (Transform child in activators)
            {
                Transform mask = child.Find("Mask");
                mask.rotation = Quaternion.Euler(targetRot.x, targetRot.y, targetRot.z);
                gameArena.transform.Find("Next").transform.rotation = Quaternion.Euler(targetRot.x, targetRot.y, targetRot.z);
                Transform arrows = gameArena.transform.GetChild(0).Find("Arrows");
                arrows.rotation = Quaternion.Euler(targetRot.x, targetRot.y, targetRot.z);
            }

        }
        else
        {
            // Animated turn: the masks shrink over 0.4 s, then the callback renames every tile,
            // then the masks grow back over 0.35 s. Meanwhile masks, centre and arrows rotate to
            // tile 6's new orientation over 0.35 s.
            mirrorSequence = DOTween.Sequence();
            foreach (Transform child in activators)
            {
                Transform mask = child.Find("Mask");
                mirrorSequence.Join(mask.DOScale(0, 0.4f).SetEase(Ease.Linear));
            }
            mirrorSequence.AppendCallback(() => {
                // The int upper bound of Range is exclusive, so the layout moves 1 to 11 places
                // and never comes back unchanged.
                int random = UnityEngine.Random.Range(1, 12);
                bool rotateRight = random == 0;
                newArray = Rotate(order, random, rotateRight);
                // Redraws while the slot the player just hit would carry the new target, so the
                // player always has to move.
                while (newArray[prevDigitIndex] == int.Parse(nextDigit))
                {
                    random = UnityEngine.Random.Range(1, 12);
                    rotateRight = random == 0;
                    newArray = Rotate(order, random, rotateRight);
                }
                int index = 0;
                foreach (Transform child in activators)
                {
                    int spriteIndex = newArray[index] == 12 ? 0 : newArray[index];
                    child.tag = newArray[index].ToString();
                    child.name = newArray[index].ToString();
                    Transform mask = child.Find("Mask");
                    mask.GetComponent<SpriteRenderer>().sprite = sprites[spriteIndex];
                    mask.GetComponent<SpriteMask>().sprite = sprites[spriteIndex];
                    if (spriteIndex == 4)
                    {
                        mask.localPosition = new Vector3(-0.1f, 0.15f, 0f);
                    }
                    else
                    {
                        mask.localPosition = Vector3.zero;
                    }
                    index++;
                }
                activators.Find("6").Find("Mask").localRotation = Quaternion.Euler(0f, 0f, 0f);
                Vector3 targetRot = activators.Find("6").Find("Mask").rotation.eulerAngles;
                foreach (Transform child in activators)
                {
                    Transform mask = child.Find("Mask");
                    mask.transform.DORotate(targetRot, 0.35f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
                }
                gameArena.transform.Find("Next").transform.DORotate(targetRot, 0.35f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
                Transform arrows = gameArena.transform.GetChild(0).Find("Arrows");
                arrows.DORotate(targetRot, 0.35f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            });
            foreach (Transform child in activators)
            {
                Transform mask = child.Find("Mask");
                mirrorSequence.Join(mask.DOScale(1, 0.35f).SetEase(Ease.Linear));
            }
            mirrorSequence.OnComplete(() =>
            {
                mirrorSequence = null;
            });
        }
    }

    public int[] Rotate(int[] numbers, int cycles, bool goRight = false)
    {
        // A left rotation moves the first item to the end, cycles times: {12,1,...,11} by 1 gives
        // {1,...,11,12}. goRight moves the last item to the front instead. The input array isn't
        // modified.
        LinkedList<int> list = new LinkedList<int>(numbers);

        if (goRight)
        {
            for (int i = 0; i < cycles; i++)
            {
                var node = list.Last;
                list.RemoveLast();
                list.AddFirst(node);
            }

            return list.ToArray();
        }

        for (int i = 0; i < cycles; i++)
        {
            var node = list.First;
            list.RemoveFirst();
            list.AddLast(node);
        }



        return list.ToArray();
    }

    //Increment score
    public void SetScore()
    {
        // Single-player point. In the tutorial, the first point pauses taps behind a mode-specific
        // instruction (index 3), and the second point starts the real countdown. Outside the
        // tutorial, only the instruction is hidden, from the second point on.
        score++;
        ScoreText.text = score.ToString();
        if (score == 1)
        {
            if (ShowTutorial() && isTutorial)
            {
                canEnableTap = false;
                switch (ARGameMode)
                {
                    case GameMode.DEFUSE:
                        SetLoadingText(string.Empty, "New Clock Point will be highlighted. Rush before the time runs out", 3);
                        break;
                    case GameMode.PICK_QUICK:
                        SetLoadingText(string.Empty, "New number will be shown at the clock center. Pick & Rush to clock point", 3);
                        break;
                    case GameMode.SPEED_RUN:
                    case GameMode.TICKING_CLOCK:
                    case GameMode.RESTORE_TIME:
                    case GameMode.TURNING_DIAL:
                        SetLoadingText(string.Empty, "New number will be shown at the clock center. Rush to clock point", 3);
                        break;
                }
            }
        }
        if (score > 1)
        {
            EnableInstructionText(false);
            if (ShowTutorial() && isTutorial)
            {
                isTutorial = false;
                StartCoroutine(StartSinglePlayerCountDown());
            }
        }
    }

    public void SetTwoPlayerScore(int index, int score, float duration)
    {
        // Network score update for player index, ignored unless playing. Reaching 10 ends the
        // game; otherwise the scoreboard rows are reordered.
        if (isPlaying)
        {
            if ((int)duration != -1)
            {
                serverDuration = duration;
            }
            twoPlayerScore[index] = score;
            twoPlayerScoreText[index].text = twoPlayerScore[index].ToString();

            if (twoPlayerScore[index] == 10)
            {
                GameOver(index);
            }
            else
            {
                // Ranks the players by sorting a copy in descending order and mapping each rank
                // back to a player; equal scores resume the search after the last player found.
                // Example: with scores {3,5,3,0} and three players, the sorted copy {5,3,3,0}
                // gives players 1, 0, then 2.
                int[] array = new int[4];
                Array.Copy(twoPlayerScore, array, 4);
                Array.Sort(array);
                Array.Reverse(array);
                int prevIndex = 0;
                int previousIndex = 0;
                for (int i = 0; i < CustomNetworkManager.instance.connectionLimit; i++)
                {
                    int location = 0;

                    if (prevIndex == array[i])
                    {
                        location = Array.IndexOf(twoPlayerScore, array[i], previousIndex + 1);
                    }
                    else
                    {
                        location = Array.IndexOf(twoPlayerScore, array[i]);
                    }
                    prevIndex = array[i];
                    previousIndex = location;
                    // Rows in MultiPlayerScoreHandler.players are indexed by player and moved to
                    // their rank through sibling order.
                    Transform obj = MultiPlayerScoreHandler.instance.players[location];
                    obj.SetSiblingIndex(i);
                }

                // In multiplayer TICKING_CLOCK, any player's point advances this device's target
                // too.
                if (ARGameMode == GameMode.TICKING_CLOCK)
                {
                    ScaleDownDigitAndGenerate();
                }
            }
        }
    }

    //Reset score
    public void ResetScore()
    {
        if (isMultiPlayerMode)
        {
            // Multiplayer clears all four slots and their texts.
            for (int i = 0; i < 4; i++)
            {
                twoPlayerScore[i] = 0;
                twoPlayerScoreText[i].text = twoPlayerScore[i].ToString();
            }
        }
        else
        {
            score = 0;
            ScoreText.text = score.ToString();
        }
    }

    //Timer alert animation
    public void TimerAlertAnimation()
    {
        // The side gradient flashes red: up to full alpha in 0.1 s and down in 0.9 s, filling the
        // one-second spacing between alerts.
        Transform sideGradient = singlePlayerGamePanel.transform.Find("GradientPanel").Find("SideGradient");
        Color temp = Color.red;
        temp.a = 0;
        sideGradient.GetComponent<Image>().color = temp;
        if (alertSeq != null)
        {
            alertSeq.Kill();
            alertSeq = null;
        }
        alertSeq = DOTween.Sequence();
        alertSeq.Append(sideGradient.GetComponent<Image>().DOFade(1f, 0.1f));
        alertSeq.Append(sideGradient.GetComponent<Image>().DOFade(0f, 0.9f));
        alertSeq.OnComplete(() => {
            alertSeq = null;
        });
    }

    public void SetStats(bool setFitnessStats = true)
    {
        // Premium shows distance and duration rows, with duration hidden for single-player
        // RESTORE_TIME, whose score is already a time. Otherwise the non-premium card is tinted
        // with the player's colour.
        if (setFitnessStats)
        {
            FitnessHandler.instance.SetStats();
        }
        Transform stats = gameOverPanel.transform.Find("Stats");
        if (SettingsHandler.instance.BoughtPremium())
        {
            Transform statsParent = stats.GetChild(1).Find("Parent");
            statsParent.GetChild(0).Find("Measured").GetComponent<Text>().text = FitnessHandler.instance.GetCurrentDistance() + "M";
            statsParent.GetChild(1).gameObject.SetActive(!(ARGameMode == GameMode.RESTORE_TIME && !isMultiPlayerMode));
            TimeSpan timeCacl = TimeSpan.FromSeconds(GetCurrentGameDuration());
            string tempDuration = string.Format("{0:D2}:{1:D2}", ((timeCacl.Minutes * 60) + timeCacl.Seconds), Mathf.RoundToInt(timeCacl.Milliseconds / 10));
            // Duration is shown as whole seconds; for example, 75.9 becomes "75s".
            statsParent.GetChild(1).Find("Measured").GetComponent<Text>().text = (int)timeCacl.TotalSeconds + "s";
            stats.GetChild(0).gameObject.SetActive(false);
            stats.GetChild(1).gameObject.SetActive(true);
        }
        else
        {

            if (isMultiPlayerMode)
            {
                stats.GetChild(0).GetChild(1).GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = playerColors[CustomNetworkManager.instance.pipeline.index];
            }
            else
            {
                stats.GetChild(0).GetChild(1).GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = playerColors[0];
            }
            stats.GetChild(1).gameObject.SetActive(false);
            stats.GetChild(0).gameObject.SetActive(true);
        }
    }

    public void SetCalories(string kcal)
    {
        // Fills the third premium stats row; it shows only when SetStats picked the premium
        // layout.
        Transform statsParent = gameOverPanel.transform.Find("Stats").GetChild(1).Find("Parent");
        statsParent.GetChild(2).Find("Measured").GetComponent<Text>().text = kcal;
    }


    //Game over actions
    public void GameOver(int index = 0)
    {

        // The ad is requested before the wipe starts.
        if (!SettingsHandler.instance.BoughtPremium())
        {
            AdIntegrator.instance.RequestAdvertisement();
        }

        // Everything else runs after the screen wipe: play stops, the dial resets, animations and
        // coroutines (timers included) end, the stats fill, and the single-player or multiplayer
        // result shows.
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            AndroidHandler.instance.gameOverButton = true;
            isPlaying = false;
            islocked = false;
            TurnDial(true);
            gameArena.GetComponent<AnimateClock>().CheckMode();
            EnableTap(false);
            EnableInstructionText(false);
            ResetSequences();
            // This also stops TotalTimerRecorder, so totalTime stays at the finishing time that
            // SetStats then uses.
            StopAllCoroutines();
            SetStats();
            if (ARGameMode == GameMode.PICK_QUICK)
            {
                EnableCylinder(false);
            }

            // Only single player and player 0 may replay; other players see a plain label,
            // matching the check in ReplayGame.
            gameOverPanel.transform.Find("PlayAgain").Find("Text").GetComponent<TextMeshProUGUI>().text = (isMultiPlayerMode && CustomNetworkManager.instance.pipeline.index == 0 || !isMultiPlayerMode) ? "PLAY AGAIN" : "GAME OVER";

            if (isMultiPlayerMode)
            {
                MultiPlayerGameOver();
            }
            else
            {
                SinglePlayerGameOver();
            }
            tint.SetActive(false);
            EnableGoToDigit(false);
            gameOverPanel.SetActive(true);
            gameOverPanel.transform.Find("SinglePlayer").gameObject.SetActive(!isMultiPlayerMode);
            gameOverPanel.transform.Find("MultiPlayer").gameObject.SetActive(isMultiPlayerMode);
            AnimateFadeOut();
        });
    }

    public void MultiPlayerGameOver()
    {
        // Result rows use the same tie-aware ranking as SetTwoPlayerScore. clientNames must be in
        // player-index order, since a row's name is read at the player's index. The top row gets
        // the flag, and the local row decides YOU WON or YOU LOST, so on a tie for first only the
        // player found first wins.
        GACustomEvents.instance.ReportMultiPlayerGameComplete((int)ARGameMode, isServer, CustomNetworkManager.instance.connectionLimit);
        ChangeButtonColor(gameOverPanel.transform.Find("PlayAgain"), CustomNetworkManager.instance.pipeline.index);
        multiPlayerPanel.SetActive(false);
        int[] array = new int[4];
        Array.Copy(twoPlayerScore, array, 4);
        Array.Sort(array);
        Array.Reverse(array);
        Transform gameOverParent = gameOverPanel.transform.Find("MultiPlayer").Find("Parent");
        foreach (Transform child in gameOverParent)
        {
            Destroy(child.gameObject);
        }
        string[] players = CustomNetworkManager.instance.clientNames.ToArray();
        int prevIndex = 0;
        int previousIndex = 0;
        for (int i = 0; i < CustomNetworkManager.instance.connectionLimit; i++)
        {
            int location = 0;

            if (prevIndex == array[i])
            {
                location = Array.IndexOf(twoPlayerScore, array[i], previousIndex + 1);
            }
            else
            {
                location = Array.IndexOf(twoPlayerScore, array[i]);
            }
            prevIndex = array[i];
            previousIndex = location;
            GameObject temp = Instantiate(MultiplayerResultPrefab, gameOverParent);
            temp.transform.GetChild(0).GetComponent<Image>().color = playerColors[location];
            temp.transform.GetChild(1).GetComponent<Image>().color = playerColors[location];
            temp.transform.Find("Score").GetComponent<Text>().text = twoPlayerScore[location].ToString();
            string deviceName = players[location].Split(new string[] { CustomNetworkManager.instance.seperator }, StringSplitOptions.None)[0];
            temp.transform.Find("DeviceName").GetComponent<Text>().text = deviceName;
            gameOverPanel.transform.Find("MultiPlayer").Find("Result").GetComponent<TextMeshProUGUI>().color = playerColors[CustomNetworkManager.instance.pipeline.index];
            if (i == 0)
            {
                temp.transform.Find("Flag").gameObject.SetActive(true);
            }
            if (location == CustomNetworkManager.instance.pipeline.index)
            {
                temp.transform.Find("FadeLine").gameObject.SetActive(true);
                temp.transform.Find("DeviceName").GetComponent<Text>().color = Color.black;
                if (i == 0)
                {
                    gameOverPanel.transform.Find("MultiPlayer").Find("Result").GetComponent<TextMeshProUGUI>().text = "YOU WON";
                }
                else
                {
                    gameOverPanel.transform.Find("MultiPlayer").Find("Result").GetComponent<TextMeshProUGUI>().text = "YOU LOST";
                }
            }
        }
    }

    public void SinglePlayerGameOver()
    {
        // RESTORE_TIME reports elapsed whole seconds against the best time; the other modes report
        // points against the best score.
        GACustomEvents.instance.ReportSinglePlayerGameComplete((int)ARGameMode);
        ResetTimerObjects();
        ChangeButtonColor(gameOverPanel.transform.Find("PlayAgain"), 0);
        singlePlayerGamePanel.transform.Find("GameObjects").gameObject.SetActive(false);
        singlePlayerGamePanel.SetActive(false);
        if (ARGameMode == GameMode.RESTORE_TIME)
        {
            //Score
            TimeSpan timeCacl = TimeSpan.FromSeconds(totalTime);
            string score = string.Format("{0:D2}:{1:D2}", timeCacl.Seconds, Mathf.RoundToInt(timeCacl.Milliseconds / 10));
            gameOverPanel.transform.Find("SinglePlayer").Find("Text").GetComponent<Text>().text = "DURATION";
            gameOverPanel.transform.Find("SinglePlayer").Find("Score").GetComponent<Text>().text = (int)timeCacl.TotalSeconds + "s";
            timeCacl = TimeSpan.FromSeconds(FitnessHandler.instance.GetHighScore());
            string highScore = string.Format("{0:D2}:{1:D2}", timeCacl.Seconds, Mathf.RoundToInt(timeCacl.Milliseconds / 10));
            gameOverPanel.transform.Find("SinglePlayer").Find("BestScore").GetComponent<Text>().text = "BEST " + (int)timeCacl.TotalSeconds + "s";
        }
        else
        {
            gameOverPanel.transform.Find("SinglePlayer").Find("Text").GetComponent<Text>().text = "SCORE";
            gameOverPanel.transform.Find("SinglePlayer").Find("Score").GetComponent<Text>().text = score.ToString();
            gameOverPanel.transform.Find("SinglePlayer").Find("BestScore").GetComponent<Text>().text = "BEST " + FitnessHandler.instance.GetHighScore();
        }
    }

    //Replay game
    public void ReplayGame()
    {
        // Player 0 asks for a retry through the pipeline; single player goes back into the ready
        // phase and, without premium, shows an ad.
        if ((isMultiPlayerMode && CustomNetworkManager.instance.pipeline.index == 0) || !isMultiPlayerMode)
        {
            Sequence screenWipe = AnimateFadeIn();
            screenWipe.OnComplete(() =>
            {
                gameOverPanel.SetActive(false);
                if (isMultiPlayerMode)
                {
                    CustomNetworkManager.instance.pipeline.CmdRetryGame();
                }
                else
                {
                    InitializeArena();
                    if (!SettingsHandler.instance.BoughtPremium())
                    {
                        AdIntegrator.instance.ShowAdvertisement();
                    }
                }
                AnimateFadeOut();
            });
        }
    }

    //Generate next digit to scan
    public void GenerateNext()
    {
        // prevDigitIndex keeps the slot of the tile just hit, as Tapped set it, for TurnDial.
        if (isMultiPlayerMode)
        {
            // Multiplayer reads the next shared target; once the list runs out, nextDigit keeps
            // its last value.
            if(currentTimeIndex < nextList.Length)
            {
                nextDigit = (nextList[currentTimeIndex]).ToString();
                currentTimeIndex++;
            }
        }
        else
        {
            // First target of a run: seeding with 6 makes the loop below pick a number other than
            // 6, the tile the player starts from.
            if (score == 0)
            {
                nextDigit = "6";
            }
            string prevDigit = nextDigit;
            switch (ARGameMode)
            {
                case GameMode.SPEED_RUN:
                case GameMode.PICK_QUICK:
                case GameMode.DEFUSE:
                case GameMode.TICKING_CLOCK:
                case GameMode.TURNING_DIAL:
                    // Draws 1 to 12 until the value differs from the current target, so a target
                    // never repeats back to back.
                    while (nextDigit.Equals(prevDigit))
                    {
                        prevDigit = UnityEngine.Random.Range(1, 13).ToString();
                    }
                    nextDigit = prevDigit;
                    break;
                case GameMode.RESTORE_TIME:
                    if (currentTimeIndex < nextList.Length)
                    {
                        nextDigit = (nextList[currentTimeIndex]).ToString();
                        currentTimeIndex++;
                    }
                    break;
            }
        }
        // PICK_QUICK shows the number on the pickup cylinder instead of at the centre.
        if (ARGameMode == GameMode.PICK_QUICK)
        {
            EnableCylinder(true);
            gameArena.transform.Find("Next").Find("GoToDigit").GetComponent<TextMeshPro>().text = string.Empty;
        }
        else if (ARGameMode == GameMode.DEFUSE)
        {
            gameArena.transform.Find("Next").Find("GoToDigit").GetComponent<TextMeshPro>().text = string.Empty;
            // Single-player DEFUSE outside the tutorial gets its marker from DefuseTimer instead.
            if (isMultiPlayerMode || (!isMultiPlayerMode && isTutorial))
            {
                Transform activators = gameArena.transform.GetChild(0).Find("Activators");
                foreach (Transform child in activators)
                {
                    GameObject defuse = child.Find("Defuse").gameObject;
                    if (child.name.Equals(nextDigit))
                    {
                        defuse.SetActive(true);
                        defuse.transform.GetChild(1).GetComponent<SpriteRenderer>().color = isMultiPlayerMode ? playerColors[CustomNetworkManager.instance.pipeline.index] : playerColors[0];
                        TextMeshPro defuseTimerText = defuse.transform.GetChild(1).GetChild(0).GetComponent<TextMeshPro>();
                        defuseTimerText.text = string.Empty;
                    }
                    else
                    {
                        if (defuse.activeSelf)
                        {
                            defuse.SetActive(false);
                        }
                    }
                }
            }
        }
        else
        {
            // The other modes show RUSH TO and the number at the centre.
            gameArena.transform.Find("Next").Find("GoToDigit").GetComponent<TextMeshPro>().text = "<size=4>RUSH TO</size>" + "\n" + nextDigit;
            gameArena.transform.Find("Next").Find("GoToDigit").GetComponent<TextMeshPro>().lineSpacing = -20;
            EnableGoToDigit(true);
        }
        // TURNING_DIAL turns the dial after each point, once nextDigit is already set, so TurnDial
        // can keep it away from prevDigitIndex.
        if (ARGameMode == GameMode.TURNING_DIAL && score > 0 )
        {
            TurnDial();
        }
        if (!isMultiPlayerMode)
        {
            CheckModeAndAddTimer();
        }
        // Ends the lock raised by the previous hit.
        ScaleUpDigit();
    }

    //Enable cylinder
    public void EnableCylinder(bool enable)
    {
        // Resets the pickup: not picked up, back at local (0, 0.2, 0), labelled with the new
        // target, and with its on-screen badge hidden.
        Transform temp = gameArena.transform.GetChild(0).Find("PickUpAndDrop").GetChild(0);
        temp.GetComponent<CylinderHandler>().pickedUp = false;
        if (temp.gameObject.activeSelf != enable)
        {
            temp.gameObject.SetActive(enable);
        }
        temp.GetChild(0).GetComponent<TextMeshPro>().text = "<size=1.5>PICK\n</size>" + nextDigit;
        temp.transform.localPosition = new Vector3(0, 0.2f, 0f);
        pickUpObject.transform.GetChild(0).GetComponent<Text>().text = nextDigit;
        pickUpObject.SetActive(false);
    }

    private bool HasPacket()
    {
        bool result = false;
        // Outside PICK_QUICK there is nothing to pick up, so every hit on the target counts.
        if (ARGameMode == GameMode.PICK_QUICK)
        {
            Transform temp = gameArena.transform.GetChild(0).Find("PickUpAndDrop").GetChild(0);
            result = temp.GetComponent<CylinderHandler>().pickedUp;
        }
        else
        {
            result = true;
        }
        return result;
    }

    //Generate next pattern
    public int[] MultiPlayerGenerateNext(int limit)
    {
        List<int> newList = new List<int>();
        // Draws until ten distinct values other than 6 and 12 are found. Exactly ten such values
        // exist (1 to 5 and 7 to 11), so the result is a shuffle of them and limit is ignored.
        if (ARGameMode == GameMode.RESTORE_TIME)
        {
            while (newList.Count < 10)
            {
                int digit = UnityEngine.Random.Range(1, 13);
                if (!newList.Contains(digit) && digit != 6 && digit != 12)
                {
                    newList.Add(digit);
                }
            }
        }
        else
        {
            // Other modes: limit values from 1 to 12, with the first never 6 (the start tile) and
            // no value equal to the one before it.
            while (newList.Count < limit)
            {
                int digit = UnityEngine.Random.Range(1, 13);
                if (newList.Count == 0)
                {
                    if (digit != 6)
                    {
                        newList.Add(digit);
                    }
                }
                else if (newList[newList.Count - 1] != digit)
                {
                    newList.Add(digit);
                }
            }
        }
        return newList.ToArray();
    }

    //Display homePanel
    public void DisplayHomePanel()
    {
        Sequence ScreenWipe = AnimateFadeIn();
        ScreenWipe.OnComplete(() =>
        {
            warningPanel.SetActive(false);
            homePanel.SetActive(true);
            AnimateFadeOut();
        });
    }

    //Reset all variables
    public void ResetVariables()
    {
        // Full teardown to a menu state: coroutines and sequences stop, arena and blueprint are
        // destroyed, flags and panels reset, and the AR session restarts with detection off.
        StopAllCoroutines();
        // Hides every object under the camera's overlay parent, including the ones
        // EnableDetectionPanel and SavedMap toggle.
        foreach (Transform child in Camera.main.transform.GetChild(0).GetChild(0).transform)
        {
            child.gameObject.SetActive(false);
        }
        wasMapping = false;
        wasSyncing = false;
        ResetSequences();
        if (gameArena != null)
        {
            Destroy(gameArena);
            Destroy(gameArena.transform.parent.gameObject);
        }
        if (bluePrint != null)
        {
            Destroy(bluePrint);
        }
        savingMap = false;
        placedObject = false;
        islocked = false;
        for (int i = 0; i < 4; i++)
        {
            playerReady[i] = false;
        }
        checkPlayerReady = false;
        gameStarting = false;
        isPlaying = false;
        // MultiPlayerBackButton sets this back to true afterwards, since it stays in multiplayer.
        isMultiPlayerMode = false;
        isServer = false;
        cheer = false;
        isTutorial = false;
        isTutorialDone = false;
        singlePlayerGamePanel.SetActive(false);
        multiPlayerPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        tapButton.SetActive(false);
        EnableHostButton(false);
        placeObjectButton.SetActive(false);
        RedoDetectionButton.SetActive(false);
        disconnectAlert.gameObject.SetActive(false);
        warningPanel.SetActive(false);
        tint.SetActive(false);
        cheerUpText.SetActive(false);
        homePanel.SetActive(false);
        modeSelectionPanel.SetActive(false);
        MultiplayerJoinPanel.SetActive(false);
        settingsPanel.SetActive(false);
        pickUpObject.SetActive(false);
        activityPanel.SetActive(false);
        EnableInstructionText(false);
        EnableGoToDigit(false);
        EnableDetectionPanel(false);
        blackBG.SetActive(false);
        cheerUpText.transform.localScale = Vector2.zero;
        if (gameArena != null)
        {
            Destroy(gameArena);
            Destroy(gameArena.transform.parent.gameObject);
        }
        ResetTimerObjects();
        CustomNetworkManager.instance.ResetValues();
        GameArenaDetector.instance.ResetSession();
        canDetectPlane = false;
        // The opposite of TurnOnGroundDetection: planeDetected is true and canDetectPlane is
        // false.
        GameArenaDetector.instance.planeDetected = true;
        ARSoundManager.instance.FadeOut();
    }

    //Press to go homepanel
    public void GoHome()
    {
        ResetVariables();
        homePanel.SetActive(true);
    }

    //Reset timer animation objects to initial value
    private void ResetTimerObjects()
    {
        // Undoes the red alert: the side gradient returns to player 0's colour at full alpha.
        cheer = false;
        Transform sideGradient = singlePlayerGamePanel.transform.Find("GradientPanel").Find("SideGradient");
        Color temp = playerColors[0];
        temp.a = 1;
        sideGradient.GetComponent<Image>().color = temp;
    }

    //Activate game mode selection panel
    public void ShowModeSelectionPanel()
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            // Everything is reset under the wipe before mode selection opens.
            ResetVariables();
            homePanel.SetActive(false);
            modeSelectionPanel.SetActive(true);
            AnimateFadeOut();
        });
    }

    //back button
    public void BackButtonAction()
    {
        AndroidHandler.instance.detectionPanelBackButton = false;
        // Reports the stage being abandoned: host mapping first, then syncing, else a general
        // failure.
        if (isMultiPlayerMode)
        {
            if(wasMapping && isServer)
            {
                GACustomEvents.instance.ReportMultiPlayerGameMappingDone((int)ARGameMode, false);
            }
            else if (wasSyncing)
            {
                GACustomEvents.instance.ReportMultiPlayerGameSyncFail((int)ARGameMode, isServer);
            }
            else
            {
                GACustomEvents.instance.ReportMultiPlayerGameFail((int)ARGameMode, isServer);
            }
            MultiPlayerBackButton();
        }
        else
        {
            GACustomEvents.instance.ReportSinglePlayerGameFail((int)ARGameMode);
            ShowModeSelectionPanel();
        }
    }

    public void MultiPlayerBackButton()
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            // The host goes back to mode selection and stops hosting and the discovery broadcast.
            // A client goes back to the multiplayer main panel and stops its client and broadcast.
            if (isServer)
            {
                ResetVariables();
                homePanel.SetActive(false);
                modeSelectionPanel.SetActive(true);
                if (CustomNetworkManager.instance.broadcastInitialized)
                {
                    CustomNetworkManager.instance.StopHost();
                    CustomNetworkDiscovery.instance.StopBroadcast();
                    CustomNetworkManager.instance.broadcastInitialized = false;
                }
            }
            else
            {
                
                ResetVariables();
                multiPlayerPanel.SetActive(true);
                homePanel.SetActive(false);
                AndroidHandler.instance.multiplayerBackButton = true;
                AndroidHandler.instance.lobbyBackButton = false;
                multiPlayerPanel.transform.Find("MainPanel").gameObject.SetActive(true);
                multiPlayerPanel.transform.Find("LobbyPanel").gameObject.SetActive(false);
                multiPlayerGamePanel.gameObject.SetActive(false);
                if (CustomNetworkManager.instance.broadcastInitialized)
                {
                    CustomNetworkManager.instance.StopClient();
                    CustomNetworkDiscovery.instance.StopBroadcast();
                    CustomNetworkManager.instance.broadcastInitialized = false;
                }
            }
            // ResetVariables cleared multiplayer mode; it is set again because both destinations
            // are multiplayer screens.
            isMultiPlayerMode = true;
            AndroidHandler.instance.multiplayerJoinPanelBackButton = false;
            AnimateFadeOut();
        });
    }

    public void ModePanelBackButton()
    {
        AndroidHandler.instance.modeSelectionBackButton = false;
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            // In multiplayer, returns to the multiplayer panel's first child with the next two
            // hidden; otherwise goes home.
            if (isMultiPlayerMode)
            {
                AndroidHandler.instance.multiplayerBackButton = true;
                multiPlayerPanel.SetActive(true);
                multiPlayerPanel.transform.GetChild(0).gameObject.SetActive(true);
                multiPlayerPanel.transform.GetChild(1).gameObject.SetActive(false);
                multiPlayerPanel.transform.GetChild(2).gameObject.SetActive(false);
                modeSelectionPanel.SetActive(false);
            }
            else
            {
                GoHome();
            }
            AnimateFadeOut();
        });
    }

    //Cloud anchor

    public void LoadWorldMap()
    {
    }
    //Cloud Anchor
    public void SaveWorlMap()
    {
    }

    //Cloud Anchor
    internal void SavedMap()
    {
        try
        {
            // After saving, hides the camera overlay, records a saved location in PlayerPrefs and
            // moves on to the ready-phase arrow; errors are logged.
            Camera.main.transform.GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(false);
            PlayerPrefs.SetString("HasSavedGameLocation", "true");
            SetLoadingText(string.Empty, "Go to the highlighted point", -1);
            ActivateArrow(true);
            savingMap = false;
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void ShowSettings(bool value)
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            AndroidHandler.instance.settingsBackButton = value;
            settingsPanel.SetActive(value);
            AnimateFadeOut();
        });
    }

    public void ShowActivityPanel(bool value)
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(()=>
        {
            AndroidHandler.instance.activityPanelBackButton = value;
            activityPanel.SetActive(value);
            AnimateFadeOut();
        });
    }

    public Sequence AnimateFadeIn() 
    {
        // isAnimating stays true until AnimateFadeOut completes.
        AndroidHandler.instance.isAnimating = true;
        screenTransitionObject.gameObject.SetActive(true);
        Sequence sequence = DOTween.Sequence();
        // The wipe and its second child both shrink to zero over 0.2 s; callers attach OnComplete
        // to swap panels at that point.
        sequence.Append(screenTransitionObject.DOSizeDelta(new Vector2(0, 0), 0.2f).SetEase(Ease.Linear));
        sequence.Join(screenTransitionObject.transform.GetChild(1).GetComponent<RectTransform>().DOSizeDelta(new Vector2(0, 0), 0.2f).SetEase(Ease.Linear));
        return sequence;
    }

    public void AnimateFadeOut()
    {
        Sequence sequence = DOTween.Sequence();
        // Grows back over 0.2 s, with the child 200 units larger than the wipe, then hides it.
        sequence.Append(screenTransitionObject.DOSizeDelta(new Vector2(4096, 4096), 0.2f).SetEase(Ease.Linear));
        sequence.Join(screenTransitionObject.transform.GetChild(1).GetComponent<RectTransform>().DOSizeDelta(new Vector2(4296, 4296), 0.2f).SetEase(Ease.Linear));
        sequence.OnComplete(() =>
        {
            screenTransitionObject.gameObject.SetActive(false);
            AndroidHandler.instance.isAnimating = false;
        });
    }

    public void BackToHome()
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            // Clears the back-button routing before going home.
            AndroidHandler.instance.Reset();
            GoHome();
            AnimateFadeOut();
        });
    }

    public void GameOverBackButton()
    {
        AndroidHandler.instance.gameOverButton = false;
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            // Non-premium players see an ad when they leave the results.
            if (!SettingsHandler.instance.BoughtPremium())
            {
                AdIntegrator.instance.ShowAdvertisement();
            }
            GoHome();
            AnimateFadeOut();
        });
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void ShowHomePanel(bool value)
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            // The home and warning panels are shown one at a time.
            warningPanel.SetActive(!value);
            homePanel.SetActive(value);
            AnimateFadeOut();
        });
    }

    public void ShowInstructionPanel(bool value)
    {
        // Closing stores the key OnStartButtonClick checks, so the panel won't open on its own
        // again.
        if (!value)
        {
            PlayerPrefs.SetString("ShowInstructionPanel", false.ToString());
        }
        instructionPanel.SetActive(value);
        AndroidHandler.instance.helpBackButton = true;
        AnimateFadeOut();
    }

    public void CloseInstructionPanel(bool value)
    {
        Sequence screenWipe = AnimateFadeIn();
        screenWipe.OnComplete(() =>
        {
            if (!value)
            {
                PlayerPrefs.SetString("ShowInstructionPanel", false.ToString());
            }
            AndroidHandler.instance.helpBackButton = value;
            instructionPanel.SetActive(value);
            AnimateFadeOut();
            AnimateFadeOut();
        });
    }

    public void ConnectToServer()
    {
        // An empty address is ignored; anything else becomes the network manager's server address.
        if (!field.text.Equals(string.Empty))
        {
            CustomNetworkManager.instance.networkAddress = field.text;
            CustomNetworkManager.instance.StartClient();
        }
    }

    private void OnDigitScaledDown()
    {
        // During the post-tutorial countdown the digit is hidden instead of issuing a target,
        // because StartSinglePlayerCountDown issues one itself.
        if (!isTutorialDone)
        {
            GenerateNext();
        }
        else {
            gameArena.transform.Find("Next").Find("GoToDigit").localScale = Vector3.zero;
        }
        nextSeq = null;
    }
    private void HideCheerUpText()
    {
        // Same cleanup as the cheer sequence's OnComplete.
        cheerTextSeq = null;
        cheerUpText.transform.localScale = Vector2.zero;
        cheerUpText.SetActive(false);
    }
}
