/*
 * Runs the board screen. It reads one touch per frame, lets the player drag one of three pieces
 * onto an 8x8 field or press rotate buttons, and keeps score, rotation count, best score, ads and
 * face icons in step. Field data, piece making, hints and line breaking go through the
 * eventController on the same object, while score, counts and pop-up state go through
 * interfaceData1P. A placement or a rotation ends in a breakCheck call whose callback,
 * breakAnimationAfterAction, adds the results and then either refreshes the board or moves the
 * tutorial on. eventController.touchBlock splits input into pop-up mode, where only taps on the
 * pop-up mask matter, and play mode.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Spine.Unity;

public class eventController1P : MonoBehaviour
{
    /// <summary>
    /// Moved left by refreshInterface when the best score passes 9999. interfaceStart and
    /// refreshInterface write the number through a local of the same name, found as bestNumber
    /// under gameCanvas, not through this field.
    /// </summary>
    public GameObject bestScoreText;

    /// <summary>
    /// The piece being dragged, set on a touch Began from getClickedObj. It stays null when the
    /// touch hits anything but a pickable piece, so the Moved and Ended handling then leaves every
    /// piece alone.
    /// </summary>
    private GameObject selectedObject = null;
    private GameObject selectedObjectCopy = null;
    /// <summary>
    /// True when the chosen face icon has an Animator controller or a Spine skeleton, as set by
    /// resetFaceIcon; face and text animations on scoring play only while it is set.
    /// </summary>
    public bool faceAnimation = false;
    public GameObject faceChangeButton;
    public GameObject faceChangeButton2;
    public SkeletonAnimation faceChangeButton_SP;
    /// <summary>
    /// The two sibling components holding the board and the counts and pop-ups; both are fetched in
    /// Start and used everywhere after it.
    /// </summary>
    private eventController sEventController;
    private interfaceData1P sInterfaceData1P;

    /// <summary>
    /// Kept equal to FISR by scrollSynchro1 and scrollSynchro2; Start sets it to 0.
    /// </summary>
    public Scrollbar FISB;
    public Slider FISR;
    public GameObject btnSet1;
    public GameObject btnSet2;
    public bool isTutorial;
    /// <summary>
    /// Current tutorial stage, 1 to 5 as advanced by nextTutorial; setTutorialField, the finger
    /// animation and the rotate-button rules all branch on it.
    /// </summary>
    int tutorialType;
    public GameObject fadeOutMask;
    /// <summary>
    /// Presses counted in stages 4 and 5. tutorialRot2 counts rotateButton2 under RTDotRow2, and
    /// tutorialRot1 counts rotateButton1 there, which getClickedObj lets through only once
    /// tutorialRot2 has reached 1 in stage 4 or 2 in stage 5. Both go back to 0 at each stage
    /// set-up.
    /// </summary>
    int tutorialRot1;
    int tutorialRot2;
    public GameObject tutorialMaskPopup;
    public GameObject tutorialStar1;
    public GameObject tutorialStar2;
    public GameObject tutorialPopup;
    public GameObject finger;

    /// <summary>
    /// Last grid cell reported by getBlockPosition while dragging. Starting at -1 makes the first
    /// move always run the placement check; later moves rerun it only when the cell changes.
    /// </summary>
    int beforePositionX = -1;
    int beforePositionY = -1;

    /// <summary>
    /// Scale of a piece while it sits in its slot; a picked piece is set to scale 1 and returns to
    /// this value when dropped where it cannot go.
    /// </summary>
    public float blockZoomSize = 0.5f;
    /// <summary>
    /// Score added for each rotation outside the tutorial.
    /// </summary>
    public int rotateAddScore = 1;

    /// <summary>
    /// Triggered with "play" whenever a break removes at least one line and so adds rotations.
    /// </summary>
    public Animator uiTopStar;
    /// <summary>
    /// Set when a touch begins in pop-up mode; an Ended in that mode reaches getClickedObj only
    /// while this is set and buttonPressTrigger is not.
    /// </summary>
    bool pressTrigger = false;
    /// <summary>
    /// Set after a drop is handled and cleared on the next Began, so blockSetAction acts once per
    /// touch.
    /// </summary>
    bool touchEndTrigger = false;
    /// <summary>
    /// Set by showPausePopup and showFaceIconPopup. The next touch Ended in pop-up mode only clears
    /// it instead of being taken as a tap on the pop-up mask.
    /// </summary>
    bool buttonPressTrigger = false;

    /// <summary>
    /// Three piece slots, index 0 to 2: the piece shown in the slot, its copy used as a placement
    /// preview on the field, and whether the slot may be picked up. A null in nextBlockObjArray
    /// means the slot has been used, and refreshNextBlock refills only when all three are null.
    /// </summary>
    GameObject[] nextBlockObjArray = new GameObject[3];
    GameObject[] nextBlockObjCopyArray = new GameObject[3];
    bool[] nextBlockObjActive = new bool[3];

    /// <summary>
    /// Finger that picked the current piece; Moved and Stationary events with another finger id do
    /// not move it.
    /// </summary>
    int pressFingerID = 0;

    /// <summary>
    /// True for 1.5 seconds from lockAndUnlock; during that time a tap on the pop-up mask does not
    /// close pop-ups.
    /// </summary>
    bool touchBlockByADS = false;
    /// <summary>
    /// Set once a rewarded ad is started and cleared by restart; while set, adCheckAndPlay does not
    /// raise its counter.
    /// </summary>
    bool adView = false;
    /// <summary>
    /// Whether the game-over pop-up offers the rewarded ad. refreshAll sets it from network
    /// reachability, and viewRewardedAd does nothing while it is false.
    /// </summary>
    bool rewardedADActive = false;
    /// <summary>
    /// Whether the current pop-up-mode touch began outside the active pop-up's rectangle; a pop-up
    /// closes only if the touch both began and ended outside it.
    /// </summary>
    bool touchBeganIsOutPopupArea = true;

    // Use this for initialization
    void Start()
    {
        // With multi-touch off, Update reads only Input.GetTouch(0).
        Input.multiTouchEnabled = false;
        sEventController = GetComponent<eventController>();
        sInterfaceData1P = GetComponent<interfaceData1P>();

        adController.instance.ADInitialize();
        adController.instance.gameField = gameObject;

        sEventController.gameReady(1);
        // interfaceStart runs in both modes; in the tutorial setTutorialField then calls gameStart
        // again and overwrites every field cell.
        interfaceStart();
        FISB.value = 0.0f;

        if (isTutorial)
        {
            // The tutorial starts at stage 1 with the guiding finger; outside it the saved face
            // icon is loaded instead.
            setTutorialField(1);
            finger.SetActive(true);
            StartCoroutine(fingerAniSetting());
        }
        else
        {
            resetFaceIcon();
        }
    }

    /// <summary>
    /// Builds one fixed tutorial stage. It restarts the game and writes the 64 cells through
    /// setFieldData(x, y, value) with j as x and i as y, using 0, -2 or a random value from 1 to 5
    /// (Random.Range with int bounds excludes 6). It then puts the stage's pieces in their slots
    /// with their preview copies, shows a hint for hintPreset at (tutorialPosx, tutorialPosy) and
    /// sets the rotate stars. Stages 4 and 5 also open the mask pop-up and grey out slot 1.
    /// </summary>
    void setTutorialField(int stage)
    {
        int nextBlockNumber = 1; //다음에 생성될 블럭 번호
        int hintPreset = 1;
        int tutorialPosx = 0; //튜토리얼 보조 화살표 좌표
        int tutorialPosy = 0; 
        tutorialType = stage;

        sEventController.gameStart();
        tutorialRot1 = 0;
        tutorialRot2 = 0;
        // The popup is turned off, switched to its start text and turned on again; nextTutorial
        // switches it to the end text when stage 5 is done.
        if (stage == 1)
        {
            tutorialPopup.SetActive(false);
            Transform t_start_text = tutorialPopup.transform.Find("textSet/t_start_text");
            Transform t_end_text = tutorialPopup.transform.Find("textSet/t_end_text");
            if (t_start_text != null)
            {
                t_start_text.gameObject.SetActive(true);
            }
            if (t_end_text != null)
            {
                t_end_text.gameObject.SetActive(false);
            }
            tutorialPopup.SetActive(true);
        }
        switch (stage)
        {
            // Row 4 has cells 2 to 4 set to 0 and random values elsewhere; every other row is -2.
            // For example (3,4) is 0 and (0,4) gets 1 to 5, and the hint places preset 3 at (3,4).
            case 1:
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if (i == 4)
                        {
                            if ((j > 1) && (j < 5))
                            {
                                sEventController.setFieldData(j, i, 0);
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else
                        {
                            sEventController.setFieldData(j, i, -2);
                        }
                    }
                }
                nextBlockNumber = 1;
                hintPreset = 3;
                tutorialPosx = 3;
                tutorialPosy = 4;

                // Only slot 1 gets a piece in stages 1 to 5, of preset hintPreset; the hint then
                // points at (tutorialPosx, tutorialPosy) in its shape.
                Vector3 newBlockPosition1 = transform.TransformDirection(sEventController.newBlockPos[nextBlockNumber].transform.position);
                // Each slot gets two pieces from makeBlock: the visible one, shrunk to
                // blockZoomSize, and a copy made with true that stays hidden until a drag reaches
                // a valid cell.
                nextBlockObjArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition1, hintPreset, nextBlockNumber, false);
                nextBlockObjArray[nextBlockNumber].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                nextBlockObjCopyArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition1, hintPreset, nextBlockNumber, true);
                nextBlockObjCopyArray[nextBlockNumber].SetActive(false);

                nextBlockObjActive[nextBlockNumber] = true;
                break;
            // Column 3 is the open line: rows 2 to 5 are 0, rows 0, 1, 6 and 7 random, and all
            // other columns -2. The hint for preset 7 sits at (3,3).
            case 2:
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if (j == 3)
                        {
                            if ((i > 1) && (i < 6))
                            {
                                sEventController.setFieldData(j, i, 0);
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else
                        {
                            sEventController.setFieldData(j, i, -2);
                        }
                    }
                }
                nextBlockNumber = 1;
                hintPreset = 7;
                tutorialPosx = 3;
                tutorialPosy = 3;

                Vector3 newBlockPosition2 = transform.TransformDirection(sEventController.newBlockPos[nextBlockNumber].transform.position);
                nextBlockObjArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition2, hintPreset, nextBlockNumber, false);
                nextBlockObjArray[nextBlockNumber].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                nextBlockObjCopyArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition2, hintPreset, nextBlockNumber, true);
                nextBlockObjCopyArray[nextBlockNumber].SetActive(false);

                nextBlockObjActive[nextBlockNumber] = true;
                break;
            // Row 4 and column 3 form a cross, and every cell off it is -2. Cross cells get random
            // values except (2,4), (3,4), (4,4), (3,3) and (3,5), which are not written here and
            // keep what gameStart left.
            case 3:
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((i == 4) || (j == 3))
                        {
                            if ((j < 2) || (j > 4) || (i < 3) || (i > 5))
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else
                        {
                            sEventController.setFieldData(j, i, -2);
                        }
                    }
                }
                nextBlockNumber = 1;
                hintPreset = 8;
                tutorialPosx = 3;
                tutorialPosy = 4;

                Vector3 newBlockPosition3 = transform.TransformDirection(sEventController.newBlockPos[nextBlockNumber].transform.position);
                nextBlockObjArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition3, hintPreset, nextBlockNumber, false);
                nextBlockObjArray[nextBlockNumber].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                nextBlockObjCopyArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition3, hintPreset, nextBlockNumber, true);
                nextBlockObjCopyArray[nextBlockNumber].SetActive(false);

                nextBlockObjActive[nextBlockNumber] = true;
                break;
            // Rows 4 and 5 hold random values except (4,4), (5,4), (2,5) and (3,5), which are 0;
            // all other rows are -2. The slot 1 piece is made but greyed by notMoveAction and
            // stays unpickable until rotateAfterFunction sees both required rotations.
            case 4:
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((i == 4) || (i == 5))
                        {
                            if (((i == 4) && ((j == 4) || (j == 5))) ||  //튜토리얼 에러 방지 
                                ((i == 5) && ((j == 2) || (j == 3)))     //튜토리얼 에러 방지 
                                )
                            {
                                sEventController.setFieldData(j, i, 0);
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else
                        {
                            sEventController.setFieldData(j, i, -2);
                        }
                    }
                }
                nextBlockNumber = 1;
                hintPreset = 4;
                tutorialPosx = 3;
                tutorialPosy = 4;

                Vector3 newBlockPosition4 = transform.TransformDirection(sEventController.newBlockPos[nextBlockNumber].transform.position);
                nextBlockObjArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition4, hintPreset, nextBlockNumber, false);
                nextBlockObjArray[nextBlockNumber].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                nextBlockObjCopyArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition4, hintPreset, nextBlockNumber, true);
                nextBlockObjCopyArray[nextBlockNumber].SetActive(false);
                notMoveAction(true, 1);

                nextBlockObjActive[nextBlockNumber] = false;
                break;
            // Rows 2 to 4 and columns 3 to 5 are filled with random values, the 3x3 square where
            // they cross is 0, and the rest is -2.
            case 5:
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((i >= 2 && i <= 4) || (j >= 3 && j <= 5))
                        {
                            if ((i >= 2 && i <= 4) && (j >= 3 && j <= 5))
                            {
                                sEventController.setFieldData(j, i, 0);
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else
                        {
                            sEventController.setFieldData(j, i, -2);
                        }
                    }
                }
                // These writes rework columns 2 to 5 of rows 4 and 5: for example (3,4) goes from
                // 0 to random, (3,5) from random to 0, and (2,4) from random to -2.
                sEventController.setFieldData(2, 4, -2);
                sEventController.setFieldData(2, 5, Random.Range(1, 6));
                sEventController.setFieldData(3, 4, Random.Range(1, 6));
                sEventController.setFieldData(3, 5, 0);
                sEventController.setFieldData(4, 4, Random.Range(1, 6));
                sEventController.setFieldData(4, 5, 0);
                sEventController.setFieldData(5, 4, Random.Range(1, 6));
                sEventController.setFieldData(5, 5, 0);

                nextBlockNumber = 1;
                hintPreset = 9;
                tutorialPosx = 4;
                tutorialPosy = 3;

                Vector3 newBlockPosition5 = transform.TransformDirection(sEventController.newBlockPos[nextBlockNumber].transform.position);
                nextBlockObjArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition5, hintPreset, nextBlockNumber, false);
                nextBlockObjArray[nextBlockNumber].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                nextBlockObjCopyArray[nextBlockNumber] = sEventController.makeBlock(newBlockPosition5, hintPreset, nextBlockNumber, true);
                nextBlockObjCopyArray[nextBlockNumber].SetActive(false);
                notMoveAction(true, 1);

                nextBlockObjActive[nextBlockNumber] = false;
                break;
            // Rows 5 and 6 are random except columns 3 and 4, which are 0; rows 4 and 7 hold
            // random values only in columns 2 to 5; row 2 is random except columns 3 to 5, which
            // are 0; every other row is -2. Then (3,3) and (4,0) get random values.
            case 6:
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((i == 6) || (i == 5))
                        {
                            if (j == 3 || j == 4)
                            {
                                sEventController.setFieldData(j, i, 0);
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else if ((i == 7) || (i == 4))
                        {
                            if (j != 0 && j != 1 && j != 6 && j != 7)
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, -2);
                            }
                        }
                        else if (i == 2)
                        {
                            if ((j > 2) && (j < 6))
                            {
                                sEventController.setFieldData(j, i, 0);
                            }
                            else
                            {
                                sEventController.setFieldData(j, i, Random.Range(1, 6));
                            }
                        }
                        else
                        {
                            sEventController.setFieldData(j, i, -2);
                        }
                    }
                }
                sEventController.setFieldData(3, 3, Random.Range(1, 6));
                sEventController.setFieldData(4, 0, Random.Range(1, 6));

                nextBlockNumber = 1;
                hintPreset = 4;
                tutorialPosx = 3;
                tutorialPosy = 5;

                // All three slots are filled here with presets 4, 1 and 8. Only slot 0 is pickable
                // and drawn in its own colour, slots 1 and 2 are greyed, and the hint still uses
                // hintPreset 4 at (3,5).
                int[] nextPresetIndex = { 4, 1, 8 };


                for (nextBlockNumber = 0; nextBlockNumber < 3; nextBlockNumber++)
                {
                    Vector3 newBlockPositionLast = transform.TransformDirection(sEventController.newBlockPos[nextBlockNumber].transform.position);
                    nextBlockObjArray[nextBlockNumber] = sEventController.makeBlock(newBlockPositionLast, nextPresetIndex[nextBlockNumber], nextBlockNumber, false);
                    nextBlockObjArray[nextBlockNumber].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                    nextBlockObjCopyArray[nextBlockNumber] = sEventController.makeBlock(newBlockPositionLast, nextPresetIndex[nextBlockNumber], nextBlockNumber, true);
                    nextBlockObjCopyArray[nextBlockNumber].SetActive(false);
                    if (nextBlockNumber != 0)
                    {
                        nextBlockObjActive[nextBlockNumber] = false;
                        notMoveAction(true, nextBlockNumber);
                    }
                    else
                    {
                        nextBlockObjActive[nextBlockNumber] = true;
                        notMoveAction(false, nextBlockNumber);
                    }
                }
                break;
        }

        // In stages 4 and 5 the mask pop-up and the first star appear and the help shadow is
        // hidden; rotateAfterFunction brings the shadow back once both rotations are done.
        sEventController.refreshField();
        sEventController.showHint(true, tutorialPosx, tutorialPosy, hintPreset, false);
        if ((tutorialType == 4) || (tutorialType == 5))
        {
            tutorialMaskPopup.SetActive(true);
            tutorialStar1.SetActive(true);
            tutorialStar2.SetActive(false);
            sEventController.helpShadow.SetActive(false);
        }
        else
        {
            tutorialMaskPopup.SetActive(false);

        }
        setTutorialRotStar();
    }

    /// <summary>
    /// Turns every rotate star off, then in stages 4 and 5 turns on the two given to
    /// rotateAbleAction as (1,2) and (2,2); other stages are left with none.
    /// </summary>
    public void setTutorialRotStar()
    {
        sEventController.rotateStarAllOff();
        switch (tutorialType)
        {
            case 4:
                sEventController.rotateAbleAction(true, 1, 2);
                sEventController.rotateAbleAction(true, 2, 2);
                break;
            case 5:
                sEventController.rotateAbleAction(true, 1, 2);
                sEventController.rotateAbleAction(true, 2, 2);
                break;
            case 6:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the finger Animator for the current stage. Stages 1 to 3 play move; stages 4 and 5
    /// point with touchType 1 until rotateButton2 is done, then touchType 2 until rotateButton1 is
    /// done, then move. "stay" is held true for 0.1 seconds and then released, and without a finger
    /// the coroutine only waits.
    /// </summary>
    IEnumerator fingerAniSetting()
    {
        if ((finger != null))
        {
            Animator fingerAni = finger.GetComponent<Animator>();
            fingerAni.SetBool("stay", true);
            fingerAni.SetInteger("sceneType", tutorialType);
            if (tutorialType < 4)
            {
                fingerAni.SetBool("move", true);
            }
            else
            {
                fingerAni.SetBool("move", false);
                if (tutorialRot2 < 1)
                {
                    fingerAni.SetInteger("touchType", 1);
                }
                else if (tutorialRot1 < 1)
                {
                    fingerAni.SetInteger("touchType", 2);
                }
                else
                {
                    fingerAni.SetBool("move", true);
                }
            }

            yield return new WaitForSeconds(0.1f);

            fingerAni.SetBool("stay", false);
        }
        else
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Starts a round: resets the event controller, writes the stored best score into the
    /// bestNumber text under gameCanvas, resets the interface data and runs refreshAll, which
    /// outside the tutorial also fills the three empty slots.
    /// </summary>
    void interfaceStart()
    {
        sEventController.gameStart();
        GameObject gameCanvas = GameObject.Find("gameCanvas");
        int bestScore = sInterfaceData1P.getBestScore();
        GameObject bestNumber = gameCanvas.transform.FindChild("bestNumber").gameObject;
        Text bestScoreText = bestNumber.GetComponent<Text>();
        bestScoreText.text = bestScore.ToString();

        sInterfaceData1P.gameStart();
        refreshAll();
    }

    /// <summary>
    /// Handles Escape, then one touch per frame. While touchBlock is set only Began and Ended are
    /// watched, to tell a tap on the pop-up mask. Otherwise Began picks a piece or presses a rotate
    /// button, Moved and Stationary drag the piece, and Ended drops it.
    /// </summary>
    void Update()
    {
        // Escape does nothing in the tutorial. With no pop-up and touch not blocked it opens
        // pause; otherwise it closes the face icon or pause pop-up if one is showing and leaves
        // others, such as game over, open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!isTutorial)
            {
                if (!sInterfaceData1P.isShowPopup() && sEventController.touchBlock == false)
                {
                    showPausePopup();
                }
                else
                {
                    if (sInterfaceData1P.isShowFaceIconPopup())
                    {
                        hideFaceIconPopup();
                    }
                    if (sInterfaceData1P.isShowPausePopup())
                    {
                        hidePausePopup();
                    }
                }
            }

        }


        if (sEventController.touchBlock)
        {
            if (Input.touchCount > 0)
            {
                Touch tch = Input.GetTouch(0);

                if (tch.phase == TouchPhase.Began)
                {
                    pressTrigger = true;
                    Vector3 touchEventPosition = tch.position;
                    Vector3 touchworldPosition = sEventController.getTouchworldPosition(touchEventPosition);
                    // The start point is tested now, since getClickedObj closes a pop-up only when
                    // both the start and the end of the touch fall outside it.
                    touchBeganIsOutPopupArea = isPopupOutTouch(touchworldPosition);
                }
                else if (tch.phase == TouchPhase.Ended)
                {
                    // A touch that ends while buttonPressTrigger is set only clears the flag, so
                    // the press that opened a pop-up is not also taken as a mask tap.
                    if (pressTrigger && !buttonPressTrigger)
                    {
                        getClickedObj(tch.position);
                        pressTrigger = false;
                    }
                    else
                    {
                        buttonPressTrigger = false;
                    }
                }
            }
        }
        else
        {
            if (Input.touchCount > 0)
            {
                Touch tch = Input.GetTouch(0);
                Vector2 interfacePosition = tch.position;

                if (tch.phase == TouchPhase.Began)
                {
                    // getClickedObj also runs rotate buttons at this point and returns null for
                    // them, so a rotate press never starts a drag.
                    selectedObject = getClickedObj(interfacePosition);
                    blockSelectAction(tch, interfacePosition);
                    touchEndTrigger = false;
                }
                else if (tch.phase == TouchPhase.Moved || tch.phase == TouchPhase.Stationary)
                {
                    if (selectedObject != null)
                    {
                        if (pressFingerID == tch.fingerId)
                        {
                            FieldOnHand(selectedObject, interfacePosition);
                        }
                    }
                }
                else if (tch.phase == TouchPhase.Ended)                  //break area
                {
                    // blockSetAction ignores a null selection and any Ended after touchEndTrigger
                    // was set, so this can run every time.
                    blockSetAction(selectedObject, interfacePosition);
                    touchEndTrigger = true;
                }
            }
        }
    }

    /// <summary>
    /// Lifts the picked piece: records its finger, moves it to the touch point shifted by
    /// addYPosition, scales it from blockZoomSize to 1 and hides the help shadow. FieldOnHand and
    /// blockSetAction apply the same shift, so the drop uses the point the player saw.
    /// </summary>
    private void blockSelectAction(Touch touch, Vector3 interfacePosition)
    {
        if (selectedObject != null)
        {
            pressFingerID = touch.fingerId;
            soundController.instance.playTouchSE();

            interfacePosition = sEventController.addYPosition(selectedObject, interfacePosition, true);
            selectedObject.transform.position = sEventController.getTouchworldPosition(interfacePosition);
            selectedObject.transform.localScale = new Vector3(1f, 1f, 1f);
            if (sEventController.helpShadow != null)
            {
                sEventController.helpShadow.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Finds a collider on eventController's layerMask within radius LD of the touch and acts on
    /// its tag. In pop-up mode only popupMask counts; in play mode a presetBlock is returned if its
    /// slot is pickable, and a rotateButton rotates when the rotate count is above 0. Every other
    /// case returns null.
    /// </summary>
    private GameObject getClickedObj(Vector3 touchPosition)
    {
        Vector3 worldPosition = sEventController.getTouchworldPosition(touchPosition);
        GameObject returnObject = null;

        Collider2D collider = Physics2D.OverlapCircle(worldPosition, sEventController.LD, sEventController.layerMask);

        if (collider != null)
        {
            if (sEventController.touchBlock)
            {
                // A pop-up closes only if one is showing, the ad lock is off, it is not the
                // game-over pop-up, and the touch began and ended outside the pop-up rectangle.
                // Closing clears touchBlock, so play input resumes.
                if(collider.tag == "popupMask")
                {
                    if (sInterfaceData1P.isShowPopup())
                    {
                        if(!touchBlockByADS)
                        {
                            if (!sInterfaceData1P.isShowGameoverPopup())
                            {
                                if(touchBeganIsOutPopupArea)
                                {
                                    if (isPopupOutTouch(worldPosition))
                                    {
                                        sInterfaceData1P.hideAllPopup();
                                        sEventController.touchBlock = false;
                                        Debug.Log("closeAllPopup");
                                    }
                                }
                                
                            }
                        }
                        
                    }
                }
            }
            else if (collider.tag == "presetBlock")
            {
                // The single digit after "newBlock" in the name is the slot index; a greyed slot
                // returns nothing.
                int newBlockIndex = int.Parse(collider.name.Substring("newBlock".Length, 1));
                if (nextBlockObjActive[newBlockIndex])
                {
                    returnObject = collider.gameObject;
                }
                else
                {
                    Debug.Log("움직일 수 없는 블럭");
                }
            }
            else if (collider.tag == "rotateButton" && sInterfaceData1P.getRotateCount() > 0)
            {
                // In the tutorial the button and RTDotRow numbers are doubled, so rotateButton2
                // under RTDotRow2 gives (4,4) and rotateButton1 there gives (2,4). Stage 4 lets
                // (2,4) rotate only after one press of (4,4), stage 5 only after two: pressing
                // (2,4) first is refused, two presses of (4,4) bring tutorialRot2 to 2, and then
                // (2,4) raises tutorialRot1 to 1.
                bool rotateCheck = true;
                if (isTutorial)
                {
                    int childNumber = int.Parse(collider.name.Substring("rotateButton".Length));
                    int parentNumber = int.Parse(collider.transform.parent.name.Substring("RTDotRow".Length));
                    childNumber = childNumber * 2;
                    parentNumber = parentNumber * 2;
                    if (tutorialType == 4)
                    {
                        if ((childNumber == 2) && (parentNumber == 4))
                        {
                            if (tutorialRot2 >= 1)
                            {
                                tutorialRot1++;
                            }
                            else
                            {
                                rotateCheck = false;
                            }
                        }
                        if ((childNumber == 4) && (parentNumber == 4))
                        {
                            tutorialRot2++;
                        }
                    }
                    else if (tutorialType == 5)
                    {
                        if ((childNumber == 2) && (parentNumber == 4))
                        {
                            if (tutorialRot2 >= 2)
                            {
                                tutorialRot1++;
                            }
                            else
                            {
                                rotateCheck = false;
                            }
                        }
                        if ((childNumber == 4) && (parentNumber == 4))
                        {
                            tutorialRot2++;
                        }
                    }
                }
                if (rotateCheck)
                {
                    // blockRotateAction calls rotateAfterFunction with the rotated dot's position
                    // when it finishes.
                    sEventController.blockRotateAction(collider, rotateAfterFunction);
                }
            }
        }

        return returnObject;
    }

    /// <summary>
    /// Runs after a rotation: spends one rotation, adds rotateAddScore outside the tutorial, plays
    /// the face animation and redraws counts and field. In stages 4 and 5 it moves the finger hint
    /// on, turns off finished buttons, swaps the stars and unlocks slot 1 once both counters are at
    /// least 1. Outside the tutorial it advances achievements and asks breakCheck whether the
    /// rotation completed lines.
    /// </summary>
    void rotateAfterFunction(int rotDotPosX, int rotDotPosY)
    {
        sInterfaceData1P.addRotateCount(-1);
        if (!isTutorial)
        {
            sInterfaceData1P.addScore(rotateAddScore);
        }
        checkAndPlayFaceAnimation();
        refreshInterface();
        sEventController.refreshField();


        if (isTutorial)
        {
            if (tutorialType == 4)
            {
                if (finger != null)
                {
                    Animator fingerAni = finger.GetComponent<Animator>();
                    if(tutorialRot2 < 1)
                    {
                        fingerAni.SetInteger("touchType", 1);
                    }
                    else if(tutorialRot1 < 1)
                    {
                        fingerAni.SetInteger("touchType", 2);
                    }
                    else
                    {
                        fingerAni.SetBool("move", true);
                    }
                }

                // A finished button is turned off so it cannot be pressed again; finishing
                // rotateButton2 also moves the highlight from tutorialStar1 to tutorialStar2, and
                // finishing rotateButton1 hides tutorialStar2.
                if (tutorialRot1 >= 1)
                {
                    GameObject RTDotRow2 = GameObject.Find("RTDotRow2");
                    Transform rotateButton1 = RTDotRow2.transform.FindChild("rotateButton1");
                    rotateButton1.gameObject.SetActive(false);
                    tutorialStar2.SetActive(false);
                }
                if (tutorialRot2 >= 1)
                {
                    GameObject RTDotRow2 = GameObject.Find("RTDotRow2");
                    Transform rotateButton2 = RTDotRow2.transform.FindChild("rotateButton2");
                    rotateButton2.gameObject.SetActive(false);
                    tutorialStar1.SetActive(false);
                    tutorialStar2.SetActive(true);
                }

                // With both rotations done the help shadow returns and slot 1 becomes pickable in
                // its own colour, so the stage can be finished by placing it.
                if (tutorialRot1 >= 1 && tutorialRot2 >= 1)
                {
                    sEventController.helpShadow.SetActive(true);
                    nextBlockObjActive[1] = true;
                    notMoveAction(false, 1);
                    tutorialMaskPopup.SetActive(false);
                }
            }
            if (tutorialType == 5)
            {
                if (finger != null)
                {
                    Animator fingerAni = finger.GetComponent<Animator>();
                    if (tutorialRot2 < 2)
                    {
                        fingerAni.SetInteger("touchType", 1);

                    }
                    else if (tutorialRot1 < 1)
                    {
                        fingerAni.SetInteger("touchType", 2);

                    }
                    else
                    {
                        fingerAni.SetBool("move", true);

                    }
                }

                if (tutorialRot1 >= 1)
                {
                    GameObject RTDotRow2 = GameObject.Find("RTDotRow2");
                    Transform rotateButton1 = RTDotRow2.transform.FindChild("rotateButton1");
                    rotateButton1.gameObject.SetActive(false);
                    tutorialStar2.SetActive(false);
                }
                if (tutorialRot2 >= 2)
                {
                    GameObject RTDotRow2 = GameObject.Find("RTDotRow2");
                    Transform rotateButton2 = RTDotRow2.transform.FindChild("rotateButton2");
                    rotateButton2.gameObject.SetActive(false);
                    tutorialStar1.SetActive(false);
                    tutorialStar2.SetActive(true);
                }

                if (tutorialRot1 >= 1 && tutorialRot2 >= 1)
                {
                    sEventController.helpShadow.SetActive(true);
                    nextBlockObjActive[1] = true;
                    notMoveAction(false, 1);
                    tutorialMaskPopup.SetActive(false);
                }
            }
        }
        else
        {
            // Each achievement whose threshold is at least the stored total is incremented, so
            // early rotations count toward many at once: with a stored total of 15, the eleven
            // from Taurus (20) to Pisces (2240) are incremented and Aries (10) is not. The total
            // is then stored one higher.
            int totalrotateCount = PlayerPrefs.GetInt("totalRotateCount", 0);
            if (totalrotateCount <= 2240) { incrementAchievement("Pisces"); }
            if (totalrotateCount <= 1920) { incrementAchievement("Aquarius"); }

            if (totalrotateCount <= 1600) {incrementAchievement("Capricorn"); }

            if (totalrotateCount <= 1280) {incrementAchievement("Sagittarius"); }

            if (totalrotateCount <=  960) {incrementAchievement("Scorpio"); }

            if (totalrotateCount <=  640) {incrementAchievement("Libra"); }

            if (totalrotateCount <=  320) {incrementAchievement("Virgo"); }

            if (totalrotateCount <=  160) {incrementAchievement("Leo"); }

            if (totalrotateCount <=   80) {incrementAchievement("Cancer"); }

            if (totalrotateCount <=   40) { incrementAchievement("Gemini"); }

            if (totalrotateCount <=   20) {incrementAchievement("Taurus"); }

            if (totalrotateCount <=   10) {incrementAchievement("Aries"); }

            totalrotateCount++;
            PlayerPrefs.SetInt("totalRotateCount", totalrotateCount);

            // breakCheck gets the rotated dot position and true here, while the drop path passes
            // the piece position, false and the piece score.
            int[] breakCheckResult = new int[2]; //part1 remove Score ,part2 get rotateCount
            sEventController.breakCheck(ref breakCheckResult, rotDotPosX, rotDotPosY, true, null, breakAnimationAfterAction);
        }
    }

    /// <summary>
    /// Passes the name to googlePlay unchanged.
    /// </summary>
    void incrementAchievement(string achievementName)
    {
        googlePlay.instance.incrementAchievementByName(achievementName);

    }

    /// <summary>
    /// Moves the dragged piece with the finger and, when the grid cell under it changes, rechecks
    /// placement. If the piece fits, the slot's hidden copy is shown at the snapped cell and the
    /// lines it would clear are previewed; if not, the copy is hidden. Comparing against
    /// beforePositionX and beforePositionY makes the check run once per cell rather than every
    /// frame.
    /// </summary>
    void FieldOnHand(GameObject selectedObject, Vector2 interfacePosition)
    {
        if (selectedObject != null)
        {
            interfacePosition = sEventController.addYPosition(selectedObject, interfacePosition, true);
            selectedObject.transform.position = sEventController.getTouchworldPosition(interfacePosition);

            int[] blockPositionNumbers = new int[2];
            // The text after "newBlock" and the one-digit slot is parsed as the index passed to
            // getBlockPosition, getBlockData and notMoveAction.
            int blockIndex = int.Parse(selectedObject.name.Substring("newBlock0".Length));
            sEventController.getBlockPosition(ref blockPositionNumbers, interfacePosition, blockIndex);

            if (blockPositionNumbers[0] != beforePositionX || blockPositionNumbers[1] != beforePositionY)
            {
                beforePositionX = blockPositionNumbers[0];
                beforePositionY = blockPositionNumbers[1];

                eventController.positionCheckValue valueInfo = sEventController.isPositionVerification(selectedObject, interfacePosition, false);
                sEventController.refreshField();
                if (valueInfo.PositionVerification)                                             //true is a place where is possible
                {
                    GameObject selectedObjectCopy = nextBlockObjCopyArray[valueInfo.blockIdx];
                    if (!selectedObjectCopy.activeSelf)
                    {
                        selectedObjectCopy.SetActive(true);
                    }

                    // The snapped cell from isPositionVerification replaces the raw one, so the
                    // copy lands where the piece would really go.
                    blockPositionNumbers[0] = valueInfo.posx;
                    blockPositionNumbers[1] = valueInfo.posy;

                    selectedObjectCopy.transform.position = sEventController.getBlockPositionVector(ref blockPositionNumbers, valueInfo.blockType);

                    sEventController.previewBreakLine(valueInfo.posx, valueInfo.posy, valueInfo.blockType);
                }
                else
                {
                    GameObject selectedObjectCopy = nextBlockObjCopyArray[valueInfo.blockIdx];
                    if (selectedObjectCopy.activeSelf)
                    {
                        selectedObjectCopy.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the piece at the end of a touch. An accepted spot writes the shape into the field,
    /// adds the piece score, removes the piece and its copy, empties the slot and runs breakCheck
    /// with breakAnimationAfterAction as callback. A refused spot sends the piece back to its slot
    /// at small scale, hides the copy and restores the help shadow, except in tutorial stages 4 and
    /// 5 before both rotations.
    /// </summary>
    private void blockSetAction(GameObject selectedObject, Vector2 interfacePosition)
    {
        if (selectedObject != null && touchEndTrigger == false)
        {
            soundController.instance.playTouchSE();
            interfacePosition = sEventController.addYPosition(selectedObject, interfacePosition, true);
            eventController.positionCheckValue valueInfo = sEventController.isPositionVerification(selectedObject, interfacePosition, false);
            if (valueInfo.PositionVerification)                                             //true면 배치할 수 있는 곳
            {
                // The 4x4 shape is anchored one cell up and left of (posx, posy): shape cell (i,
                // j) lands on (posx - 1 + i, posy - 1 + j). With posx 3 and posy 4, shape cell
                // (0,0) fills (2,3) and (2,1) fills (4,4); each filled cell gets blockType + 1.
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (valueInfo.blockShape[i, j])
                        {
                            sEventController.setFieldData(valueInfo.posx - 1 + i, valueInfo.posy - 1 + j, valueInfo.blockType + 1);
                        }
                    }
                }

                // Piece score by blockType: 0 gives 1, 1 gives 2, 2 and 3 give 3, 4 to 7 give 4, 8
                // gives 5, 9 gives 9 and any other type 0. The same value is passed on to
                // breakCheck.
                int blockScore = 0;
                switch (valueInfo.blockType)
                {
                    case 0:
                        blockScore = 1;
                        break;
                    case 1:
                        blockScore = 2;
                        break;
                    case 2:
                    case 3:
                        blockScore = 3;
                        break;
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        blockScore = 4;
                        break;
                    case 8:
                        blockScore = 5;
                        break;
                    case 9:
                        blockScore = 9;
                        break;
                    default:
                        break;
                }

                // In the tutorial no score is added, and the finger guide is hidden once a piece
                // is placed.
                if (!isTutorial) sInterfaceData1P.addScore(blockScore);
                else finger.SetActive(false);
                checkAndPlayFaceAnimation();

                // Only nextBlockObjArray is cleared for the slot, and refreshNextBlock looks only
                // at that array.
                sEventController.removePlayBlock(nextBlockObjArray[valueInfo.blockIdx], nextBlockObjCopyArray[valueInfo.blockIdx]);

                nextBlockObjArray[valueInfo.blockIdx] = null;
                int[] breakCheckResult = new int[2];
                sEventController.hideHint();
                sEventController.breakCheck(ref breakCheckResult, valueInfo.posx, valueInfo.posy, false, null, breakAnimationAfterAction, blockScore);
            }
            else
            {
                selectedObject.transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                // A refused drop returns the piece to the slot named by the digit after
                // "newBlock".
                int newBlockIndex = int.Parse(selectedObject.name.Substring("newBlock".Length, 1));
                selectedObject.transform.position = sEventController.newBlockPos[newBlockIndex].transform.position;

                GameObject selectedObjectCopy = nextBlockObjCopyArray[newBlockIndex];
                selectedObjectCopy.SetActive(false);
                if (sEventController.helpShadow != null)
                {
                    if (isTutorial)
                    {
                        if (tutorialType >= 4)
                        {
                            if (tutorialRot1 >= 1 && tutorialRot2 >= 1)
                            {

                                sEventController.helpShadow.SetActive(true);
                            }
                        }
                        else sEventController.helpShadow.SetActive(true);
                    }
                    else sEventController.helpShadow.SetActive(true);
                }
            }

            selectedObject = null;

        }
    }


    /// <summary>
    /// Callback from breakCheck. Points go to the score outside the tutorial and start a text
    /// animation; each removed line gives one more rotation and plays the top star. In the tutorial
    /// every placement then moves to the next stage; otherwise refreshAll refills the slots and
    /// checks for game over.
    /// </summary>
    void breakAnimationAfterAction(ref int[] breakCheckArr)
    {
        if (breakCheckArr[0] > 0) //blockScore
        {
            if (!isTutorial) sInterfaceData1P.addScore(breakCheckArr[0]);
            checkAndPlayTextAnimation(breakCheckArr[0]);
        }
        if (breakCheckArr[1] > 0) //removeLineCount
        {
            sInterfaceData1P.addRotateCount(breakCheckArr[1]);
            if (uiTopStar != null)
            {
                uiTopStar.SetTrigger("play");
            }
        }

        if (isTutorial)
        {
            refreshInterface();
            StartCoroutine(nextTutorial());
        }
        else
        {
            refreshAll();
        }
    }

    /// <summary>
    /// Moves from one stage to the next behind fadeOutMask. After stage 5 the popup first shows its
    /// end text for 1.5 seconds; then the mask is centred and shown, and 0.5 seconds later the
    /// stage number goes up. Past stage 5 firstPlay is stored as 0 and the scene returns to the
    /// title; otherwise the next stage is built and, 0.5 seconds later, the mask hides and the
    /// finger restarts. Without fadeOutMask nothing happens.
    /// </summary>
    IEnumerator nextTutorial()
    {
        if (fadeOutMask != null)
        {
            if (tutorialType > 4)
            {
                tutorialPopup.SetActive(false);
                Transform t_start_text = tutorialPopup.transform.FindChild("textSet/t_start_text");
                Transform t_end_text = tutorialPopup.transform.FindChild("textSet/t_end_text");
                if (t_start_text != null)
                {
                    t_start_text.gameObject.SetActive(false);
                }
                if (t_end_text != null)
                {
                    t_end_text.gameObject.SetActive(true);
                }
                tutorialPopup.SetActive(true);

                yield return new WaitForSeconds(1.5f);
            }

            fadeOutMask.transform.position = new Vector3(0f, 0f, 0f);
            Animator fadeOutMaskAM = fadeOutMask.GetComponent<Animator>();
            fadeOutMaskAM.SetBool("hideTrigger", false);
            finger.SetActive(false);

            fadeOutMask.SetActive(true);
            yield return new WaitForSeconds(0.5f);

            tutorialType++;
            fadeOutMaskAM.SetBool("hideTrigger", true);
            
            // With six stages set up in setTutorialField, stage 6 is never reached by this
            // increment.
            if (tutorialType > 5)
            {
                PlayerPrefs.SetInt("firstPlay", 0);
                sEventController.backToTitle();
            }
            else
            {
                setTutorialField(tutorialType);

                yield return new WaitForSeconds(0.5f);

                fadeOutMask.gameObject.SetActive(false);
                // Stages up to 3 place the finger at world point (1.26, -6.14) and later stages at
                // (1.11, -0.07).
                if(tutorialType <= 3)
                {
                    finger.transform.position = new Vector2(1.26f, -6.14f);
                }
                else
                {
                    finger.transform.position = new Vector2(1.11f, -0.07f);

                }

                finger.SetActive(true);
                StartCoroutine(fingerAniSetting());
            }
        }
    }

    /// <summary>
    /// Tests a world point against the active pop-up, taken as a rectangle centred on the world
    /// origin whose size is getActivePopupSize scaled by popupCanvas's x scale. A zero size counts
    /// as outside. For example a size of (6, 4) at scale 0.5 gives half extents 1.5 and 1, so (2,
    /// 0) is outside and (1, 0.5) is inside.
    /// </summary>
    bool isPopupOutTouch(Vector3 touchPosition)
    {
        bool touchResult = false;

        Vector2 popupSize = sInterfaceData1P.getActivePopupSize();
        if (popupSize == Vector2.zero)
        {
            touchResult = true;
        }
        else
        {
            GameObject popupCanvas = GameObject.Find("popupCanvas");
            float canvasScale = popupCanvas.transform.localScale.x;
            popupSize = popupSize * canvasScale;

            float halfX = popupSize.x / 2f;
            float halfY = popupSize.y / 2f;
            bool touchXpos = (touchPosition.x < (halfX * -1f) || touchPosition.x > (halfX));
            bool touchYpos = (touchPosition.y < (halfY * -1f) || touchPosition.y > (halfY));
            touchResult = touchXpos || touchYpos;
        }
        return touchResult;
    }

    /// <summary>
    /// Maps indices 0 to 9 to fixed colours and any other value, negatives included, to white.
    /// </summary>
    public static Color getColorToIndex(int idx)
    {
        Color c = Color.white;

        switch (idx)
        {
            case 0:
                c = Color.red;
                break;
            case 1:
                c = new Color(1f, 0.5f, 0f);
                break;
            case 2:
                c = Color.yellow;
                break;
            case 3:
                c = Color.green;
                break;
            case 4:
                c = Color.blue;
                break;
            case 5:
                c = new Color(0.33f, 0f, 0.7f);
                break;
            case 6:
                c = new Color(0.5f, 0f, 0.5f);
                break;
            case 7:
                c = new Color(0f, 0.5f, 0.5f);
                break;
            case 8:
                c = new Color(0f, 0.7f, 0.3f);
                break;
            case 9:
                c = new Color(0.5f, 0.3f, 0.7f);
                break;
            default:
                break;
        }

        return c;
    }

    /// <summary>
    /// Fills all three slots with random presets that all differ: a pick equal to an earlier slot's
    /// preset is undone by i-- and drawn again, so the loop needs blockPresetCount of at least 3 to
    /// finish. Slot 2's preset is not stored since no later slot compares against it.
    /// nextBlockObjActive is left for isNotMove to set.
    /// </summary>
    public void makeBlockAction()
    {
        int presetIndex1 = -1;
        int presetIndex2 = -1;

        for (int i = 0; i < 3; i++)
        {
            int presetChoice = Random.Range(0, sEventController.blockPresetCount);
            if (presetIndex1 != presetChoice && presetIndex2 != presetChoice)
            {
                if (i == 0) { presetIndex1 = presetChoice; }
                else if (i == 1) { presetIndex2 = presetChoice; }

                Vector3 newBlockPosition = transform.TransformDirection(sEventController.newBlockPos[i].transform.position);

                nextBlockObjArray[i] = sEventController.makeBlock(newBlockPosition, presetChoice, i, false);
                nextBlockObjArray[i].transform.localScale = new Vector3(blockZoomSize, blockZoomSize, 1f);
                nextBlockObjCopyArray[i] = sEventController.makeBlock(newBlockPosition, presetChoice, i, true);
                nextBlockObjCopyArray[i].SetActive(false);
            }
            else
            {
                i--;
            }
        }
    }

    /// <summary>
    /// Writes the rotation count, score and best score texts under gameCanvas. Scores above 9999
    /// shrink the score text from 1.7 to 1.4, and a best above 9999 moves the best text left. A
    /// score past the stored best is saved and shown at once. Outside the tutorial, the rotate
    /// stars all go off when no rotations are left, otherwise rotateStarCheck decides them.
    /// </summary>
    void refreshInterface()
    {
        GameObject gameCanvas = GameObject.Find("gameCanvas");

        GameObject rotateCountNumber = gameCanvas.transform.FindChild("rotateCountText").gameObject;
        Text rotateCountText = rotateCountNumber.GetComponent<Text>();
        int rotateCount = sInterfaceData1P.getRotateCount();
        rotateCountText.text = rotateCount.ToString();

        GameObject scoreNumber = gameCanvas.transform.FindChild("scoreNumber").gameObject;
        Text scoreText = scoreNumber.GetComponent<Text>();
        int score = sInterfaceData1P.getScore();
        int bestScore = sInterfaceData1P.getBestScore();
        scoreText.text = score.ToString();
        if (score > 9999)
        {
            scoreText.gameObject.transform.localScale = new Vector3(1.4f, 1.4f, 1f);
        }
        else
        {
            scoreText.gameObject.transform.localScale = new Vector3(1.7f, 1.7f, 1f);
        }

        if (bestScore > 9999)
        {
            bestScoreText.transform.localPosition = new Vector3(0.79f, 4.96f, 0f);
        }
        else
        {
            bestScoreText.transform.localPosition = new Vector3(1.02f, 4.96f, 0f);
        }

        if (score > bestScore)
        {
            sInterfaceData1P.setBestScore(score);
            GameObject bestNumber = gameCanvas.transform.FindChild("bestNumber").gameObject;
            Text bestScoreText = bestNumber.GetComponent<Text>();
            bestScoreText.text = score.ToString();
        }
        if (!isTutorial)
        {
            int rotateLeftCount = sInterfaceData1P.getRotateCount();
            if (rotateLeftCount <= 0)
            {
                sEventController.rotateStarAllOff();
            }
            else
            {
                sEventController.rotateStarCheck();
            }
        }
    }

    /// <summary>
    /// Full redraw after a move. Outside the tutorial, slots refill once all three are empty and
    /// isNotMove greys unusable pieces. The game ends only when no piece fits and no rotation is
    /// left, since with rotations left the player can still change the field; then adCheckAndPlay
    /// may show an ad and the game-over pop-up opens with the rewarded offer only when the device
    /// reports network reachability.
    /// </summary>
    void refreshAll()
    {
        refreshInterface();
        sEventController.refreshField();

        if (!isTutorial)
        {
            refreshNextBlock();
            if (isNotMove())
            {
                int rotateLeftCount = sInterfaceData1P.getRotateCount();
                if (rotateLeftCount <= 0)
                {
                    adCheckAndPlay(true);
                    adController.instance.netWorkCheck();
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        rewardedADActive = false;
                    }
                    else
                    {
                        rewardedADActive = true;
                    }
                    sInterfaceData1P.showGameoverPopup(rewardedADActive);
                }
            }
        }
        else
        {
            // In the tutorial isNotMove runs only for its effect on slot colours, pickability and
            // the hint.
            isNotMove();
        }
    }

    /// <summary>
    /// Refills the three slots only when every one of them is empty.
    /// </summary>
    void refreshNextBlock()
    {
        bool makeBlockCheck = true;
        for (int i = 0; i < 3; i++)
        {
            if (nextBlockObjArray[i] != null)
            {
                makeBlockCheck = false;
            }
        }

        if (makeBlockCheck)
        {
            makeBlockAction();
        }
    }

    /// <summary>
    /// Starts a new round. The score is reported to googlePlay, an ad may be counted when
    /// callPausePopup is set and the score is non-zero, the rewarded-ad state and buttons are
    /// reset, leftover pieces and copies are removed, and interfaceStart builds the round.
    /// touchBlock is cleared last so play input resumes.
    /// </summary>
    public void restart(bool callPausePopup)
    {
        soundController.instance.playButtonSE();

        googlePlay.instance.reportScore(sInterfaceData1P.getScore());
        if (callPausePopup && sInterfaceData1P.getScore() != 0)
        {
            adCheckAndPlay(false);
        }
        adView = false;
        btnSet1.SetActive(true);
        btnSet2.SetActive(false);

        for (int i = 0; i < 3; i++)
        {
            if (nextBlockObjArray[i] != null)
            {
                sEventController.removePlayBlock(nextBlockObjArray[i], nextBlockObjCopyArray[i]);
                nextBlockObjArray[i] = null;
                nextBlockObjCopyArray[i] = null;
            }
        }
        interfaceStart();

        sEventController.touchBlock = false;

    }

    /// <summary>
    /// Recolours every child cell of a slot's piece: with true each gets colour index -2, with
    /// false the index read from the name after the slot digit. An empty slot is skipped.
    /// </summary>
    void notMoveAction(bool activeType, int nextBlockidx) //true 기능 꺼짐 false 기능 켜짐
    {
        GameObject nextBlock = nextBlockObjArray[nextBlockidx];
        if (nextBlock != null)
        {
            int childCount = nextBlock.transform.childCount;
            int colorIndex = 0;
            if (activeType)
            {
                colorIndex = -2;
            }
            else
            {
                colorIndex = int.Parse(nextBlock.name.Substring("newBlock0".Length));
            }
            for (int childIndex = 0; childIndex < childCount; childIndex++)
            {
                GameObject nextBlockChild = nextBlock.transform.GetChild(childIndex).gameObject;
                sEventController.setBlockColor(nextBlockChild, colorIndex, false);
            }
        }
    }

    /// <summary>
    /// Scans the 8x8 positions for each slotted piece with isVerification and records in fitInfo: 0
    /// for no fit, 1 with the first fitting y and x while exactly one position fits, and 2 as soon
    /// as a second is found, which also ends that piece's scan. Each piece is made pickable in its
    /// colour, or greyed, by whether it fits. Returns true when no piece fits anywhere.
    /// </summary>
    bool isNotMove()
    {
        bool keepScanning = true;
        bool anyFit = false;
        int[,] fitInfo = new int[3, 3];

        for (int blockNum = 0; blockNum < 3; blockNum++)
        {
            if (nextBlockObjArray[blockNum] != null)
            {
                bool fits = false;
                bool canPlace = false;
                bool[,] blockShape = new bool[4, 4];
                int[] position = new int[2];
                int blockIndex = int.Parse(nextBlockObjArray[blockNum].name.Substring("newBlock0".Length));
                sEventController.getBlockData(ref blockShape, blockIndex);

                keepScanning = true;
                for (int y = 0; y < 8; y++)
                {
                    if (keepScanning)
                    {
                        position[1] = y;
                        for (int x = 0; x < 8; x++)
                        {
                            position[0] = x;
                            fits = sEventController.isVerification(ref blockShape, ref position);

                            if (fits)
                            {
                                if (canPlace)
                                {
                                    keepScanning = false;
                                    fitInfo[blockNum, 0] = 2;
                                    break;
                                }
                                else
                                {
                                    canPlace = true;
                                    fitInfo[blockNum, 0] = 1;
                                    fitInfo[blockNum, 1] = y;
                                    fitInfo[blockNum, 2] = x;
                                    anyFit = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                nextBlockObjActive[blockNum] = canPlace;
                notMoveAction(!canPlace, blockNum);
            }
        }

        // A hint is shown only when exactly one piece has exactly one fitting position and no
        // other piece fits at all. Statuses (0, 1, 0) show a hint for slot 1, while (1, 1, 0) or
        // (2, 1, 0) show none.
        bool hintPossible = false;
        int possibleIndex = 0;
        for (int blockNum = 0; blockNum < 3; blockNum++)
        {
            if (fitInfo[blockNum, 0] == 2)
            {
                hintPossible = false;
                break;
            }
            if (fitInfo[blockNum, 0] == 1)
            {
                if (hintPossible)
                {
                    hintPossible = false;
                    break;
                }
                else
                {
                    hintPossible = true;
                    possibleIndex = blockNum;
                }
            }
        }
        if (hintPossible)
        {
            Debug.Log(fitInfo[possibleIndex, 1].ToString() + "," + fitInfo[possibleIndex, 2].ToString() + "확인");
            int blockIndex = int.Parse(nextBlockObjArray[possibleIndex].name.Substring("newBlock0".Length));
            // showHint takes x before y, so the stored pair is passed in the order x, y.
            sEventController.showHint(true, fitInfo[possibleIndex, 2], fitInfo[possibleIndex, 1], blockIndex);
        }

        return !anyFit;
    }

    /// <summary>
    /// Public entry that reruns isNotMove for its slot colours and hint, ignoring the result.
    /// </summary>
    public void notMoveCheckAction()
    {
        Debug.Log("reCheck");
        isNotMove();
    }

    /// <summary>
    /// Saves the score as best only when it is higher; no text is updated here.
    /// </summary>
    public void checkBestScore(int score)
    {
        int bestScore = sInterfaceData1P.getBestScore();
        if (bestScore < score)
        {
            sInterfaceData1P.setBestScore(score);
        }
    }

    /// <summary>
    /// Marks the opening press so its touch does not also act as a mask tap, and opens pause and
    /// pop-up mode only when no pop-up is showing.
    /// </summary>
    public void showPausePopup()
    {
        buttonPressTrigger = true;
        if (!sInterfaceData1P.isShowPopup())
        {
            adController.instance.netWorkCheck();
            sEventController.touchBlock = true;
            sInterfaceData1P.showPausePopup();

        }
    }

    public void hidePausePopup()
    {
        sInterfaceData1P.hidePausePopup();
        sEventController.touchBlock = false;
    }

    /// <summary>
    /// Resets the icon list, shows the pop-up and enters pop-up mode, only when no pop-up is
    /// showing.
    /// </summary>
    public void showFaceIconPopup()
    {
        buttonPressTrigger = true;
        if (!sInterfaceData1P.isShowPopup())
        {
            sInterfaceData1P.resetFaceIcon();
            sInterfaceData1P.showFaceIconPopup();
            sEventController.touchBlock = true;
        }
    }

    /// <summary>
    /// Closes every pop-up, not only the face icon one, and returns to play mode.
    /// </summary>
    public void hideFaceIconPopup()
    {
        sInterfaceData1P.hideAllPopup();
        sEventController.touchBlock = false;
    }

    /// <summary>
    /// Locked icons are ignored; an unlocked one is stored as nowFaceIcon, applied by resetFaceIcon
    /// and the pop-up is closed.
    /// </summary>
    public void faceIconTouchEvent(int IconIdx)
    {
        if (sInterfaceData1P.isfaceIconUnlock(IconIdx))
        {
            Debug.Log("faceChange");
            soundController.instance.playButtonSE();
            PlayerPrefs.SetInt("nowFaceIcon", IconIdx);
            resetFaceIcon();
            hideFaceIconPopup();
        }
    }

    /// <summary>
    /// Shows the stored face icon, default 1, in one of three ways. Icons above 9 load a Spine
    /// skeleton from faceAnimation/face&lt;n&gt;SkeletonData and loop face&lt;n&gt;. Icons 9 and
    /// below use the Animator controller faceAnimation/faceChangeButton&lt;n&gt; when that resource
    /// loads, and otherwise a static sprite from Sprites/face_icon on the second button with
    /// faceAnimation off.
    /// </summary>
    public void resetFaceIcon()
    {
        int nowFaceIcon = PlayerPrefs.GetInt("nowFaceIcon", 1);
        if (nowFaceIcon > 9)
        {
            faceAnimation = true;
            faceChangeButton.SetActive(false);
            faceChangeButton2.SetActive(true);
            faceChangeButton_SP.gameObject.SetActive(true);
            string spinePath = "faceAnimation/face" + nowFaceIcon + "SkeletonData";
            SkeletonDataAsset skeletonData = Resources.Load(spinePath) as SkeletonDataAsset;
            faceChangeButton_SP.skeletonDataAsset = skeletonData;
            faceChangeButton_SP.skeletonDataAsset.Reset();
            faceChangeButton_SP.AnimationName = string.Empty;
            faceChangeButton_SP.loop = true;
            faceChangeButton_SP.Initialize(true);
            faceChangeButton_SP.AnimationName = "face" + nowFaceIcon;
        }
        else
        {
            string animatorPath = "faceAnimation/faceChangeButton" + nowFaceIcon;
            RuntimeAnimatorController aniCtrl = Resources.Load<RuntimeAnimatorController>(animatorPath);
            if (aniCtrl == null)
            {
                faceAnimation = false;
                faceChangeButton.SetActive(false);
                faceChangeButton2.SetActive(true);
                faceChangeButton_SP.gameObject.SetActive(false);
                string spritepath = "Sprites/face_icon/face_icon_" + nowFaceIcon;
                Sprite newFaceSprite = Resources.Load<Sprite>(spritepath);
                Image faceImage = faceChangeButton2.GetComponent<Image>();
                faceImage.sprite = newFaceSprite;
            }
            else
            {
                faceAnimation = true;
                faceChangeButton.SetActive(true);
                faceChangeButton2.SetActive(false);
                faceChangeButton_SP.gameObject.SetActive(false);
                Animator faceIconAnimator = faceChangeButton.GetComponent<Animator>();
                faceIconAnimator.runtimeAnimatorController = aniCtrl;
            }
        }
    }

    /// <summary>
    /// Copies the slider value to the scrollbar, and scrollSynchro2 copies the other way. Writing
    /// only when they differ stops the pair from setting each other again once equal.
    /// </summary>
    public void scrollSynchro1()
    {
        if (FISB.value != FISR.value)
        {
            FISB.value = FISR.value;
        }
    }

    public void scrollSynchro2()
    {
        if (FISB.value != FISR.value)
        {
            FISR.value = FISB.value;
        }
    }

    /// <summary>
    /// Starts the rewarded ad only when the game-over pop-up offered it, sets adView so
    /// adCheckAndPlay stops counting until restart clears it, and swaps btnSet1 for btnSet2.
    /// </summary>
    public void viewRewardedAd()
    {
        if (rewardedADActive)
        {
            adController.instance.ShowRewardedAd();
            adView = true;
            btnSet1.SetActive(false);
            btnSet2.SetActive(true);
        }
    }

    /// <summary>
    /// Reward after the ad: five more rotations, the game-over pop-up closed, the field cleared and
    /// refreshAll run, which can refill slots and test for game over again.
    /// </summary>
    public void showRewardedAdAfeter()
    {
        sInterfaceData1P.addRotateCount(5);
        sInterfaceData1P.hideGameoverPopup();
        sEventController.fieldClear();
        refreshAll();
    }

    /// <summary>
    /// Counts toward an ad when the score is non-zero, reports the score, then leaves through
    /// eventController.backToTitle.
    /// </summary>
    public void backToTitle()
    {
        soundController.instance.playButtonSE();
        if (sInterfaceData1P.getScore() != 0)
        {
            adCheckAndPlay(false);
        }

        googlePlay.instance.reportScore(sInterfaceData1P.getScore());

        soundController.instance.playButtonSE();
        sEventController.backToTitle();
    }

    /// <summary>
    /// Keeps a stored counter "adCount" of ended rounds. It goes up by one unless adView is set,
    /// and at 3 or more showAD runs and 0 is stored. A stored 2 becomes 3, the ad shows and 0 is
    /// saved; with adView set a stored 2 stays 2 and no ad shows. On game over the mask tap is
    /// locked for 1.5 seconds after the ad call.
    /// </summary>
    void adCheckAndPlay(bool gameoverFlag)
    {
        int adCount = PlayerPrefs.GetInt("adCount", 0);
        if (!adView)
        {
            adCount = adCount + 1;
        }

        if (adCount >= 3)
        {
            adController.instance.showAD(0, gameoverFlag);
            if (gameoverFlag)
            {
                StartCoroutine(lockAndUnlock());
            }

            adCount = 0;
        }

        PlayerPrefs.SetInt("adCount", adCount);
    }

    /// <summary>
    /// Keeps pop-ups from closing through the mask for 1.5 seconds.
    /// </summary>
    IEnumerator lockAndUnlock()
    {
        touchBlockByADS = true;
        yield return new WaitForSeconds(1.5f);
        touchBlockByADS = false;
    }

    /// <summary>
    /// Acts on the first unlock only: plays the sound, marks the icon in interfaceData1P and stores
    /// faceIconUnlock&lt;n&gt; as 1, then plays the reveal.
    /// </summary>
    public void unlockFaceIcon(int index)
    {
        if (!sInterfaceData1P.isfaceIconUnlock(index))
        {
            soundController.instance.playGetFaceIconSE();
            sInterfaceData1P.setfaceIconUnlock(index, true);
            PlayerPrefs.SetInt("faceIconUnlock" + index, 1);
            StartCoroutine(playFaceGetIcon(index));
        }
    }

    /// <summary>
    /// Same unlock without the locked check or the sound, so it replays the reveal for any index.
    /// </summary>
    public void unlockFaceIconTest(int index)
    {
        sInterfaceData1P.setfaceIconUnlock(index, true);
        PlayerPrefs.SetInt("faceIconUnlock" + index, 1);
        StartCoroutine(playFaceGetIcon(index));
    }

    /// <summary>
    /// Reveal animation in faceGetPopup: faceSet shows the new icon and faceSet2 the current
    /// nowFaceIcon. The popup and mask show for 1.3 seconds, then the mask goes, faceSet2 appears
    /// and faceSet plays, faceSet2 plays 0.3 seconds later, and 0.5 seconds after that both stop
    /// and the popup hides, 2.1 seconds in all.
    /// </summary>
    IEnumerator playFaceGetIcon(int iconIndex)
    {
        GameObject faceSet = sInterfaceData1P.faceGetPopup.transform.FindChild("faceSet").gameObject;
        faceSet.transform.position = Vector2.zero;
        faceSet.transform.localScale = new Vector3(1f, 1f, 1f);
        SpriteRenderer faceset1 = faceSet.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
        SpriteRenderer faceset2 = faceSet.transform.GetChild(1).gameObject.GetComponent<SpriteRenderer>();
        faceset1.color = new Color(255f, 255f, 255f, 255f);
        faceset2.color = new Color(255f, 255f, 255f, 255f);

        GameObject faceSet2 = sInterfaceData1P.faceGetPopup.transform.FindChild("faceSet2").gameObject;
        faceSet2.SetActive(false);
        SpriteRenderer faceicon2 = faceSet2.transform.FindChild("face_icon").gameObject.GetComponent<SpriteRenderer>();
        string spriteName = "Sprites/face_icon/face_icon_" + PlayerPrefs.GetInt("nowFaceIcon", 1);
        faceicon2.sprite = Resources.Load<Sprite>(spriteName);

        GameObject faceIcon = sInterfaceData1P.faceGetPopup.transform.FindChild("faceSet/face_icon").gameObject;
        SpriteRenderer faceIconRenderer = faceIcon.GetComponent<SpriteRenderer>();
        spriteName = "Sprites/face_icon/face_icon_" + iconIndex.ToString();
        faceIconRenderer.sprite = Resources.Load<Sprite>(spriteName);

        Animator faceSetAnimator = faceSet.GetComponent<Animator>();
        Animator faceSet2Animator = faceSet2.GetComponent<Animator>();

        sInterfaceData1P.popupMask.SetActive(true);
        sInterfaceData1P.faceGetPopup.SetActive(true);
        yield return new WaitForSeconds(1.3f);
        sInterfaceData1P.popupMask.SetActive(false);
        faceSet2.SetActive(true);
        faceSetAnimator.SetBool("play", true);
        yield return new WaitForSeconds(0.3f);
        faceSet2Animator.SetBool("play", true);

        yield return new WaitForSeconds(0.5f);
        faceSetAnimator.SetBool("play", false);
        faceSet2Animator.SetBool("play", false);
        sInterfaceData1P.faceGetPopup.SetActive(false);
    }

    /// <summary>
    /// Acts only for an animated face: the Animator face gets the getScore trigger, and the Spine
    /// face is the case where faceChangeButton is hidden.
    /// </summary>
    private void checkAndPlayFaceAnimation()
    {
        if (faceAnimation)
        {
            if (faceChangeButton.activeSelf)
            {
                Animator faceIconAnimator = faceChangeButton.GetComponent<Animator>();
                faceIconAnimator.SetTrigger("getScore");
            }
            else
            {
                int nowFaceIcon = PlayerPrefs.GetInt("nowFaceIcon", 1);
                faceChangeButton_SP.loop = false;
                faceChangeButton_SP.AnimationName = "face" + nowFaceIcon + "_1";
                // The Spine face plays its "_1" score animation once, then turnNormalFace restores
                // the looping idle after 0.8 seconds.
                Invoke("turnNormalFace", 0.8f);
            }
        }
    }

    /// <summary>
    /// Reads nowFaceIcon again, so it follows a face changed during the 0.8 second wait.
    /// </summary>
    private void turnNormalFace()
    {
        int nowFaceIcon = PlayerPrefs.GetInt("nowFaceIcon", 1);
        faceChangeButton_SP.loop = true;
        faceChangeButton_SP.AnimationName = "face" + nowFaceIcon;
    }

    /// <summary>
    /// Acts only for an animated face: under the first child of textSetP one of four texts is
    /// picked at random, the others are hidden and the set's Animator gets play.
    /// </summary>
    private void checkAndPlayTextAnimation(int addscore)
    {
        if (faceAnimation)
        {
            GameObject textSetObj = GameObject.Find("textSetP");
            if (textSetObj != null)
            {
                Transform textSet = textSetObj.transform.GetChild(0);
                if (textSet != null)
                {
                    string[] textTypes = {"text_cool", "text_good", "text_nice", "text_wow" };
                    int textTypeRnd = Random.Range(0, textTypes.Length);
                    for (int i = 0; i < textTypes.Length; i++)
                    {
                        Transform text = textSet.FindChild("texts/" + textTypes[i]);
                        text.gameObject.SetActive(i == textTypeRnd);
                    }
                    Animator textSetAnimator = textSet.gameObject.GetComponent<Animator>();
                    textSetAnimator.SetTrigger("play");
                }
            }
        }
    }

    /// <summary>
    /// Calls adController.test2 and locks pop-up closing for 1.5 seconds, as adCheckAndPlay does on
    /// game over.
    /// </summary>
    public void testADSMaskMode()
    {
        adController.instance.test2();       
        StartCoroutine(lockAndUnlock());
    }


}
