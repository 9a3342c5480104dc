/*
 * Lays out the multiplayer score rows each time the panel is enabled. Rows are put back in array
 * order and tinted with each player's colour, and rows beyond the network connection limit are
 * hidden. The local player, matched by pipeline.index, gets the larger score font and the row
 * background, while opponents get the smaller font and the separate Image child.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MultiPlayerScoreHandler : MonoBehaviour
{
    public Transform[] players;
    public static MultiPlayerScoreHandler instance;

    private int playerFontSize = 110;
    private int opponentFontSize = 75;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Update()
    {

    }

    void OnEnable()
    {
        // Always walks four rows, so players needs at least four entries even when fewer players
        // are connected.
        for (int i = 0; i < 4; i++)
        {
            Transform player = players[i];
            player.SetSiblingIndex(i);
            foreach (Image img in player.GetComponentsInChildren<Image>())
            {
                img.color = ARGameManager.instance.playerColors[i];
            }
            if (i >= CustomNetworkManager.instance.connectionLimit)
            {
                player.gameObject.SetActive(false);
            }
            else
            {
                player.gameObject.SetActive(true);
                // A row matching the local pipeline index gets size 110 text; every other visible
                // row gets 75.
                player.GetChild(0).GetComponent<TextMeshProUGUI>().fontSize = (i == CustomNetworkManager.instance.pipeline.index) ? playerFontSize : opponentFontSize;

                player.GetComponent<Image>().enabled = (i == CustomNetworkManager.instance.pipeline.index);
                player.Find("Image").gameObject.SetActive(!(i == CustomNetworkManager.instance.pipeline.index));

            }
        }
    }
    void OnDisable()
    {

    }
}
