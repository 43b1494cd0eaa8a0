// Stand-in for the Google Play sign-in and achievements service: nothing is sent; it writes and
// keeps what it was told.
using System.Collections.Generic;
using UnityEngine;

public class googlePlay
{
    public static googlePlay instance = new googlePlay();
    public List<int> reportedScores = new List<int>();
    public Dictionary<string, int> achievementSteps = new Dictionary<string, int>();

    public void reportScore(int score)
    {
        reportedScores.Add(score);
        Debug.Log("score reported: " + score);
    }

    public void incrementAchievementByName(string achievementName)
    {
        achievementSteps.TryGetValue(achievementName, out int steps);
        achievementSteps[achievementName] = steps + 1;
        Debug.Log("achievement step: " + achievementName);
    }
}
