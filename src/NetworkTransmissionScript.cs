/*
 * Keeps a multiplayer AR session in step over Unity's UNet by relaying each request from a
 * player's own object through a server Command. The Command then fans out as a ClientRpc to every
 * client, or as a TargetRpc to one connection, so ARGameManager and CustomNetworkManager change
 * the same way everywhere. The owning instance becomes CustomNetworkManager.instance.pipeline in
 * Start and sends its device name, and the server answers with the connection index kept in index,
 * which later messages carry to say which player acted. After the mode is set, the server streams
 * the cloud anchor id to clients, which store it and acknowledge it. Once HasEveryoneReceivedMap
 * is true, players sync location, and later the members relay scores, tags, arrows, retries and
 * finishing order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkTransmissionScript : NetworkTransmitter
{
    /// <summary>
    /// Guards Update so the index-0 player builds the arena only once, on the first frame after
    /// LocationSynched reports true.
    /// </summary>
    public bool spawned = false;

    /// <summary>
    /// Starts at 9 until TargetSetConnectionIndex overwrites it, and Update acts only when index is
    /// 0, so a fresh instance cannot take the index-0 branches before the server answers.
    /// </summary>
    public int index = 9;

    /// <summary>
    /// Player indices in the order RpcSetWinnerIndex delivers them on this instance, so position 0
    /// is first place; GetGameResult reads places from this order.
    /// </summary>
    public List<int> winners = new List<int>();    

    // Use this for initialization
    void Start()
    { 
        // Only the owning player's instance registers as the pipeline, so later calls through
        // pipeline always use the object this client can send Commands from.
        if (isLocalPlayer)
        {
            CustomNetworkManager.instance.pipeline = this;
            
            // The server appends the connection id after the separator added here, so a stored
            // entry reads as device name, separator, then id.
            CmdSetConnectionIndex(CustomNetworkDiscovery.instance.GetDeviceName() + CustomNetworkManager.instance.seperator);
        }

        // Every instance subscribes, and the handlers reach back through pipeline rather than
        // this, so it doesn't matter which instance raises the event.
        OnDataCompletelyReceived += OnDataComepletelyReceivedDelegate;
        OnDataFragmentReceived += OnDataFragmentReceivedDelegate;
    }

    // Update is called once per frame
    void Update()
    {
        if (isLocalPlayer)
        {
            if (!spawned && index == 0)
            {
                if (CustomNetworkManager.instance.LocationSynched())
                {
                    //if user is server
                    //set 2 player arena
                    var v = ARGameManager.instance.gameArena.transform;

                    // Hides the camera's nested child at path 0/0/1 before placing the arena;
                    // RpcSendAck, RpcSendSetClientDisconnectedAck and Relocalize show the same
                    // object again.
                    Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);

                    ARGameManager.instance.InitializeTwoPlayerArena(v.position, v.rotation);

                    spawned = true;
                }
            }

            // Polled each frame on the index-0 player for as long as checkPlayerReady stays set.
            if(ARGameManager.instance.checkPlayerReady && index==0)
            {
                ARGameManager.instance.CheckReady();
            }
        }
    }

    //Spawn clock, activate 2 player arena and initialize arena on all clients
    [Command]
    public void CmdSpawnClock(Vector3 position, Quaternion rotation)
    {
        // Places the arena on every client at the pose given, doing the same hide-and-initialize
        // steps that Update does locally.
        RpcSpawnClock(position, rotation);
    }

    //Spawn clock, activate 2 player arena and initialize arena on all clients
    [ClientRpc]
    public void RpcSpawnClock(Vector3 position, Quaternion rotation)
    {
        Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);

        ARGameManager.instance.InitializeTwoPlayerArena(position, rotation);
    }

    [Command]
    public void CmdSendList(int[] val)
    {
        // Passes the int array unchanged to StartTwoPlayerGame on every client.
        RpcReceiveList(val);
    }

    [ClientRpc]
    public void RpcReceiveList(int[] val)
    {
        ARGameManager.instance.StartTwoPlayerGame(val);
    }

    [Command]
    void CmdSyncedLocation()
    {
        // The arena pose is read on the server, then sent back only over the requesting client's
        // connection.
        var v = ARGameManager.instance.gameArena.transform;

        TargetSpawnClock(connectionToClient, v.position, v.rotation);
    }

    [TargetRpc]
    void TargetSpawnClock(NetworkConnection networkConnection, Vector3 position, Quaternion rotation)
    {
        Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);

        ARGameManager.instance.InitializeTwoPlayerArena(position, rotation);
    }

    [Command]
    public void CmdSetClientDisconnectedAck(int disconnectedClientIndex)
    {
        RpcSendSetClientDisconnectedAck(disconnectedClientIndex);
    }

    [ClientRpc]
    public void RpcSendSetClientDisconnectedAck(int disconnectedClientIndex)
    {        
        // Marks the index as both location-synced and holding the map, so this entry counts as
        // done in later HasEveryoneReceivedMap checks; the sync step inside runs only when the
        // index wasn't already marked, and mirrors RpcSendAck.
        CustomNetworkManager.instance.locationSync[disconnectedClientIndex] = true;

        if (!CustomNetworkManager.instance.receivedMap[disconnectedClientIndex])
        {
            CustomNetworkManager.instance.receivedMap[disconnectedClientIndex] = true;

            if (CustomNetworkManager.instance.HasEveryoneReceivedMap())
            {
                if (!ARGameManager.instance.isServer)
                {
                    ARGameManager.instance.SetLoadingText("SYNCING", "Go to player 1's position and point at the clock", 6);
                }
                else
                {
                    Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

                    CustomNetworkManager.instance.pipeline.LocationSynced();
                }
            }
        }

        // Ready is also set, so the ready check on player 0 counts this index as ready.
        ARGameManager.instance.playerReady[disconnectedClientIndex] = true;
    }

    [TargetRpc]
    public void TargetSetConnectionIndex(NetworkConnection networkConnection, int connectionIndex)
    {
        // A TargetRpc runs on the object it was invoked on, and this check keeps the assigned
        // index to the owning instance only.
        if(isLocalPlayer)
        {
            index = connectionIndex;
        }
    }

        //Store client's device name and send connection index and device names
    [Command]
    public void CmdSetConnectionIndex(string deviceName)
    {
        // Appending connectionId makes entries from devices with the same name distinct; a
        // repeated request from the same connection matches an existing entry and is ignored, so
        // no index or list is sent again.
        var deviceNameAndIndex = deviceName + connectionToClient.connectionId;

        if(!CustomNetworkManager.instance.clientNames.Contains(deviceNameAndIndex))
        {
            TargetSetConnectionIndex(connectionToClient, connectionToClient.connectionId);

            CustomNetworkManager.instance.clientNames.Add(deviceNameAndIndex);

            //Call all clients to update device name list 
            RpcSetDeviceNames(CustomNetworkManager.instance.clientNames.ToArray(), (int)ARGameManager.instance.ARGameMode);
        }        
    }

    [ClientRpc]
    public void RpcSetDeviceNames(string[] deviceNames, int gameMode)
    {
        ARGameManager.instance.EnableMultiPlayerConnectionPanel(deviceNames, gameMode);        
    }

    //Remove client from list and update connection indexes
    [Command]
    public void CmdRefreshList(int removedClientIndex, int serverGameMode)
    {
        // Broadcasts the server's current clientNames along with the removed index and mode,
        // leaving the index adjustment to each client.
        RpcRefreshList(CustomNetworkManager.instance.clientNames.ToArray(), removedClientIndex, serverGameMode);
    }

    [ClientRpc]
    public void RpcRefreshList(string[] deviceNames, int removedClientIndex, int serverGameMode)
    {
        // Each client closes the gap in its own index: with players 0, 1, 2 and index 1 removed,
        // player 2 becomes 1 while player 0 keeps 0.
        if(CustomNetworkManager.instance.pipeline.index > removedClientIndex)
        {
            CustomNetworkManager.instance.pipeline.index--;
        }

        ARGameManager.instance.EnableMultiPlayerConnectionPanel(deviceNames, serverGameMode);
    }

    [Command]
    public void CmdReadyPlayer(int val)
    {
        RpcReadyPlayer(val);
    }

    [ClientRpc]
    public void RpcReadyPlayer(int val)
    {
        ARGameManager.instance.playerReady[val] = true;
    }

    //Send ready state to server when user taps on ready button
    internal void Ready()
    {
        // The local index travels with the request so RpcReadyPlayer marks the same playerReady
        // slot on every client.
        CmdReadyPlayer(index);
    }

    //Send cloud id to server
    public void SendCloudID()
    {
        // The anchor id is encoded as ASCII, matching the ASCII decode in
        // OnDataComepletelyReceivedDelegate; both ends must keep the same encoding.
        byte[] serializedAnchorID = System.Text.Encoding.ASCII.GetBytes(GameArenaDetector.instance.cloudAnchorId);

        CmdSendWorldMap(serializedAnchorID);
    }

    //Send world map to all clients
    [Command]
    public void CmdSendWorldMap(byte [] data)
    {
        // Runs on the server, where the inherited coroutine streams the bytes to clients and
        // raises the fragment and complete events there.
        StartCoroutine(SendBytesToClientsRoutine(0, data));
    }

    /// <summary>
    /// Broadcasts this player's index as synced first; only the server then goes on to show a
    /// waiting message worded for two or more players.
    /// </summary>
    public void LocationSynced()
    {
        //Send true to all clients
        CmdSetLocationSynced(index);

        if (!ARGameManager.instance.isServer)
        {
            return;
        }

        if (ARGameManager.instance.multiPlayerGameMode == ARGameManager.MultiPlayerGameMode.TWO_PLAYER)
        {            
            ARGameManager.instance.SetLoadingText(string.Empty, "Waiting for opponent to sync", -1);
        }
        else
        {
            ARGameManager.instance.SetLoadingText(string.Empty, "Waiting for other players to sync", -1);
        }
    }

    [Command]
    public void CmdSetLocationSynced(int index)
    {
        RpcSetLocationSynced(index);
    }

    [ClientRpc]
    public void RpcSetLocationSynced(int index)
    {
        // Writes the same slot of locationSync on every client, keyed by player index.
        CustomNetworkManager.instance.locationSync[index] = true;
    }

    //Set multiplayer mode on all clients
    [Command]
    internal void CmdSetMultiPlayerMode(int connectionCount)
    {
        RpcSetMultiPlayerMode(connectionCount);
    }

    [ClientRpc]
    public void RpcSetMultiPlayerMode(int connectionCount)
    {        
        // The mode is applied before panels change and ready flags reset, and the anchor id is
        // sent only from the server after that, so the transfer starts once the server's own
        // client has the mode.
        ARGameManager.instance.SetMultiPlayerMode(connectionCount);

        ARGameManager.instance.MultiplayerJoinPanel.SetActive(false);

        AndroidHandler.instance.multiplayerJoinPanelBackButton = false;

        ARGameManager.instance.EnableDetectionPanel(true, false);

        //Reset all multiplayer ready
        ARGameManager.instance.ResetMultiPlayerReady();
        
        //Only send map after mode is synched
        if(ARGameManager.instance.isServer)
        {
            SendCloudID();
        }
    }

    //Decode received cloud anchor id and acknowledge it
    void OnDataComepletelyReceivedDelegate(int transmissionId, byte[] data)
    {
        // The whole payload is decoded as the anchor id, and the acknowledgement goes through
        // pipeline because UNet accepts Commands only from an object the client has authority
        // over.
        GameArenaDetector.instance.cloudAnchorId = System.Text.Encoding.ASCII.GetString(data);

        CustomNetworkManager.instance.pipeline.SendDataAcknowledgement();
    }

    //Receive data gradually
    void OnDataFragmentReceivedDelegate(int transmissionId, byte[] data)
    {
        // Fragments change only the loading text, worded by whether this device is the server.
        if(ARGameManager.instance.isServer)
        {
            ARGameManager.instance.SetLoadingText(string.Empty, "Sending game info", -1);
        }
        else
        {
            ARGameManager.instance.SetLoadingText(string.Empty, "Receiving game info", -1);
        }
    }

    void OnDataComepletelySentDelegate(int transmissionId, byte[] data)
    {

    }

    void OnDataFragmentSentDelegate(int transmissionId, byte[] data)
    {

    }

    public void SendDataAcknowledgement()
    {
        // Uses the pipeline's index rather than this instance's field, so the acknowledgement
        // always names the local player.
        CmdSendAck(CustomNetworkManager.instance.pipeline.index);
    }

    [Command]
    public void CmdSendAck(int val)
    {
        RpcSendAck(val);
    }

    [ClientRpc]
    public void RpcSendAck(int val)
    {
        // Each acknowledgement marks one index; on the acknowledgement that completes the set,
        // clients are sent to player 1's position, while the server shows the camera child again
        // and reports its own location as synced.
        CustomNetworkManager.instance.receivedMap[val] = true;

        if (CustomNetworkManager.instance.HasEveryoneReceivedMap())
        {
            if (!ARGameManager.instance.isServer)
            {
                ARGameManager.instance.SetLoadingText("SYNCING", "Go to player 1's position and point at the clock", 6);
            }
            else
            {
                Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

                CustomNetworkManager.instance.pipeline.LocationSynced();
            }
        }
    }

    #region Two Player
    //Update two player score
    internal void IncrementScore(int score, float duration = -1.0f)
    {
        // The default duration of -1 is passed through unchanged to SetTwoPlayerScore on every
        // client.
        CmdUpdateScore(CustomNetworkManager.instance.pipeline.index, score, duration);
    }

    [Command]
    public void CmdUpdateScore(int index, int score, float duration)
    {
        RpcUpdateScore(index, score, duration);
    }

    [ClientRpc]
    public void RpcUpdateScore(int index, int score, float duration)
    {
        ARGameManager.instance.SetTwoPlayerScore(index, score, duration);
    }

    [Command]
    public void CmdRetryGame()
    {
        RpcRetryGame();
    }

    [ClientRpc]
    public void RpcRetryGame()
    {
        ARGameManager.instance.gameOverPanel.SetActive(false);

        ARGameManager.instance.ResetTwoPlayer(true);
    }

    [Command]
    public void CmdHighlightTag(Vector3 tagPosition, int index)
    {
        RpcHighlightTag(tagPosition, index);
    }

    [ClientRpc]
    public void RpcHighlightTag(Vector3 tagPosition, int index)
    {
        if (ARGameManager.instance.gameArena != null)
        {
            // In DEFUSE mode the highlight appears only on the client whose index matches; in
            // other modes every client shows it. The enable, disable and arrow RPCs below follow
            // the same rule.
            if (ARGameManager.instance.ARGameMode == ARGameManager.GameMode.DEFUSE)
            {
                if (CustomNetworkManager.instance.pipeline.index == index)
                {
                    ARGameManager.instance.HighLightTag(tagPosition, true, index);
                }
            }
            else
            {
                ARGameManager.instance.HighLightTag(tagPosition, true, index);
            }
        }
    }

    [Command]
    public void CmdEnableTag(Vector3 tagPosition, int index)
    {
        RpcEnableTag(tagPosition, index);
    }

    [ClientRpc]
    public void RpcEnableTag(Vector3 tagPosition, int index)
    {
        if (ARGameManager.instance.gameArena != null)
        {
            if (ARGameManager.instance.ARGameMode == ARGameManager.GameMode.DEFUSE)
            {
                if (CustomNetworkManager.instance.pipeline.index == index)
                {
                    ARGameManager.instance.HighLightTag(tagPosition, false, index);
                }
            }
            else
            {
                ARGameManager.instance.HighLightTag(tagPosition, false, index);
            }
        }
    }

    [Command]
    public void CmdDisableTag(Vector3 tagPosition, int s_index)
    {
        RpcDisableTag(tagPosition, s_index);
    }

    [ClientRpc]
    public void RpcDisableTag(Vector3 tagPosition, int s_index)
    {
        if (ARGameManager.instance.gameArena != null)
        {
            if (ARGameManager.instance.ARGameMode == ARGameManager.GameMode.DEFUSE)
            {
                if (CustomNetworkManager.instance.pipeline.index == s_index)
                {
                    Transform tmp = null;

                    // Takes the first activator under the arena's first child whose localPosition
                    // equals tagPosition; Unity's Vector3 equality tolerates tiny float
                    // differences, so a pose sent over the network still matches.
                    foreach (Transform child in ARGameManager.instance.gameArena.transform.GetChild(0).Find("Activators"))
                    {
                        if (child.localPosition == tagPosition)
                        {
                            tmp = child;
                            break;
                        }
                    }

                    tmp.GetComponent<TileAnimation>().DisableHighLight();
                }
            }
            else
            {
                Transform tmp = null;

                foreach (Transform child in ARGameManager.instance.gameArena.transform.GetChild(0).Find("Activators"))
                {
                    if (child.localPosition == tagPosition)
                    {
                        tmp = child;
                        break;
                    }
                }

                tmp.GetComponent<TileAnimation>().DisableHighLight();
            }
        }
    }

    [Command]
    public void CmdActivateArrow(bool value, int index)
    {
        RpcActivateArrow(value, index);
    }

    [ClientRpc]
    public void RpcActivateArrow(bool value, int index)
    {
        if (ARGameManager.instance.gameArena != null)
        {
            if (ARGameManager.instance.ARGameMode == ARGameManager.GameMode.DEFUSE)
            {
                if (CustomNetworkManager.instance.pipeline.index == index)
                {
                    ARGameManager.instance.ActivateTwoPlayerArrow(value, false, index);
                }
            }
            else
            {
                ARGameManager.instance.ActivateTwoPlayerArrow(value, false, index);
            }
        }
    }

    [Command]
    public void CmdSetWinnerIndex(int winnerIndex)
    {
        RpcSetWinnerIndex(winnerIndex);
    }

    [ClientRpc]
    public void RpcSetWinnerIndex(int winnerIndex)
    {
        // Each call appends to this instance's list, so its count gives the finishing place: the
        // matching player sees 1ST on the first entry and 2ND on the second.
        winners.Add(winnerIndex);

        if(winnerIndex == index)
        {
            #region Set loading text
            switch (winners.Count)
            {
                case 1:
                    ARGameManager.instance.SetLoadingText("SPECTATING OTHERS", "CONGRATULATIONS! YOU FINISHED 1ST", -1);
                    break;

                case 2:
                    ARGameManager.instance.SetLoadingText("SPECTATING OTHERS", "GREAT! YOU FINISHED 2ND", -1);
                    break;
            }
            #endregion
        }

        // The third entry ends the game through GameOver(0) for everyone holding this list.
        if(winners.Count == 3)
        {
            ARGameManager.instance.GameOver(0);
        }
    }

    internal string GetGameResult()
    {
        string result = string.Empty;

        // The position in winners gives the place: 0 gives 1ST, 1 gives 2ND and 2 gives 3RD, and
        // an index not in the list gives YOU LOST. A position past 2 leaves the result empty.
        if(winners.Contains(index))
        {
            switch(winners.IndexOf(index))
            {
                case 0:
                    result = "YOU FINISHED 1ST";
                    break;
                case 1:
                    result = "YOU FINISHED 2ND";
                    break;
                case 2:
                    result = "YOU FINISHED 3RD";
                    break;
            }
        }
        else
        {
            result = "YOU LOST";
        }

        return result;
    }

    #endregion

    public void Relocalize()
    {
        // Shows the camera child that arena placement hid, then asks GameArenaDetector to resolve
        // the anchor again.
        Camera.main.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

        GameArenaDetector.instance.ResolveAnchor();
    }
    
    IEnumerator Tester()
    {
        // Waits three seconds, then reports this player as location-synced through the same path
        // as a real sync.
        yield return new WaitForSeconds(3.0f);

        LocationSynced();
    }
}
