// The host: builds the scene that Unity would load for the one-player screen, runs the frame
// loop, turns typed commands into touches, keys and button presses, and prints the screen.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// The board component on the field object. screen reads fieldData, fieldCell, helpShadow and
    /// the tray slots from it.
    /// </summary>
    public eventController board;
    public interfaceData1P ui;
    public eventController1P game;
    /// <summary>
    /// Kept so that screen can find the score, best score and rotation Text children by name.
    /// </summary>
    GameObject gameCanvas;

    public static void Main(string[] args)
    {
        // IndexOf returns -1 when a flag is absent. The word after --seed is parsed as the seed;
        // without that flag, the tick count seeds the game, so each run differs.
        int seed = Array.IndexOf(args, "--seed");
        Host host = new Host(Array.IndexOf(args, "--tutorial") >= 0, Array.IndexOf(args, "--offline") >= 0,
            seed >= 0 ? int.Parse(args[seed + 1]) : Environment.TickCount);
        Console.WriteLine(host.screen());
        string line;
        // The loop ends at the end of input. Blank lines are skipped and do not reprint the
        // screen.
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "") continue;
            try
            {
                host.run(line);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                // Parse errors, unknown commands, unknown methods and missing words all land here.
                // Any other exception ends the program.
                Console.WriteLine("commands: drag SLOT X Y | rotate X Y | tap PX PY | escape | press METHOD [ARG] | wait SECONDS");
            }
            // The screen is printed after every command, including one that failed.
            Console.WriteLine(host.screen());
        }
    }

    static GameObject make(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Returns the added component, so a caller takes .gameObject when it needs the object.
    /// </summary>
    static T make<T>(string name, Transform parent = null, bool active = true) where T : Component, new()
    {
        return make(name, parent, active).AddComponent<T>();
    }

    /// <summary>Builds the scene and runs its first frame (Start).</summary>
    public Host(bool tutorial, bool offline, int seed)
    {
        Loop.Clear();
        // While loadedScene is set, screen prints only the scene name, so it is cleared here to
        // get the board view back.
        SceneManager.loadedScene = null;
        // The same --seed reproduces the same sequence of UnityEngine.Random draws.
        UnityEngine.Random.InitState(seed);
        Application.internetReachability = offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        GameObject camera = make("Main Camera");
        // The tag lets Camera.main find this camera. screenOf and the board's screen-to-world
        // conversions both go through Camera.main.
        camera.tag = "MainCamera";
        // An orthographic size of 8 gives a view 16 world units high, the same height as the popup
        // mask's collider.
        camera.AddComponent<Camera>().orthographicSize = 8f;

        GameObject field = make("gameField");
        board = field.AddComponent<eventController>();
        ui = field.AddComponent<interfaceData1P>();
        game = field.AddComponent<eventController1P>();
        game.isTutorial = tutorial;
        for (int i = 0; i < 3; i++)
        {
            board.newBlockPos[i] = make("newBlockPos" + i);
            // The slots sit at x = -3, 0 and 3 (i = 0, 1, 2), all at y = -5.5. drag starts its
            // touch at these points.
            board.newBlockPos[i].transform.position = new Vector3(-3f + 3f * i, -5.5f, 0f);
        }
        board.helpShadow = make("helpShadow", null, false);
        // showHint calls GetComponent<Animator>().SetBool on the shadow, so the shadow needs an
        // Animator.
        board.helpShadow.AddComponent<Animator>();

        gameCanvas = make("gameCanvas");
        // screen finds all three texts by exactly these names.
        game.bestScoreText = make<Text>("bestNumber", gameCanvas.transform).gameObject;
        make<Text>("rotateCountText", gameCanvas.transform);
        make<Text>("scoreNumber", gameCanvas.transform);

        Transform popupCanvas = make("popupCanvas").transform;
        ui.pausePopup = make("pausePopup", popupCanvas, false);
        ui.faceIconPopup = make("faceIconPopup", popupCanvas, false);
        // Each of the ten icons gets a "lock" child, matching the "faceIcon" + i + "/lock" path
        // that resetFaceIcon uses for i from 1 to 10.
        for (int i = 1; i <= 10; i++)
        {
            make("lock", make("faceIcon" + i, ui.faceIconPopup.transform).transform);
        }
        ui.gameoverPopup = make("gameoverPopup", popupCanvas, false);
        game.btnSet1 = make("btnSet1", ui.gameoverPopup.transform);
        game.btnSet2 = make("btnSet2", ui.gameoverPopup.transform, false);
        ui.rewardedADButton = make("rewardedADButton", ui.gameoverPopup.transform);
        ui.faceGetPopup = make("faceGetPopup", popupCanvas, false);
        GameObject faceSet = make("faceSet", ui.faceGetPopup.transform);
        faceSet.AddComponent<Animator>();
        make<SpriteRenderer>("face_back", faceSet.transform);
        make<SpriteRenderer>("face_icon", faceSet.transform);
        GameObject faceSet2 = make("faceSet2", ui.faceGetPopup.transform);
        faceSet2.AddComponent<Animator>();
        make<SpriteRenderer>("face_icon", faceSet2.transform);
        ui.popupMask = make("popupMask", popupCanvas, false);
        // The collider is 9 by 16 at z = -1, so it covers the full height of the camera's view.
        ui.popupMask.tag = "popupMask";
        ui.popupMask.transform.position = new Vector3(0f, 0f, -1f);
        ui.popupMask.AddComponent<BoxCollider2D>().size = new Vector2(9f, 16f);

        // The face button exists in three forms. screen reports the Spine one first if it is
        // active, then the Animator one, then the sprite one.
        game.faceChangeButton = make<Animator>("faceChangeButton").gameObject;
        game.faceChangeButton2 = make<Image>("faceChangeButton2").gameObject;
        game.faceChangeButton_SP = make<SkeletonAnimation>("faceChangeButton_SP");
        game.FISB = make<Scrollbar>("faceIconScrollbar");
        game.FISR = make<Slider>("faceIconSlider");

        game.fadeOutMask = make<Animator>("fadeOutMask", null, false).gameObject;
        game.tutorialMaskPopup = make("tutorialMaskPopup", null, false);
        game.tutorialStar1 = make("tutorialStar1", null, false);
        game.tutorialStar2 = make("tutorialStar2", null, false);
        game.tutorialPopup = make("tutorialPopup", null, false);
        GameObject textSet = make("textSet", game.tutorialPopup.transform);
        make("t_start_text", textSet.transform);
        make("t_end_text", textSet.transform, false);
        game.finger = make<Animator>("finger", null, false).gameObject;
        game.uiTopStar = make<Animator>("uiTopStar");
        // The four praise texts sit under textSetP/textSet/texts, and all start inactive.
        Transform texts = make("texts", make<Animator>("textSet", make("textSetP").transform).transform).transform;
        foreach (string text in new[] { "text_cool", "text_good", "text_nice", "text_wow" })
        {
            make(text, texts, false);
        }
        Loop.Frame();
    }

    public Vector2 screenOf(float x, float y)
    {
        // The implicit conversion to Vector2 drops the depth component.
        return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
    }

    public void touch(Vector2 position, TouchPhase phase, Action beforeUpdate = null)
    {
        // Each call runs exactly one frame with one touch. beforeUpdate is passed on to
        // Loop.Frame, and press uses it.
        Loop.Frame(new Touch { position = position, phase = phase }, KeyCode.None, beforeUpdate);
    }

    void wait(float seconds)
    {
        // Math.Round rounds halves to even. A time of zero or less runs no frames.
        for (int i = 0; i < Math.Round(seconds / Loop.frameTime); i++) Loop.Frame();
    }

    /// <summary>Runs one command of DESIGN.md's host commands.</summary>
    public void run(string line)
    {
        // Empty entries are dropped, so repeated spaces between words do no harm.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The invariant culture makes "1.5" parse the same way in any locale.
        Func<int, float> number = i => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w[0])
        {
            case "drag":
                // The piece sits at its slot; the finger stays 1.5 units below the piece's anchor.
                Vector3 slot = board.newBlockPos[(int)number(1)].transform.position;
                // For example, "drag 0 3 4" aims at world point (-0.5, -1). The game adds 1.5 to
                // y, giving (-0.5, 0.5), which floors to anchor cell (3, 4).
                Vector2 target = screenOf(-3.5f + number(2), 4.5f - number(3) - 1.5f);
                // The piece is grabbed at its slot, moved to the target in a second frame, and
                // released there in a third frame.
                touch(screenOf(slot.x, slot.y), TouchPhase.Began);
                touch(target, TouchPhase.Moved);
                touch(target, TouchPhase.Ended);
                break;
            case "rotate":
                // Button m of row n sits at world (-3 + 2m, 4 - 2n), so X and Y must be 2, 4 or 6.
                // For example, "rotate 2 4" presses button 1 of row 2.
                Vector2 dot = screenOf(-3f + number(1), 4f - number(2));
                touch(dot, TouchPhase.Began);
                touch(dot, TouchPhase.Ended);
                break;
            case "tap":
                // tap takes raw screen pixels, not board cells.
                touch(new Vector2(number(1), number(2)), TouchPhase.Began);
                touch(new Vector2(number(1), number(2)), TouchPhase.Ended);
                break;
            case "escape":
                // One frame with the Escape key down and no touch.
                Loop.Frame(null, KeyCode.Escape);
                break;
            case "press":
                // Only public methods are found. An unknown name throws FormatException, which
                // prints the usage line.
                MethodInfo method = typeof(eventController1P).GetMethod(w[1]) ?? throw new FormatException(line);
                ParameterInfo[] parameters = method.GetParameters();
                // Only the first parameter is filled, converted from the third word. Parameterless
                // methods get null.
                object[] arguments = parameters.Length == 0 ? null : new[] { Convert.ChangeType(w[2], parameters[0].ParameterType) };
                Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
                touch(centre, TouchPhase.Began);
                // The screen centre is touched and released, and the method is called during the
                // release frame, just as if a button there had been pressed.
                touch(centre, TouchPhase.Ended, () => method.Invoke(game, arguments));
                break;
            case "wait":
                wait(number(1));
                break;
            default:
                throw new FormatException(line);
        }
    }

    static char cellChar(int value)
    {
        // 0 prints as '.' and -2 (locked) as '#'. Values 1 to 10 print as one character each, so
        // 10 prints as 'A'.
        return value == 0 ? '.' : value == -2 ? '#' : "0123456789A"[value];
    }

    public static bool isGrey(Color c)
    {
        // Matches the locked grey (0.5, 0.5, 0.5) and excludes white.
        return c.r == c.g && c.g == c.b && c.r < 1f;
    }

    /// <summary>The screen as text: board, texts, tray, popups, face, hint and loaded scene.</summary>
    public string screen()
    {
        StringBuilder s = new StringBuilder();
        // Once a scene has loaded, nothing else is printed.
        if (SceneManager.loadedScene != null) return "scene: " + SceneManager.loadedScene;
        string text(string name) => gameCanvas.transform.Find(name).GetComponent<Text>().text;
        s.AppendLine($"score {text("scoreNumber")}   best {text("bestNumber")}   rotations {text("rotateCountText")}");

        char[,] cells = new char[8, 8];
        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                // A preview of a line that would clear is drawn half transparent.
                cells[x, y] = board.fieldCell[x, y].color.a == 0.5f ? '*' : cellChar(board.fieldData[x, y]);
            }
        }
        string tray = "";
        // Every SpriteRenderer in the scene is scanned. The board cells have the field object as
        // their parent, so the next check skips them.
        foreach (SpriteRenderer sprite in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
        {
            // Cells of the hint shadow draw as h, cells of a piece's ghost copy (no collider) as +.
            GameObject piece = sprite.transform.parent?.gameObject;
            if (piece == null || (piece != board.helpShadow && !piece.name.StartsWith("newBlock"))) continue;
            bool copy = piece.GetComponent<Collider2D>() == null;
            Vector3 p = sprite.transform.position;
            // The same mapping as getBlockPosition: for example, world (-0.5, 0.5) gives cell (3,
            // 4).
            int x = (int)Math.Floor(p.x + 4f), y = (int)Math.Floor(5f - p.y);
            // Ghost and hint cells are drawn only where they lie on the board, and they overwrite
            // the field character there.
            if (copy && x >= 0 && x < 8 && y >= 0 && y < 8) cells[x, y] = piece == board.helpShadow ? 'h' : '+';
            // Each real piece reports once, through its first child. "newBlock" is 8 characters
            // long, so character 8 is the slot and the rest is the preset; for example,
            // "newBlock210" is slot 2, preset 10.
            if (!copy && sprite.transform == piece.transform.GetChild(0))
            {
                tray += $"  slot {piece.name[8]}: preset {piece.name.Substring(9)}{(isGrey(sprite.color) ? " (locked)" : "")}";
            }
        }
        s.AppendLine("   0 1 2 3 4 5 6 7");
        for (int y = 0; y < 8; y++)
        {
            s.Append(y + " ");
            for (int x = 0; x < 8; x++) s.Append(' ').Append(cells[x, y]);
            s.AppendLine();
        }
        s.AppendLine("tray:" + (tray == "" ? " empty" : tray));

        string popups = "";
        // faceGetPopup is listed here even though isShowPopup ignores it.
        foreach (GameObject popup in new[] { ui.pausePopup, ui.faceIconPopup, ui.gameoverPopup, ui.faceGetPopup })
        {
            if (popup.activeSelf) popups += " " + popup.name;
        }
        // The ad note appears only while the game-over popup is open.
        if (ui.gameoverPopup.activeSelf && ui.rewardedADButton.activeSelf) popups += " (rewarded ad offered)";
        s.AppendLine("popups:" + (popups == "" ? " none" : popups));
        string face = game.faceChangeButton_SP.gameObject.activeSelf ? "spine " + game.faceChangeButton_SP.AnimationName
            : game.faceChangeButton.activeSelf ? "animator " + game.faceChangeButton.GetComponent<Animator>().runtimeAnimatorController.name
            : "sprite " + game.faceChangeButton2.GetComponent<Image>().sprite?.name;
        s.Append("face: " + face);
        return s.ToString();
    }
}
