// The host's part: the player's hands and feet. Each typed command becomes touches, keys, the
// phone's position or a stand-in peer's message, and runs the frames that follow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Turns each typed command into input the game sees. Run splits a line into words and dispatches
/// on the first word, and an action that finds its target ends by running ActionTime or RunTime of
/// game time, so the game's scripts react before the next command is read. Taps and typing find
/// their targets by searching the canvas that Scene built, and walking moves the main camera onto
/// the clock arena's tiles. Peer commands drive NetworkTransmissionScript objects found by their
/// connection and kept in a static list that Reset empties. Show and its helpers read back the
/// visible texts and the clock's state.
/// </summary>
public static class Player
{
    /// <summary>Game time that passes after each action, as a player's pace; a run to a tile takes longer.</summary>
    public const float ActionTime = 0.5f, RunTime = 1f;

    /// <summary>
    /// Peer number n is the entry at index n - 1. A peer that leaves while a game runs keeps its
    /// slot with a null conn, and the score is counted here by the score command, not read back
    /// from the game.
    /// </summary>
    static readonly List<(NetworkConnection conn, NetworkTransmissionScript script, int score)> peers =
        new List<(NetworkConnection, NetworkTransmissionScript, int)>();

    public static void Reset() => peers.Clear();

    /// <summary>Runs one command line; returns false on quit.</summary>
    public static bool Run(string line)
    {
        // Empty entries are dropped, so runs of spaces collapse: "type  hello   world" reaches
        // Type as "hello world".
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are not echoed and never end the loop.
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        Console.WriteLine("> " + line.Trim());
        switch (w[0])
        {
            // The when guards send a command that lacks its arguments, such as a bare "tap", to
            // the default branch as unknown.
            case "tap" when w.Length > 1: Tap(w[1]); break;
            // Any word other than "left", including a misspelling, swipes to the right.
            case "swipe" when w.Length > 1: Swipe(w[1] == "left"); break;
            case "type" when w.Length > 1: Type(string.Join(" ", w.Skip(1))); break;
            case "drag" when w.Length > 2: Drag(F(w[1]), F(w[2])); break;
            case "walk" when w.Length > 1: Walk(w[1]); break;
            case "back": Back(); break;
            case "wait" when w.Length > 1: Engine.Run(F(w[1])); break;
            case "show": Show(); break;
            case "quit": return false;
            case "peer" when w.Length > 2: Peer(w); break;
            case "found" when w.Length > 2: Found(w[1], string.Join(" ", w.Skip(2))); break;
            default: Console.WriteLine("unknown command: " + line.Trim()); break;
        }
        // Checked after every command, so a command that makes the game quit stops the read loop
        // as "quit" does.
        return !Application.isQuitting;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any locale; text that is not a number
    /// throws instead of being skipped.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// The object's world x and y are used directly as the touch point, and the z value is dropped
    /// by the Vector3 to Vector2 conversion.
    /// </summary>
    static Vector2 ScreenPoint(GameObject go) => go.transform.position;

    /// <summary>The active object of that name, or else the button that shows that text.</summary>
    static GameObject Tappable(string name)
    {
        GameObject go = Engine.FindActive(name);
        if (go != null) return go;
        // Only reached when no active object has that name. The canvas is searched depth-first and
        // the first active text that matches after Clean wins, so two visible buttons labelled the
        // same resolve to the one earlier in the hierarchy.
        foreach (var g in Walk(Scene.canvas.transform))
        {
            if (!g.activeInHierarchy) continue;
            string text = g.GetComponent<Text>()?.text ?? g.GetComponent<TMP_Text>()?.text;
            if (text == null || Clean(text) != name) continue;
            // Climbs from the text to its nearest ancestor with a Button. A matching text with no
            // Button above it is passed over and the search goes on.
            for (Transform t = g.transform; t != null; t = t.parent)
                if (t.GetComponent<Button>() != null) return t.gameObject;
        }
        return null;
    }

    /// <summary>The phone's keyboard: the text goes into the active input field.</summary>
    public static void Type(string text)
    {
        // Takes the first active InputField in depth-first order. Time still runs when none is
        // found.
        var field = Walk(Scene.canvas.transform).Where(g => g.activeInHierarchy).Select(g => g.GetComponent<InputField>()).FirstOrDefault(f => f != null);
        if (field == null) Console.WriteLine("no input field on screen");
        else field.text = text;
        Engine.Run(ActionTime);
    }

    /// <summary>A finger taps the active object of that name (or the button showing that text): pointer enter
    /// and down, then up and exit, and its Button is clicked once (unless a ButtonPointer clicks it itself).</summary>
    public static void Tap(string name)
    {
        GameObject go = Tappable(name);
        if (go == null)
        {
            Console.WriteLine("nothing named " + name + " on screen");
            return;
        }
        var graphic = go.GetComponent<Graphic>();
        // A Graphic that does not take raycasts refuses the tap before any touch or event is sent.
        // An object with no Graphic is tapped anyway.
        if (graphic != null && !graphic.raycastTarget)
        {
            Console.WriteLine(name + " does not take taps now");
            return;
        }
        var data = new PointerEventData { position = ScreenPoint(go) };
        // Each touch phase gets its own Engine.Step, so Began and Ended fall in different steps
        // and the handlers run between them.
        Input.SetTouch(TouchPhase.Began, data.position);
        Engine.Step();
        foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
        foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        Input.SetTouch(TouchPhase.Ended, data.position);
        Engine.Step();
        foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
        var button = go.GetComponent<Button>();
        // Pointer handlers have already run by this point. The click is then skipped for a
        // disabled Button or for one that has a ButtonPointer.
        if (button != null && go.GetComponent<ButtonPointer>() == null && button.enabled) button.onClick.Invoke();
        Engine.Run(ActionTime);
    }

    /// <summary>One finger across the screen: "left" moves the finger to the left.</summary>
    public static void Swipe(bool left)
    {
        // The swipe runs along the middle row of the screen across 60% of its width. With a width
        // of 1000, "left" goes from x 800 to x 200, and there is no Moved phase between the two.
        float y = Screen.height / 2f, from = Screen.width * (left ? 0.8f : 0.2f), to = Screen.width * (left ? 0.2f : 0.8f);
        Input.SetTouch(TouchPhase.Began, new Vector2(from, y));
        Engine.Step();
        Input.SetTouch(TouchPhase.Ended, new Vector2(to, y));
        Engine.Step();
        Engine.Run(ActionTime);
    }

    /// <summary>
    /// Began, Moved and Ended all happen at the same point, one step each: a press held in place,
    /// not a movement.
    /// </summary>
    public static void Drag(float x, float y)
    {
        Input.SetTouch(TouchPhase.Began, new Vector2(x, y));
        Engine.Step();
        Input.SetTouch(TouchPhase.Moved, new Vector2(x, y));
        Engine.Step();
        Input.SetTouch(TouchPhase.Ended, new Vector2(x, y));
        Engine.Step();
        Engine.Run(ActionTime);
    }

    /// <summary>The phone (main camera) moves onto a clock tile, or onto the pick-up at the centre.</summary>
    public static void Walk(string name)
    {
        var arena = ARGameManager.instance.gameArena;
        if (arena == null)
        {
            Console.WriteLine("no clock placed");
            return;
        }
        // Child 0 of the arena is the clock node that Scene.BuildArena adds first, and "center"
        // means that node's PickUpAndDrop child 0. Any other name is looked up among the
        // Activators tiles, which are named "12", "1" … "11".
        Transform clock = arena.transform.GetChild(0);
        Transform target = name == "center" ? clock.Find("PickUpAndDrop").GetChild(0) : clock.Find("Activators").Find(name);
        if (target == null)
        {
            Console.WriteLine("no tile " + name);
            return;
        }
        // The camera is placed half a unit above the target, and RunTime, which is longer than a
        // tap's pace, is then run.
        Camera.main.transform.position = target.position + new Vector3(0, 0.5f, 0);
        Engine.Run(RunTime);
    }

    public static void Back()
    {
        Input.PressKey(KeyCode.Escape);
        Engine.Step();
        Engine.Run(ActionTime);
    }

    static void Peer(string[] w)
    {
        if (w[1] == "join")
        {
            // A null connection returns silently, with no peer added and no time run.
            var conn = CustomNetworkManager.instance.ConnectPeer("peer-" + w[2]);
            if (conn == null) return;
            // The step comes before the lookup so that the connection's NetworkTransmissionScript
            // can be found. If none matches, First throws.
            Engine.Step();
            var script = conn_Player(conn);
            peers.Add((conn, script, 0));
            // what NetworkTransmissionScript.Start sends: the device name and the separator
            script.CmdSetConnectionIndex(w[2] + "$CONNECTION_ID$");
            Engine.Run(ActionTime);
            return;
        }
        // Numbers are 1-based positions in the list. A leave before the start removes the entry,
        // so later peers move down by one: with peers 1, 2 and 3, if 2 leaves, the old 3 becomes
        // 2.
        int n = int.Parse(w[1]);
        if (n < 1 || n > peers.Count)
        {
            Console.WriteLine("no peer " + n);
            return;
        }
        var peer = peers[n - 1];
        if (peer.conn == null)
        {
            Console.WriteLine("peer " + n + " left");
            return;
        }
        switch (w[2])
        {
            case "ack": peer.script.CmdSendAck(n); break;
            case "synced": peer.script.CmdSetLocationSynced(n); break;
            case "ready": peer.script.CmdReadyPlayer(n); break;
            case "score":
                // The tuple is a value, so the new score has to be written back into the list. The
                // local copy still holds the old score, which is why peer.score + 1 is also the
                // score sent: 2 stored becomes 3, and 3 is sent.
                peers[n - 1] = (peer.conn, peer.script, peer.score + 1);
                peer.script.CmdUpdateScore(n, peer.score + 1, -1);
                break;
            case "leave":
                // as the game's own list: the slot is freed before the start, kept while the game runs
                int names = CustomNetworkManager.instance.clientNames.Count;
                CustomNetworkManager.instance.DisconnectPeer(peer.conn);
                // The change in clientNames' count decides between removing the entry and keeping
                // it with a null conn.
                if (CustomNetworkManager.instance.clientNames.Count < names) peers.RemoveAt(n - 1);
                else peers[n - 1] = (null, peer.script, peer.score);
                break;
            default: Console.WriteLine("unknown peer message " + w[2]); return;
        }
        Engine.Run(ActionTime);
    }

    static NetworkTransmissionScript conn_Player(NetworkConnection conn) =>
        Engine.Roots.Select(g => g.GetComponent<NetworkTransmissionScript>()).First(s => s != null && s.connectionToClient == conn);

    static void Found(string address, string data)
    {
        var discovery = CustomNetworkDiscovery.instance;
        // A broadcast is only delivered while discovery is a client. Otherwise a message is
        // printed, and time runs either way.
        if (discovery.isClient) discovery.OnReceivedBroadcast(address, data);
        else Console.WriteLine("not listening for games");
        Engine.Run(ActionTime);
    }

    /// <summary>
    /// Removes rich-text tags and turns newlines into spaces: "&lt;b&gt;12&lt;/b&gt;\n" becomes
    /// "12".
    /// </summary>
    static string Clean(string text) => Regex.Replace(text, "<[^>]+>", string.Empty).Replace("\n", " ").Trim();

    /// <summary>Prints what is on screen: each active panel's visible texts, and the clock's centre.</summary>
    public static void Show()
    {
        // Only direct children of the canvas count as panels. Each is printed with the texts of
        // its whole subtree, and panels that have no visible on-screen text are left out.
        foreach (Transform panel in Scene.canvas.transform)
        {
            if (!panel.gameObject.activeInHierarchy) continue;
            var texts = Texts(panel, true).ToList();
            if (texts.Count == 0) continue;
            Console.WriteLine("[" + panel.name + "] " + string.Join(" | ", texts));
        }
        // The clock line is printed only after an arena exists, and a null manager instance is
        // allowed.
        var arena = ARGameManager.instance != null ? ARGameManager.instance.gameArena : null;
        if (arena != null) Console.WriteLine("[Clock] " + string.Join(" | ", Clock(arena.transform)));
        foreach (var label in GUI.labels.Values) Console.WriteLine("[FPS] " + label);
    }

    /// <summary>What the clock shows: the number at its centre, a ticking tile, the pick-up.</summary>
    static IEnumerable<string> Clock(Transform arena)
    {
        // "placed" always comes first, so the line is never empty once an arena exists.
        yield return "placed";
        var digit = arena.Find("Next").Find("GoToDigit");
        // The digit is listed only while it is active and scaled above 0.01, which leaves out a
        // digit that is shrunk to nothing.
        if (digit.gameObject.activeInHierarchy && digit.localScale.x > 0.01f) yield return Clean(digit.GetComponent<TMP_Text>().text);
        Transform clock = arena.GetChild(0);
        foreach (Transform tile in clock.Find("Activators"))
        {
            var defuse = tile.Find("Defuse");
            // GetChild(1).GetChild(0) is the Countdown under Bomb in Scene.Tile's layout. Trim
            // drops the trailing space when the countdown is empty.
            if (defuse.gameObject.activeInHierarchy) yield return ("ticking at " + tile.name + " " + defuse.GetChild(1).GetChild(0).GetComponent<TMP_Text>().text).Trim();
        }
        var pickUp = clock.Find("PickUpAndDrop").GetChild(0);
        // The cylinder's child 0 is its Number text.
        if (pickUp.gameObject.activeInHierarchy) yield return "pick-up: " + Clean(pickUp.GetChild(0).GetComponent<TMP_Text>().text);
    }

    /// <summary>
    /// Inclusive bounds, so a point exactly on the screen's edge counts as on screen.
    /// </summary>
    static bool OnScreen(Vector3 p) => p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;

    static IEnumerable<string> Texts(Transform root, bool screen)
    {
        foreach (var g in Walk(root))
        {
            if (!g.activeInHierarchy) continue;
            string text = null;
            float alpha = 1;
            // A legacy Text is read before a TMP_Text on the same object.
            if (g.GetComponent<Text>() is Text t) { text = t.text; alpha = t.color.a; }
            else if (g.GetComponent<TMP_Text>() is TMP_Text m) { text = m.text; alpha = m.color.a; }
            // A text is kept only if it is non-blank, more opaque than 0.05 and scaled above 0.01
            // in x, and, when screen is true, placed inside the screen, so faded or shrunk labels
            // do not print.
            if (!string.IsNullOrWhiteSpace(text) && alpha > 0.05f && g.transform.lossyScale.x > 0.01f && (!screen || OnScreen(g.transform.position))) yield return Clean(text);
        }
    }

    /// <summary>
    /// Pre-order and depth-first, starting with t itself, yielded lazily through nested iterators.
    /// </summary>
    static IEnumerable<GameObject> Walk(Transform t)
    {
        yield return t.gameObject;
        foreach (Transform child in t)
            foreach (var g in Walk(child)) yield return g;
    }
}
