/*
 * Lists LAN games announced by hosts as joinable buttons, and builds the announcement a host
 * sends. A host's broadcast is its random guest name and its game mode index, joined by
 * GAMEMODESEPERATOR. A client splits each broadcast back into these parts, shows one entry per
 * distinct sender and data, and joins the sender's address when that entry is clicked.
 * ResetDiscoveredNetworks clears earlier entries and keys before a new search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CustomNetworkDiscovery : NetworkDiscovery
{
    public static CustomNetworkDiscovery instance;

    public GameObject discoveredNetworkPrefab;
    public Transform discoveredNetworkParent;
    List<string> discoveredNetworks;

    private string deviceName;

    public GameObject instructionText;

    private string GAMEMODESEPERATOR = "$GAMEMODE$";

    /// <summary>
    /// Display names, indexed by the integer game mode carried in the broadcast.
    /// </summary>
    string[] Gamemodes = new string[]
        {
            "- TIK TOK MINUTE -",
            "- PICK KWIK -",
            "- DEFUSE RUN -",
            "- FOUR GO -",
            "- RESCUE TIME -",
            "- KRAZY KLOK -"
        };

    internal string GetDeviceName()
    {
        return deviceName;
    }

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }

        discoveredNetworks = new List<string>();
        // Random.Range with int arguments excludes the upper bound, so names run from Guest1000 to
        // Guest9998.
        deviceName = "Guest" + UnityEngine.Random.Range(1000, 9999);
    }

    public override void OnReceivedBroadcast(string fromAddress, string data)
    {
        base.OnReceivedBroadcast(fromAddress, data);

        if (!CustomNetworkManager.instance.isNetworkActive)
        {
            // Broadcasts repeat, so address plus data serves as a key that keeps one entry per
            // host and mode.
            if(!discoveredNetworks.Contains(fromAddress + ":" + data))
            {
                instructionText.gameObject.SetActive(false);

                GameObject newDiscoveredNetwork = Instantiate(discoveredNetworkPrefab, discoveredNetworkParent);

                // For example, "Guest1234$GAMEMODE$2" gives "Guest1234" and index 2, which is
                // shown as "- DEFUSE RUN -".
                string[] split = data.Split(new string[] { GAMEMODESEPERATOR }, StringSplitOptions.None);

                newDiscoveredNetwork.transform.GetChild(0).GetComponent<Text>().text = split[0];
                newDiscoveredNetwork.transform.GetChild(1).GetComponent<Text>().text = Gamemodes[int.Parse(split[1])];

                newDiscoveredNetwork.GetComponent<Button>().onClick.AddListener(() => JoinServer(fromAddress, newDiscoveredNetwork.GetComponent<Button>()));

                discoveredNetworks.Add(fromAddress + ":" + data);
            }
        }
    }

    public void JoinServer(string HostIP, Button button)
    {
        CustomNetworkManager.instance.networkAddress = HostIP;
        CustomNetworkManager.instance.StartClient();

        // Removes only the Button component, so the entry stays visible but cannot be clicked
        // again.
        Destroy(button);
    }

    internal void ResetDiscoveredNetworks()
    {
        discoveredNetworks.Clear();

        foreach (Transform child in discoveredNetworkParent)
        {
            Destroy(child.gameObject);
        }

        instructionText.gameObject.SetActive(true);
    }

    public void SetServerBroadcastString()
    {
        broadcastData = GetDeviceName() + GAMEMODESEPERATOR + (int)ARGameManager.instance.ARGameMode;
    }
}
