using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The tests share the engine's static state (objects, time, PlayerPrefs).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // Each test starts the scene of the example from empty settings, as a first run would.
    static Host start(bool tutorial = false, bool offline = false)
    {
        PlayerPrefs.DeleteAll();
        return new Host(tutorial, offline, 1);
    }

    static string text(string name)
    {
        // Throws instead of failing an assertion when no active object has that name, because
        // GameObject.Find then gives null.
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    // The presets of the pieces in the tray, by slot (-1 for an empty slot).
    static int[] tray()
    {
        int[] presets = { -1, -1, -1 };
        foreach (BoxCollider2D piece in UnityEngine.Object.FindObjectsOfType<BoxCollider2D>())
        {
            // A piece is named newBlock, then its slot digit, then its preset, so "newBlock27" is
            // slot 2 holding preset 7; pieces that have left the tray are not found, which leaves
            // -1 in their slot.
            if (piece.tag == "presetBlock") presets[piece.name[8] - '0'] = int.Parse(piece.name.Substring(9));
        }
        return presets;
    }

    static List<int[]> cells(Host host, int preset, int posx, int posy)
    {
        // Shape cell (i, j) lands on board cell (posx - 1 + i, posy - 1 + j), so the position
        // names the cell under shape index (1, 1): a shape holding [1,1] and [2,1] dropped at (4,
        // 5) covers (4, 5) and (5, 5). The list's length is the piece's cell count, which the
        // tests use as the points a placement earns.
        bool[,] shape = new bool[4, 4];
        host.board.getBlockData(ref shape, preset);
        List<int[]> list = new List<int[]>();
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (shape[i, j]) list.Add(new[] { posx - 1 + i, posy - 1 + j });
            }
        }
        return list;
    }

    /// <summary>
    /// Writes one value into all 64 cells; the tests use -2 for cells no piece may take, as
    /// PiecesFitOnlyInsideTheBoard shows at (7, 7).
    /// </summary>
    static void fill(Host host, int value)
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++) host.board.setFieldData(x, y, value);
        }
    }

    static bool locked(int slot)
    {
        foreach (BoxCollider2D piece in UnityEngine.Object.FindObjectsOfType<BoxCollider2D>())
        {
            if (piece.tag == "presetBlock" && piece.name[8] - '0' == slot)
            {
                // A slot counts as locked when its piece's first child sprite is grey; an empty
                // slot gives false.
                return Host.isGrey(piece.transform.GetChild(0).GetComponent<SpriteRenderer>().color);
            }
        }
        return false;
    }

    // A board that only the rotate button of dot (2, 2) can change: no piece fits, no line is full.
    static void blockedBoard(Host host, int rotations)
    {
        fill(host, -2);
        host.board.setFieldData(2, 2, 1);
        host.board.setFieldData(3, 2, 2);
        host.board.setFieldData(2, 3, 3);
        host.board.setFieldData(3, 3, 4);
        // Adds the difference to reach the wanted count: from the starting 3 with rotations = 1 it
        // adds -2.
        host.ui.addRotateCount(rotations - host.ui.getRotateCount());
        host.board.rotateStarCheck();
    }

    [Fact]
    public void StartShowsBestScoreAndDealsThreeDistinctPieces()
    {
        // The best score is saved before the Host is built, so the test shows that start-up reads
        // it into bestNumber.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("bestScore", 42);
        Host host = new Host(false, false, 1);
        Assert.Equal("42", text("bestNumber"));
        Assert.Equal("0", text("scoreNumber"));
        Assert.Equal("3", text("rotateCountText"));
        int[] presets = tray();
        Assert.All(presets, p => Assert.InRange(p, 0, 9));
        // Three presets making a set of three means none was dealt twice.
        Assert.Equal(3, new HashSet<int>(presets).Count);
    }

    [Fact]
    public void DragShowsGhostAndPreviewThenDropPlacesAndScoresAndBadDropReturns()
    {
        Host host = start();
        int preset = tray()[0];
        // Row 1 is filled except the cells the slot-0 piece covers when dropped at (1, 1), so that
        // drop would complete the row.
        for (int x = 0; x < 8; x++) host.board.setFieldData(x, 1, 1);
        foreach (int[] c in cells(host, preset, 1, 1)) host.board.setFieldData(c[0], c[1], 0);
        host.board.refreshField();

        Vector3 slot = host.board.newBlockPos[0].transform.position;
        host.touch(host.screenOf(slot.x, slot.y), TouchPhase.Began);
        host.touch(host.screenOf(-2.5f, 3.5f - 1.5f), TouchPhase.Moved);
        // One '+' is expected in host.screen() for each cell of the piece while it hovers.
        Assert.Equal(cells(host, preset, 1, 1).Count, host.screen().Split('+').Length - 1);
        // Cell (7, 1) lies outside the piece, so its half alpha is the preview of the row the drop
        // would clear.
        Assert.Equal(0.5f, host.board.fieldCell[7, 1].color.a);
        // Released at a world point off the board, the piece must go back to its slot's x and to
        // half scale.
        host.touch(host.screenOf(6f, -8f), TouchPhase.Ended);
        GameObject piece = GameObject.Find("newBlock0" + preset);
        Assert.Equal(slot.x, piece.transform.position.x);
        Assert.Equal(0.5f, piece.transform.localScale.x);
        Assert.DoesNotContain("+", host.screen());

        // A drop that fits writes preset + 1 into the cell and scores one point per cell; the slot
        // then reads -1.
        host.run("drag 0 4 5");
        Assert.Equal(preset + 1, host.board.fieldData[4, 5]);
        Assert.Equal(cells(host, preset, 1, 1).Count.ToString(), text("scoreNumber"));
        Assert.Equal(-1, tray()[0]);
    }

    [Fact]
    public void AFullLineClearsWithScoreRotationStarAndPraiseAndANewSetFollowsTheThird()
    {
        Host host = start();
        int[] presets = tray();
        for (int x = 0; x < 8; x++) host.board.setFieldData(x, 1, 1);
        foreach (int[] c in cells(host, presets[0], 1, 1)) host.board.setFieldData(c[0], c[1], 0);
        host.run("drag 0 1 1");
        // The wait lets the delayed line clear run before the checks.
        host.run("wait 1");
        Assert.Equal(0, host.board.fieldData[7, 1]);
        // Score example: a 4-cell piece that completes one row gives 4 + 8 = 12; the rotation
        // count also rises from 3 to 4.
        Assert.Equal((cells(host, presets[0], 1, 1).Count + 8).ToString(), text("scoreNumber"));
        Assert.Equal("4", text("rotateCountText"));
        Assert.Contains("play", host.game.uiTopStar.triggers);
        Assert.Contains("play", GameObject.Find("textSetP").transform.GetChild(0).GetComponent<Animator>().triggers);

        // After the second placement only slot 2 is left; placing the third deals a full new set.
        host.run("drag 1 5 1");
        Assert.Equal(new[] { -1, -1, presets[2] }, tray());
        host.run("drag 2 1 5");
        Assert.DoesNotContain(-1, tray());
        Assert.NotEqual(presets, tray());
    }

    [Fact]
    public void BreakCheckClearsEveryFullLineAtOnceCountingACrossingCellOnce()
    {
        Host host = start();
        // After the loop row 0 is all 3 (the last pass rewrites (7, 0)), column 7 is 2 except (7,
        // 0) = 3 and (7, 5) = 4, and row 5 is 4 with -2 at x = 0.
        for (int i = 0; i < 8; i++)
        {
            host.board.setFieldData(i, 0, 3);
            host.board.setFieldData(7, i, 2);
            host.board.setFieldData(i, 5, i == 0 ? -2 : 4);
        }
        int[] result = new int[2];
        int[] after = null;
        // The callback is not called at once; it runs after the clear's delay, so after is still
        // null here.
        host.board.breakCheck(ref result, 7, 0, false, null, (ref int[] r) => after = r);
        Assert.Null(after);
        host.run("wait 0.5");
        // 15 cells over 2 lines: row 0 and column 7 give 8 + 8 with (7, 0) counted once; row 5 is
        // not full because of its -2 cell, so only its column-7 cell is cleared.
        Assert.Equal(new[] { 15, 2 }, after);
        Assert.Equal(0, host.board.fieldData[7, 5]);
        Assert.Equal(4, host.board.fieldData[6, 5]);
    }

    [Fact]
    public void RotateTurnsTheCellsAndCostsARotationAndCountsAchievements()
    {
        Host host = start();
        host.board.setFieldData(4, 4, 1);
        host.board.setFieldData(5, 4, 2);
        host.board.setFieldData(4, 5, 3);
        host.board.setFieldData(5, 5, 4);
        host.board.rotateStarCheck();
        googlePlay.instance.achievementSteps.TryGetValue("Aries", out int aries);

        // The two commands cost one rotation and earn one point between them; around dot (4, 4)
        // the values 1, 2, 3, 4 become 2, 4, 1, 3, so (4, 4) takes the old (5, 4), (5, 4) the old
        // (5, 5), (4, 5) the old (4, 4) and (5, 5) the old (4, 5).
        host.run("rotate 2 2");
        host.run("rotate 4 4");
        Assert.Equal(new[] { 2, 4, 1, 3 }, new[] { host.board.fieldData[4, 4], host.board.fieldData[5, 4], host.board.fieldData[4, 5], host.board.fieldData[5, 5] });
        Assert.Equal("2", text("rotateCountText"));
        Assert.Equal("1", text("scoreNumber"));
        Assert.Equal(aries + 1, googlePlay.instance.achievementSteps["Aries"]);
        Assert.Equal(1, PlayerPrefs.GetInt("totalRotateCount", 0));

        // A rotation that completes a row clears it and earns the rotation back.
        for (int x = 0; x < 8; x++) host.board.setFieldData(x, 4, x == 4 ? 0 : 5);
        // Row 4 is full but for (4, 4); the rotation moves the old (5, 4) value 5 into it and puts
        // 6 at (5, 4), filling the row.
        host.board.setFieldData(5, 5, 6);
        host.board.rotateStarCheck();
        host.run("rotate 4 4");
        host.run("wait 1");
        Assert.Equal(0, host.board.fieldData[0, 4]);
        Assert.Equal("2", text("rotateCountText"));
    }

    [Fact]
    public void PiecesThatFitNowhereAreLockedAndASingleFitShowsTheHint()
    {
        Host host = start();
        int[] presets = tray();
        int slot = 0;
        for (int i = 1; i < 3; i++)
        {
            // Picks the piece with the fewest cells, the earlier slot on a tie, and opens the
            // board's only free cells in its shape at (3, 3).
            if (cells(host, presets[i], 0, 0).Count < cells(host, presets[slot], 0, 0).Count) slot = i;
        }
        fill(host, -2);
        foreach (int[] c in cells(host, presets[slot], 3, 3)) host.board.setFieldData(c[0], c[1], 0);
        host.run("press notMoveCheckAction");

        Assert.Equal(new Vector2(-0.5f, 1.5f), (Vector2)host.board.helpShadow.transform.position);
        Assert.True(host.board.helpShadow.activeSelf);
        int lockedSlot = (slot + 1) % 3;
        Assert.True(locked(lockedSlot));
        Assert.False(locked(slot));
        // A locked piece's drop is refused: the slot keeps its preset and the board is untouched.
        host.run($"drag {lockedSlot} 3 3");
        Assert.Equal(presets[lockedSlot], tray()[lockedSlot]);
        Assert.Equal(0, host.board.fieldData[3, 3]);
    }

    [Fact]
    public void GameOverWhenNothingFitsAndNoRotationsAndTheRewardedAdNeedsANetwork()
    {
        Host host = start();
        blockedBoard(host, 1);
        // Spending the last rotation with no piece fitting brings up game over.
        host.run("rotate 2 2");
        Assert.True(host.ui.isShowGameoverPopup());
        Assert.True(host.ui.rewardedADButton.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("adCount", 0));

        // The offline start is expected to hide the rewarded-ad button.
        host = start(offline: true);
        blockedBoard(host, 1);
        host.run("rotate 2 2");
        Assert.True(host.ui.isShowGameoverPopup());
        Assert.False(host.ui.rewardedADButton.activeSelf);
    }

    [Fact]
    public void RewardedAdContinuesWithFiveRotationsOnAnEmptyBoard()
    {
        Host host = start();
        blockedBoard(host, 1);
        host.run("rotate 2 2");
        host.run("press viewRewardedAd");
        Assert.False(host.ui.isShowPopup());
        Assert.Equal("5", text("rotateCountText"));
        foreach (int v in host.board.fieldData) Assert.Equal(0, v);
        int preset = tray()[0];
        host.run("drag 0 3 3");
        Assert.Equal(preset + 1, host.board.fieldData[3, 3]);
    }

    [Fact]
    public void InterstitialEveryThirdCountedCallAndPopupsLockedAfterAnAd()
    {
        Host host = start();
        int shown = adController.instance.interstitialCount;
        host.run("drag 0 3 3");
        host.run("press restart True");
        host.run("drag 0 3 3");
        host.run("press restart True");
        Assert.Equal(shown, adController.instance.interstitialCount);
        host.run("drag 0 3 3");
        host.run("press restart True");
        // Only the third counted restart shows an interstitial, and adCount is back to 0 after it.
        Assert.Equal(shown + 1, adController.instance.interstitialCount);
        Assert.Equal(0, PlayerPrefs.GetInt("adCount", -1));

        host.run("press showPausePopup");
        host.run("press testADSMaskMode");
        // While the ad mask is up, taps are ignored: the popup survives a tap before the
        // 1.5-second wait and closes on a tap after it.
        host.run("tap 10 10");
        Assert.True(host.ui.isShowPausePopup());
        host.run("wait 1.5");
        host.run("tap 10 10");
        Assert.False(host.ui.isShowPausePopup());
    }

    [Fact]
    public void PauseOpensBlocksTouchesAndClosesByEscapeOrATapOutside()
    {
        Host host = start();
        int preset = tray()[0];
        host.run("press showPausePopup");
        Assert.True(host.ui.isShowPausePopup());
        // An open pause popup swallows drags.
        host.run("drag 0 3 3");
        Assert.Equal(0, host.board.fieldData[3, 3]);
        host.run("escape");
        Assert.False(host.ui.isShowPopup());

        host.run("escape");
        Assert.True(host.ui.isShowPausePopup());
        // (360, 640) is the middle of the 720 x 1280 screen, inside the popup, so it stays; (10,
        // 10) near a corner is outside and closes it.
        host.run("tap 360 640");
        Assert.True(host.ui.isShowPausePopup());
        host.run("tap 10 10");
        Assert.False(host.ui.isShowPopup());
        host.run("drag 0 3 3");
        Assert.Equal(preset + 1, host.board.fieldData[3, 3]);
    }

    [Fact]
    public void RestartReportsAndDealsAFreshBoardAndBackToTitleLoadsTitle()
    {
        Host host = start();
        host.run("drag 0 3 3");
        string score = text("scoreNumber");
        host.run("press showPausePopup");
        host.run("press restart True");
        // [^1] is the last score reported, the one sent by this restart.
        Assert.Equal(score, googlePlay.instance.reportedScores[^1].ToString());
        Assert.Equal("0", text("scoreNumber"));
        Assert.Equal(0, host.board.fieldData[3, 3]);
        Assert.False(host.ui.isShowPopup());
        Assert.DoesNotContain(-1, tray());

        host.run("drag 0 3 3");
        host.run("press backToTitle");
        Assert.Equal("title", SceneManager.loadedScene);
        // Going back to the title reports the second game's nonzero score.
        Assert.NotEqual(0, googlePlay.instance.reportedScores[^1]);
    }

    [Fact]
    public void FaceIconsAreChosenWhenUnlockedAndKept()
    {
        Host host = start();
        host.run("press showFaceIconPopup");
        // Icon 2 starts locked: touching it leaves the popup open and the choice at 1.
        Assert.True(GameObject.Find("faceIconPopup").transform.Find("faceIcon2/lock").gameObject.activeSelf);
        host.run("press faceIconTouchEvent 2");
        Assert.True(host.ui.isShowFaceIconPopup());
        Assert.Equal(1, PlayerPrefs.GetInt("nowFaceIcon", 1));
        Assert.True(host.game.faceChangeButton.activeSelf);

        host.run("press unlockFaceIcon 2");
        Assert.True(host.ui.faceGetPopup.activeSelf);
        // The unlock popup hides itself within 3 seconds; unlocking again does not show it.
        host.run("wait 3");
        Assert.False(host.ui.faceGetPopup.activeSelf);
        host.run("press unlockFaceIcon 2");
        Assert.False(host.ui.faceGetPopup.activeSelf);
        host.run("press faceIconTouchEvent 2");
        Assert.False(host.ui.isShowPopup());
        Assert.Equal("face_icon_2", host.game.faceChangeButton2.GetComponent<Image>().sprite.name);

        // A new Host built without clearing PlayerPrefs keeps the unlock and the chosen icon.
        host = new Host(false, false, 1);
        Assert.True(host.ui.isfaceIconUnlock(2));
        Assert.Equal("face_icon_2", host.game.faceChangeButton2.GetComponent<Image>().sprite.name);
        host.run("press unlockFaceIcon 10");
        host.run("press showFaceIconPopup");
        host.run("press faceIconTouchEvent 10");
        // Icon 10 is shown through the skeleton button with animation face10 rather than the
        // image.
        Assert.True(host.game.faceChangeButton_SP.gameObject.activeSelf);
        Assert.Equal("face10", host.game.faceChangeButton_SP.AnimationName);
    }

    [Fact]
    public void BestScoreIsRaisedWhilePlayingAndKeptAcrossARestart()
    {
        Host host = start();
        host.run("drag 0 3 3");
        string score = text("scoreNumber");
        Assert.Equal(score, text("bestNumber"));
        // The scene is built again without clearing PlayerPrefs, so the best score must have been
        // saved during play.
        host = new Host(false, false, 2);
        Assert.Equal(score, text("bestNumber"));
    }

    [Fact]
    public void TutorialPlaysItsFiveStagesThenReturnsToTheTitle()
    {
        Host host = start(tutorial: true);
        // Each stage is a fixed drag or rotation followed by a wait; the middle checks expect the
        // rotate stage's mask and finger, and a rotation at dot (2, 4) that leaves the count
        // unchanged.
        host.run("drag 1 3 4");
        host.run("wait 1.5");
        host.run("drag 1 3 3");
        host.run("wait 1.5");
        host.run("drag 1 3 4");
        host.run("wait 1.5");
        Assert.True(host.game.tutorialMaskPopup.activeSelf);
        Assert.Equal(1, host.game.finger.GetComponent<Animator>().GetInteger("touchType"));
        string rotations = text("rotateCountText");
        host.run("rotate 2 4");
        Assert.Equal(rotations, text("rotateCountText"));
        host.run("rotate 4 4");
        host.run("rotate 2 4");
        host.run("drag 1 3 4");
        host.run("wait 1.5");
        host.run("rotate 4 4");
        host.run("rotate 2 4");
        host.run("rotate 4 4");
        host.run("rotate 2 4");
        host.run("drag 1 4 3");
        host.run("wait 3");
        // At the end the title loads and firstPlay is saved as 0.
        Assert.Equal("title", SceneManager.loadedScene);
        Assert.Equal(0, PlayerPrefs.GetInt("firstPlay", 1));
    }

    [Fact]
    public void PiecesFitOnlyInsideTheBoard()
    {
        Host host = start();
        // Wraps getBlockData and isVerification with the same (x, y) to cell mapping as cells.
        bool fits(int preset, int x, int y)
        {
            bool[,] shape = new bool[4, 4];
            int[] pos = { x, y };
            host.board.getBlockData(ref shape, preset);
            return host.board.isVerification(ref shape, ref pos);
        }
        // Preset 6 fits at (5, 0) but not at (6, 0) or (0, 0), so its shape uses both column 0 and
        // column 3; preset 9 fits at (6, 6) but reaches past the edge from (7, 7).
        Assert.True(fits(6, 5, 0));
        Assert.False(fits(6, 6, 0));
        Assert.False(fits(6, 0, 0));
        Assert.True(fits(9, 6, 6));
        Assert.False(fits(9, 7, 7));
        // A -2 cell refuses a piece that covers it, here preset 0 at (7, 7).
        host.board.setFieldData(7, 7, -2);
        Assert.False(fits(0, 7, 7));
    }

    [Fact]
    public void ScrollbarAndSliderFollowEachOther()
    {
        Host host = start();
        // scrollSynchro1 copies FISR's value to FISB and scrollSynchro2 copies it back.
        host.game.FISR.value = 0.4f;
        host.run("press scrollSynchro1");
        Assert.Equal(0.4f, host.game.FISB.value);
        host.game.FISB.value = 0.7f;
        host.run("press scrollSynchro2");
        Assert.Equal(0.7f, host.game.FISR.value);
    }
}
