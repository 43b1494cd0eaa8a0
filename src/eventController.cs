using UnityEngine;
using System.Collections;

public delegate void starRotataionAfterFunc(int rotDotPosX, int rotDotPosY);
public delegate void breakAnimationAfterFunc(ref int[] breakCheckArr);

/// <summary>
/// The 8x8 board: field values, cell colours, pieces, the hint shadow, rotate buttons and line
/// clearing. fieldData is indexed [x, y], x the column and y the row, row 0 at the top.
/// </summary>
public class eventController : MonoBehaviour
{
    public GameObject[] newBlockPos = new GameObject[3];
    public GameObject helpShadow;
    public float LD = 0.5f;
    public int layerMask = -1;
    public bool touchBlock = false;
    public int blockPresetCount = 10;

    public int[,] fieldData = new int[8, 8];
    public SpriteRenderer[,] fieldCell = new SpriteRenderer[8, 8];

    // Rotate buttons by [m - 1, n - 1]; inactive ones cannot be found by name, so they are kept.
    private GameObject[,] rotateButtons = new GameObject[3, 3];

    // The (i, j) offsets of each preset's cells, in pairs.
    private static readonly int[][] presetCells =
    {
        new int[] { 1, 1 },
        new int[] { 1, 1, 2, 1 },
        new int[] { 1, 0, 1, 1, 1, 2 },
        new int[] { 0, 1, 1, 1, 2, 1 },
        new int[] { 1, 1, 2, 1, 1, 2, 2, 2 },
        new int[] { 0, 1, 1, 1, 2, 1, 1, 2 },
        new int[] { 0, 1, 1, 1, 2, 1, 3, 1 },
        new int[] { 1, 0, 1, 1, 1, 2, 1, 3 },
        new int[] { 1, 0, 0, 1, 1, 1, 2, 1, 1, 2 },
        new int[] { 0, 0, 1, 0, 2, 0, 0, 1, 1, 1, 2, 1, 0, 2, 1, 2, 2, 2 }
    };

    private static readonly Color emptyColor = new Color(1f, 1f, 1f, 0.1f);
    private static readonly Color blockedColor = new Color(0.5f, 0.5f, 0.5f);

    public struct positionCheckValue
    {
        public bool PositionVerification;
        public int blockIdx;
        public int posx;
        public int posy;
        public int blockType;
        public bool[,] blockShape;
    }

    /// <summary>
    /// Makes the 64 board cells and the 3x3 rotate buttons. Button m of row n sits at the dot
    /// (2m, 2n).
    /// </summary>
    public void gameReady(int playerCount)
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                GameObject cell = new GameObject("cell" + x + y);
                cell.transform.parent = transform;
                cell.transform.position = new Vector3(-3.5f + x, 4.5f - y, 0f);
                fieldCell[x, y] = cell.AddComponent<SpriteRenderer>();
            }
        }

        for (int n = 1; n <= 3; n++)
        {
            GameObject row = new GameObject("RTDotRow" + n);
            row.transform.parent = transform;
            row.transform.position = new Vector3(-3f, 4f - 2 * n, 0f);
            for (int m = 1; m <= 3; m++)
            {
                GameObject button = new GameObject("rotateButton" + m);
                button.tag = "rotateButton";
                button.transform.parent = row.transform;
                button.transform.position = new Vector3(-3f + 2 * m, 4f - 2 * n, 0f);
                BoxCollider2D box = button.AddComponent<BoxCollider2D>();
                box.size = new Vector2(0.5f, 0.5f);
                rotateButtons[m - 1, n - 1] = button;
            }
        }

        refreshField();
    }

    public void gameStart()
    {
        fieldClear();
        hideHint();
    }

    public void fieldClear()
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                fieldData[x, y] = 0;
            }
        }
    }

    public void setFieldData(int x, int y, int value)
    {
        fieldData[x, y] = value;
    }

    /// <summary>
    /// Fills the 4x4 grid of a preset; shape[i, j] is column offset i and row offset j.
    /// </summary>
    public void getBlockData(ref bool[,] shape, int preset)
    {
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                shape[i, j] = false;
            }
        }

        int[] cells = presetCells[preset];
        for (int k = 0; k < cells.Length; k += 2)
        {
            shape[cells[k], cells[k + 1]] = true;
        }
    }

    /// <summary>
    /// True when every cell the piece covers at anchor (pos[0], pos[1]) is on the board and empty.
    /// </summary>
    public bool isVerification(ref bool[,] shape, ref int[] pos)
    {
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (shape[i, j])
                {
                    int x = pos[0] - 1 + i;
                    int y = pos[1] - 1 + j;
                    if (x < 0 || x > 7 || y < 0 || y > 7 || fieldData[x, y] != 0)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Makes a piece named "newBlock" + slot + preset whose origin is its anchor cell. The real
    /// piece gets the presetBlock tag and a collider over its cells; the ghost copy gets neither.
    /// </summary>
    public GameObject makeBlock(Vector3 pos, int preset, int slot, bool isCopy)
    {
        GameObject block = new GameObject("newBlock" + slot + preset);
        block.transform.position = pos;
        makeBlockCells(block, preset, isCopy);

        if (!isCopy)
        {
            block.tag = "presetBlock";
            // The anchor is always a cell, so the box starts from it.
            float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f;
            for (int k = 0; k < block.transform.childCount; k++)
            {
                Vector3 p = block.transform.GetChild(k).localPosition;
                minX = System.Math.Min(minX, p.x);
                maxX = System.Math.Max(maxX, p.x);
                minY = System.Math.Min(minY, p.y);
                maxY = System.Math.Max(maxY, p.y);
            }
            BoxCollider2D box = block.AddComponent<BoxCollider2D>();
            box.size = new Vector2(maxX - minX + 1f, maxY - minY + 1f);
            box.offset = new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f);
        }
        return block;
    }

    /// <summary>
    /// Gives the object one coloured child cell per cell of the preset, placed from the anchor.
    /// </summary>
    private void makeBlockCells(GameObject block, int preset, bool isCopy)
    {
        bool[,] shape = new bool[4, 4];
        getBlockData(ref shape, preset);
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (shape[i, j])
                {
                    GameObject child = new GameObject("block" + i + j);
                    child.transform.parent = block.transform;
                    child.transform.localPosition = new Vector3(i - 1, -(j - 1), 0f);
                    child.AddComponent<SpriteRenderer>();
                    setBlockColor(child, preset, isCopy);
                }
            }
        }
    }

    /// <summary>
    /// Colours one piece cell: -2 is grey (locked), otherwise the palette colour; a copy is
    /// half transparent.
    /// </summary>
    public void setBlockColor(GameObject cell, int colorIndex, bool isCopy)
    {
        Color c = colorIndex == -2 ? blockedColor : eventController1P.getColorToIndex(colorIndex);
        if (isCopy)
        {
            c.a = 0.5f;
        }
        cell.GetComponent<SpriteRenderer>().color = c;
    }

    /// <summary>
    /// Colours every board cell from its value, which also drops any line preview.
    /// </summary>
    public void refreshField()
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                int v = fieldData[x, y];
                if (v == 0)
                {
                    fieldCell[x, y].color = emptyColor;
                }
                else if (v == -2)
                {
                    fieldCell[x, y].color = blockedColor;
                }
                else
                {
                    fieldCell[x, y].color = eventController1P.getColorToIndex(v - 1);
                }
            }
        }
    }

    public Vector3 getTouchworldPosition(Vector3 screenPosition)
    {
        Vector3 world = Camera.main.ScreenToWorldPoint(screenPosition);
        world.z = 0f;
        return world;
    }

    /// <summary>
    /// The screen point 1.5 world units above the given one, so a dragged piece sits above the
    /// finger.
    /// </summary>
    public Vector3 addYPosition(GameObject obj, Vector3 screenPosition, bool isAdd)
    {
        Vector3 world = getTouchworldPosition(screenPosition);
        world.y += 1.5f;
        return Camera.main.WorldToScreenPoint(world);
    }

    /// <summary>
    /// The anchor cell under a screen point; it may be off the board.
    /// </summary>
    public void getBlockPosition(ref int[] pos, Vector3 screenPosition, int preset)
    {
        Vector3 world = getTouchworldPosition(screenPosition);
        pos[0] = (int)System.Math.Floor(world.x + 4f);
        pos[1] = (int)System.Math.Floor(5f - world.y);
    }

    public Vector3 getBlockPositionVector(ref int[] pos, int preset)
    {
        return new Vector3(-3.5f + pos[0], 4.5f - pos[1], 0f);
    }

    /// <summary>
    /// Reads slot and preset from the piece's name and checks whether it fits at the anchor cell
    /// under the screen point.
    /// </summary>
    public positionCheckValue isPositionVerification(GameObject piece, Vector3 screenPosition, bool isAdd)
    {
        positionCheckValue value = new positionCheckValue();
        value.blockIdx = int.Parse(piece.name.Substring("newBlock".Length, 1));
        value.blockType = int.Parse(piece.name.Substring("newBlock0".Length));

        int[] pos = new int[2];
        getBlockPosition(ref pos, screenPosition, value.blockType);
        value.posx = pos[0];
        value.posy = pos[1];

        bool[,] shape = new bool[4, 4];
        getBlockData(ref shape, value.blockType);
        value.blockShape = shape;
        value.PositionVerification = isVerification(ref shape, ref pos);
        return value;
    }

    /// <summary>
    /// Colours the rows and columns that would become full if the piece were placed at
    /// (posx, posy), in the piece colour at half alpha. fieldData is not changed.
    /// </summary>
    public void previewBreakLine(int posx, int posy, int preset)
    {
        int[,] test = (int[,])fieldData.Clone();
        bool[,] shape = new bool[4, 4];
        getBlockData(ref shape, preset);
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (shape[i, j])
                {
                    test[posx - 1 + i, posy - 1 + j] = preset + 1;
                }
            }
        }

        bool[] fullRow = new bool[8];
        bool[] fullColumn = new bool[8];
        findFullLines(test, fullRow, fullColumn);

        Color c = eventController1P.getColorToIndex(preset);
        c.a = 0.5f;
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (fullColumn[x] || fullRow[y])
                {
                    fieldCell[x, y].color = c;
                }
            }
        }
    }

    /// <summary>
    /// Marks each row and column whose 8 values are all above 0.
    /// </summary>
    private void findFullLines(int[,] data, bool[] fullRow, bool[] fullColumn)
    {
        for (int k = 0; k < 8; k++)
        {
            fullRow[k] = true;
            fullColumn[k] = true;
            for (int l = 0; l < 8; l++)
            {
                if (data[l, k] <= 0)
                {
                    fullRow[k] = false;
                }
                if (data[k, l] <= 0)
                {
                    fullColumn[k] = false;
                }
            }
        }
    }

    /// <summary>
    /// Moves the hint shadow to cell (x, y) and rebuilds it in the shape of the preset.
    /// </summary>
    public void showHint(bool show, int x, int y, int preset, bool blink = true)
    {
        int[] pos = { x, y };
        helpShadow.transform.position = getBlockPositionVector(ref pos, preset);

        for (int k = helpShadow.transform.childCount - 1; k >= 0; k--)
        {
            Destroy(helpShadow.transform.GetChild(k).gameObject);
        }

        makeBlockCells(helpShadow, preset, true);

        helpShadow.SetActive(show);
        helpShadow.GetComponent<Animator>().SetBool("blink", blink);
    }

    public void hideHint()
    {
        helpShadow.SetActive(false);
    }

    public void removePlayBlock(GameObject piece, GameObject copy)
    {
        Destroy(piece);
        Destroy(copy);
    }

    public void rotateStarAllOff()
    {
        foreach (GameObject button in rotateButtons)
        {
            button.SetActive(false);
        }
    }

    public void rotateAbleAction(bool on, int m, int n)
    {
        rotateButtons[m - 1, n - 1].SetActive(on);
    }

    /// <summary>
    /// A rotate button is on when its four cells are not all equal.
    /// </summary>
    public void rotateStarCheck()
    {
        for (int m = 1; m <= 3; m++)
        {
            for (int n = 1; n <= 3; n++)
            {
                int dx = 2 * m;
                int dy = 2 * n;
                int v = fieldData[dx, dy];
                bool allSame = fieldData[dx + 1, dy] == v && fieldData[dx, dy + 1] == v && fieldData[dx + 1, dy + 1] == v;
                rotateAbleAction(!allSame, m, n);
            }
        }
    }

    /// <summary>
    /// Turns the 2x2 cells at the button's dot: (dx+1, dy) -> (dx, dy) -> (dx, dy+1) ->
    /// (dx+1, dy+1) -> (dx+1, dy), then calls after.
    /// </summary>
    public void blockRotateAction(Collider2D button, starRotataionAfterFunc after)
    {
        int dx = 2 * int.Parse(button.name.Substring("rotateButton".Length));
        int dy = 2 * int.Parse(button.transform.parent.name.Substring("RTDotRow".Length));

        int topLeft = fieldData[dx, dy];
        fieldData[dx, dy] = fieldData[dx + 1, dy];
        fieldData[dx + 1, dy] = fieldData[dx + 1, dy + 1];
        fieldData[dx + 1, dy + 1] = fieldData[dx, dy + 1];
        fieldData[dx, dy + 1] = topLeft;

        after(dx, dy);
    }

    /// <summary>
    /// Clears every full row and column at once. result[0] is the cells cleared (a crossing cell
    /// once), result[1] the lines cleared. after runs after a short break animation, or at once
    /// when nothing clears.
    /// </summary>
    public void breakCheck(ref int[] result, int posx, int posy, bool byRotation, GameObject obj, breakAnimationAfterFunc after, int blockScore = 0)
    {
        bool[] fullRow = new bool[8];
        bool[] fullColumn = new bool[8];
        findFullLines(fieldData, fullRow, fullColumn);

        int lines = 0;
        for (int k = 0; k < 8; k++)
        {
            if (fullRow[k]) lines++;
            if (fullColumn[k]) lines++;
        }

        bool[,] cleared = new bool[8, 8];
        int cells = 0;
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (fullColumn[x] || fullRow[y])
                {
                    fieldData[x, y] = 0;
                    cleared[x, y] = true;
                    cells++;
                }
            }
        }

        result[0] = cells;
        result[1] = lines;

        if (lines > 0)
        {
            int[] arr = (int[])result.Clone();
            refreshField();
            StartCoroutine(breakAnimation(cleared, arr, after));
        }
        else
        {
            after(ref result);
        }
    }

    private IEnumerator breakAnimation(bool[,] cleared, int[] arr, breakAnimationAfterFunc after)
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (cleared[x, y])
                {
                    fieldCell[x, y].color = Color.white;
                }
            }
        }

        yield return new WaitForSeconds(0.3f);

        refreshField();
        after(ref arr);
    }

    public void backToTitle()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("title");
    }
}
