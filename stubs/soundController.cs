// Stand-in for the sound device: each sound effect only writes which one plays.
using UnityEngine;

public class soundController
{
    public static soundController instance = new soundController();

    public void playTouchSE() { Debug.Log("sound: touch"); }

    public void playButtonSE() { Debug.Log("sound: button"); }

    public void playGetFaceIconSE() { Debug.Log("sound: face icon"); }
}
