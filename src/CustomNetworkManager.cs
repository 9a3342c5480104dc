/*
 * Runs the host or client side of a local multiplayer AR session: it starts networking and LAN
 * discovery, reacts to connects and disconnects, and tracks each player's progress before play.
 * InitializeNetwork first calls ResetValues to tear down any earlier session, then either hosts
 * and broadcasts or listens for hosts. The reset flag stays true from a teardown until the next
 * start, so disconnect callbacks raised by the teardown itself show no alerts. The locationSync
 * and receivedMap arrays hold one flag per player slot and are checked up to connectionLimit.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CustomNetworkManager : NetworkManager
{
    public static CustomNetworkManager instance;

    public NetworkTransmissionScript pipeline;

    public GameObject arLocationGameobject;

    public Text arRelocationStatusText;

    public byte[] worldMap;

    public bool broadcastInitialized;

    public bool server;
    internal bool mappingDone;
    internal int connectionLimit;
    internal bool gameStarted;

    /// <summary>
    /// Four slots, matching the value of 4 that ResetValues gives connectionLimit.
    /// </summary>
    public bool[] locationSync = new bool[4];
    public bool[] receivedMap = new bool[4];

    public bool reset = true;

    /// <summary>
    /// Each clientNames entry ends with this marker followed by its connection id, which is how a
    /// disconnect is matched to a name.
    /// </summary>
    internal string seperator = "$CONNECTION_ID$";

    public List<string> clientNames = new List<string>();

    public List<int> disconnectClients = new List<int>();

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public void InitializeNetwork(bool host)
    {
        // Calling this again while a session is active does nothing.
        if (!isNetworkActive)
        {
            ResetValues();

            networkAddress = Network.player.ipAddress;

            if (host)
            {
                ARGameManager.instance.EnableDetectionPanel(false, false);
                ARGameManager.instance.EnableInstructionText(false);
                StartHost();

                // The broadcast string is set before Initialize, which prepares the data that
                // StartAsServer sends.
                CustomNetworkDiscovery.instance.SetServerBroadcastString();
                CustomNetworkDiscovery.instance.Initialize();
                CustomNetworkDiscovery.instance.StartAsServer();
                broadcastInitialized = true;

                GameArenaDetector.instance.debugText.text = Network.player.ipAddress;

                // After two seconds, checks whether hosting actually started and shows the
                // disconnect alert if it did not.
                StartCoroutine(CheckServerStart());
            }
            else
            {
                CustomNetworkDiscovery.instance.ResetDiscoveredNetworks();
                CustomNetworkDiscovery.instance.Initialize();
                CustomNetworkDiscovery.instance.StartAsClient();
                broadcastInitialized = true;
            }

            server = host;
            reset = false;
        }
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);

        if (!reset)
        {
            // During a game, if the count minus the dropped connection falls below 2, only the
            // alert is shown. For example, 2 connections give 1.
            if (NetworkServer.connections.Count - 1 < 2 && gameStarted)
            {
                ARGameManager.instance.disconnectAlert.SetActive(true);
            }
            else
            {
                int index = 0;
                // Finds the position of the dropped client's name, and before the game also
                // removes it. The break ends the loop right after the removal, so the changed list
                // is not iterated any further. If no name matches, index ends equal to the list's
                // count.
                foreach (string name in clientNames)
                {
                    if (name.EndsWith(seperator + conn.connectionId))
                    {
                        if (!gameStarted)
                        {
                            clientNames.Remove(name);
                        }

                        break;
                    }

                    index++;
                }

                disconnectClients.Add(index);

                if (!gameStarted)
                {
                    // Before the game, the remaining players' lists are refreshed. During it, the
                    // others are told which slot left.
                    pipeline.CmdRefreshList(index, (int)ARGameManager.instance.ARGameMode);
                }
                else
                {
                    pipeline.CmdSetClientDisconnectedAck(index);
                }
            }
        }
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);

        if (!ARGameManager.instance.isServer)
        {
            Sequence sequence = ARGameManager.instance.AnimateFadeIn();
            sequence.OnComplete(() =>
            {
                ARGameManager.instance.InitializeTwoPlayerGame(false);
                ARGameManager.instance.AnimateFadeOut();
            });
        }
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        // Skipped when the disconnect comes from ResetValues stopping the client.
        if (!reset)
        {
            Sequence sequence = ARGameManager.instance.AnimateFadeIn();
            sequence.OnComplete(() =>
            {
                AndroidHandler.instance.disconnectedBackButton = true;
                ARGameManager.instance.disconnectAlert.SetActive(true);
                ARGameManager.instance.AnimateFadeOut();
            });
        }

    }

    public void ResetValues()
    {
        reset = true;
        gameStarted = false;

        clientNames.Clear();

        disconnectClients.Clear();

        connectionLimit = 4;

        for (int i = 0; i < 4; i++)
        {
            locationSync[i] = false;
            receivedMap[i] = false;
        }

        // Discovery is stopped before the host or client, so no further broadcasts are sent or
        // received.
        if (broadcastInitialized)
        {
            CustomNetworkDiscovery.instance.StopBroadcast();
            broadcastInitialized = false;
        }

        if (isNetworkActive)
        {
            if (server)
            {
                StopHost();
            }
            else
            {
                StopClient();
            }
        }

        mappingDone = false;

        // Also cancels a CheckServerStart still pending from the previous session.
        StopAllCoroutines();
    }

    IEnumerator CheckServerStart()
    {
        yield return new WaitForSeconds(2f);

        if(!isNetworkActive)
        {
            Sequence sequence = ARGameManager.instance.AnimateFadeIn();
            sequence.OnComplete(() =>
            {
                ARGameManager.instance.disconnectAlert.SetActive(true);
                ARGameManager.instance.AnimateFadeOut();
            });
        }
    }

    public int GetIndex()
    {
        return NetworkServer.connections.Count;
    }

    internal bool HasEveryoneReceivedMap()
    {
        bool result = true;

        // Only the first connectionLimit slots count. With a limit of 3, slots 0 to 2 must be true
        // and slot 3 is ignored.
        for (int i = 0; i < connectionLimit; i++)
        {
            if (!receivedMap[i])
            {
                result = false;
                break;
            }
        }

        return result;
    }

    internal bool LocationSynched()
    {
        bool result = true;

        for (int i = 0; i < connectionLimit; i++)
        {
            if (!locationSync[i])
            {
                result = false;
                break;
            }
        }

        return result;
    }

    public void StartMultiplayerARGame()
    {
        // Needs more than one server connection before a game can start.
        if (ARGameManager.instance.isServer && NetworkServer.connections.Count > 1)
        {
            gameStarted = true;
            // Fixes the player count here, so later map and location checks wait only for those
            // who had joined.
            connectionLimit = NetworkServer.connections.Count;
            Sequence sequence = ARGameManager.instance.AnimateFadeIn();
            sequence.OnComplete(() =>
            {
                ARGameManager.instance.InitializeTwoPlayerGame(true);

                if (broadcastInitialized)
                {
                    CustomNetworkDiscovery.instance.StopBroadcast();
                    broadcastInitialized = false;
                }

                // Sent inside the fade callback after the local two-player setup, so clients
                // receive the final player count.
                pipeline.CmdSetMultiPlayerMode(connectionLimit);

                ARGameManager.instance.AnimateFadeOut();
            });
        }
    }
}
