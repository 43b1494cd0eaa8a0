// Stand-in for the ad service: no ad network is reached. An interstitial only writes a line and
// is counted; a rewarded ad plays to its end at once and hands the reward on.
using UnityEngine;

public class adController
{
    public static adController instance = new adController();
    public GameObject gameField;
    public int interstitialCount;

    public void ADInitialize()
    {
        Debug.Log("ads initialized");
    }

    public bool netWorkCheck()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void showAD(int type, bool gameoverFlag)
    {
        interstitialCount++;
        Debug.Log("interstitial ad " + interstitialCount + (gameoverFlag ? " (game over)" : ""));
    }

    public void ShowRewardedAd()
    {
        Debug.Log("rewarded ad watched");
        gameField.GetComponent<eventController1P>().showRewardedAdAfeter();
    }

    public void test2()
    {
        showAD(0, false);
    }
}
