/*
 * Drives the player profile screen: name, color, gender sprite and lifetime stats read from
 * FitnessHandler. Each time the object is enabled, CheckAndUnlockStats resets the color and gender
 * choices, refreshes the stats, switches child 1 off and child 2 on, and fills in the name once.
 * Share hides the Objects before the share sheet opens, and DoneSharing shows them again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileHandler : MonoBehaviour
{
    /// <summary>
    /// index chooses one of four player colors and selectedGender chooses between two sprite pairs.
    /// </summary>
    int index, selectedGender;

    public Image Image, InnerImage;
    public UnityEngine.UI.ProceduralImage.ProceduralImage colorButton;

    public TextMeshProUGUI playerName, subText;
    public TextMeshProUGUI[] statsText;

    public IntegrationHandler handler;

    public Sprite[] sprites, inner_sprites;

    public static ProfileHandler instance;

    public GameObject[] Objects;

    bool setName = false;
    void Start()
    {
        // Only the first instance becomes the static instance; later ones leave it unchanged.
        if (instance == null)
        {
            instance = this;
        }
    }

    public void SetProfilerName()
    {
        // The name is filled only once for the life of this component, even though OnEnable calls
        // this every time.
        if (!setName)
        {
            string name = CustomNetworkDiscovery.instance.GetDeviceName();
            // Splits on single spaces. "A B C" shows "A" with subtitle "B". A single word shows
            // that word with the subtitle "RUNNER".
            string[] splittedNames = name.Split(new string[] { " " }, System.StringSplitOptions.None);
            if (splittedNames.Length > 1)
            {
                playerName.text = splittedNames[0].ToUpper();
                subText.text = splittedNames[1].ToUpper();
            }
            else
            {
                playerName.text = splittedNames[0].ToUpper();
                subText.text = "RUNNER";
            }
            setName = true;
        }
    }

    private void OnEnable()
    {
        CheckAndUnlockStats();
    }

    public void SetGender()
    {
        // Toggles between 0 and 1. Both sprite arrays need at least two entries.
        selectedGender = (selectedGender + 1) % 2;
        Image.sprite = sprites[selectedGender];
        InnerImage.sprite = inner_sprites[selectedGender];
    }

    public void Share()
    {
        foreach (var item in Objects)
        {
            item.SetActive(false);
        }

        handler.ShareStatsUsingShareSheet("Hey! Check out my profile in RushARound! https://itunes.apple.com/in/app/rusharound/id0000000000?mt=8");
    }

    internal void DoneSharing()
    {
        foreach (var item in Objects)
        {
            item.SetActive(true);
        }
    }

    public void SetColor()
    {
        // Cycles 0→1→2→3→0, so playerColors needs at least four entries.
        index = (index + 1) % 4;
        Color color = ARGameManager.instance.playerColors[index];
        
        Image.color = color;
        playerName.color = color;
        colorButton.color = color;
        // Objects[0] must carry a ProceduralImage, or this line throws.
        Objects[0].GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = color;
    }

    private void SetStats()
    {
        statsText[0].text = FitnessHandler.instance.GetGamesPlayed().ToString();
        statsText[1].text = FitnessHandler.instance.GetTotalNumberOfDaysPlayed().ToString();
        statsText[2].text = FitnessHandler.instance.GetBestStreak().ToString();

        float tempDistance = FitnessHandler.instance.GetDistanceTravelled();
        string distance = string.Empty;
        // 1609 metres are treated as one mile and the result is cut down to a whole number. For
        // example, 3500 gives "2mi" and 800 gives "800m".
        if(tempDistance >= 1609)
        {
            distance = ((int)(tempDistance / 1609)) + "mi";
        }
        else
        {
            distance = ((int)tempDistance) + "m";
        }

        statsText[3].text = distance;

        System.TimeSpan t = System.TimeSpan.FromSeconds(FitnessHandler.instance.GetDuration());

        // Above one minute, whole minutes are shown with no unit: 150 s gives "2". At exactly 60
        // s, TotalMinutes is 1, which is not greater than 1, so it shows "60s".
        if(t.TotalMinutes > 1)
        {
            statsText[5].text = ((int) t.TotalMinutes) + "";
        }
        else
        {
            statsText[5].text = ((int) t.TotalSeconds) + "s";
        }
    }

    void Update()
    {

    }

    public void CheckAndUnlockStats()
    {
        // Starting at −1 makes the SetColor call below land on color 0.
        index = -1;
        // SetGender flips this, so after a reset the gender sprite index is 1.
        selectedGender = 0;
        SetColor();
        SetStats();
        SetGender();

        transform.GetChild(1).gameObject.SetActive(false);
        transform.GetChild(2).gameObject.SetActive(true);
        SetProfilerName();
    }
}
