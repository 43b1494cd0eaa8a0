/*
 * Holds the one-player score, the rotation count, and the best score and face icon unlocks kept in
 * PlayerPrefs, and it opens and closes the popups and their shared mask. gameStart resets the
 * score and rotation count and closes the popups. Showing any popup turns the mask on. Hiding one
 * turns the mask off only once no pause, face icon or game-over popup is left open; faceGetPopup
 * is not counted.
 */
using UnityEngine;

public class interfaceData1P : MonoBehaviour
{
    public GameObject pausePopup;
    public GameObject faceIconPopup;
    public GameObject gameoverPopup;
    public GameObject rewardedADButton;
    public GameObject faceGetPopup;
    public GameObject popupMask;

    // The size of each popup in world units, centred at the origin; isPopupOutTouch reads it.
    public Vector2 pausePopupSize = new Vector2(6f, 8f);
    public Vector2 faceIconPopupSize = new Vector2(8f, 10f);
    public Vector2 gameoverPopupSize = new Vector2(7f, 9f);

    /// <summary>
    /// The rotation count each game starts with; gameStart copies it into rotateCount.
    /// </summary>
    public int startRotateCount = 3;

    int score = 0;
    int rotateCount = 0;
    /// <summary>
    /// Icons are numbered 1 to 10, so there are 11 entries and entry 0 is never read.
    /// </summary>
    bool[] faceIconUnlock = new bool[11];

    void Awake()
    {
        // Icon 1 is always unlocked; the others are read from what eventController1P stored.
        for (int i = 1; i <= 10; i++)
        {
            // Only a stored 1 counts as unlocked; a missing key reads as 0, which means locked.
            faceIconUnlock[i] = (i == 1) || (PlayerPrefs.GetInt("faceIconUnlock" + i, 0) == 1);
        }
    }

    public void gameStart()
    {
        score = 0;
        rotateCount = startRotateCount;
        // This also turns the mask off, because hideAllPopup ends with hidePopup.
        hideAllPopup();
    }

    public int getScore()
    {
        return score;
    }

    public void addScore(int addValue)
    {
        score += addValue;
    }

    public int getRotateCount()
    {
        return rotateCount;
    }

    public void addRotateCount(int addValue)
    {
        rotateCount += addValue;
    }

    public int getBestScore()
    {
        // Returns 0 until a best score has been stored. The value lasts across runs because
        // PlayerPrefs keeps it.
        return PlayerPrefs.GetInt("bestScore", 0);
    }

    public void setBestScore(int bestScore)
    {
        // Stores whatever value it is given, with no comparison against the stored best.
        PlayerPrefs.SetInt("bestScore", bestScore);
    }

    public bool isShowPopup()
    {
        return isShowPausePopup() || isShowFaceIconPopup() || isShowGameoverPopup();
    }

    public bool isShowPausePopup()
    {
        return pausePopup.activeSelf;
    }

    public bool isShowFaceIconPopup()
    {
        return faceIconPopup.activeSelf;
    }

    public bool isShowGameoverPopup()
    {
        return gameoverPopup.activeSelf;
    }

    public Vector2 getActivePopupSize()
    {
        // When several popups are open, the pause popup wins, then the face icon popup. The result
        // is Vector2.zero when none is open.
        if (isShowPausePopup()) return pausePopupSize;
        if (isShowFaceIconPopup()) return faceIconPopupSize;
        if (isShowGameoverPopup()) return gameoverPopupSize;
        return Vector2.zero;
    }

    void showPopup(GameObject popup)
    {
        popup.SetActive(true);
        popupMask.SetActive(true);
    }

    void hidePopup(GameObject popup)
    {
        popup.SetActive(false);
        // The mask stays on while another counted popup is still open.
        popupMask.SetActive(isShowPopup());
    }

    public void showPausePopup()
    {
        showPopup(pausePopup);
    }

    public void hidePausePopup()
    {
        hidePopup(pausePopup);
    }

    public void showFaceIconPopup()
    {
        showPopup(faceIconPopup);
    }

    public void showGameoverPopup(bool rewardedADActive)
    {
        // The ad button is set before the popup opens, so it is already in the right state when
        // the popup first shows.
        rewardedADButton.SetActive(rewardedADActive);
        showPopup(gameoverPopup);
    }

    public void hideGameoverPopup()
    {
        hidePopup(gameoverPopup);
    }

    public void hideAllPopup()
    {
        pausePopup.SetActive(false);
        faceIconPopup.SetActive(false);
        // The first two popups are turned off directly. The game-over popup goes through
        // hidePopup, so the mask is worked out once, after all three are off.
        hidePopup(gameoverPopup);
    }

    public bool isfaceIconUnlock(int index)
    {
        return faceIconUnlock[index];
    }

    /// <summary>
    /// Changes only the in-memory flag, not PlayerPrefs. The lock icons change only when
    /// resetFaceIcon runs.
    /// </summary>
    public void setfaceIconUnlock(int index, bool unlock)
    {
        faceIconUnlock[index] = unlock;
    }

    /// <summary>
    /// Each icon of the face icon popup shows its lock while it is locked.
    /// </summary>
    public void resetFaceIcon()
    {
        for (int i = 1; i <= 10; i++)
        {
            // The path needs each faceIcon child to have a "lock" child, as the host builds them.
            faceIconPopup.transform.Find("faceIcon" + i + "/lock").gameObject.SetActive(!faceIconUnlock[i]);
        }
    }
}
