/*
 * Runs a falling-block game on a 10-column grid, in which a snake steered through DirPress input
 * turns into a block piece. Awake builds the 190-cell grid and loads sprites and clips, then
 * SnakeBorn places a new snake in the row just above the grid and drops a score bean. Each frame,
 * Update either steps the snake (SnakeMove) or, once the snake has become a block, moves and drops
 * it (BlockMove, BlockDown); hitting a block or eating a bean triggers that switch. When the piece
 * lands, BlockFillGrids records its cells, and the LinePop coroutine clears full rows, shifts the
 * blocks above down, adds score and spawns the next snake. The grids array is the shared board
 * state: each cell holds the Transform of whatever occupies it, and most checks tell beans from
 * settled blocks by the Bean or Block tag rather than by null alone.
 */
using DG.Tweening; 
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnakeManager : MonoBehaviour
{
    /// <summary>
    /// Null means no step: MovePos returns a zero offset for it and changes no index, and BlockMove
    /// sets it to cancel a move that a wall or a neighbouring block forbids.
    /// </summary>
    public enum Dir
    {
        Null,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// One board cell: pos is its local position, and filledInventory is the occupying Transform,
    /// or null when the cell is empty.
    /// </summary>
    public struct Grid
    {
        public Vector2 pos;
        public Transform filledInventory;
    }

    /// <summary>
    /// Pairs a spawned bean with its grid index, so EatBeans can find the entry for the cell the
    /// head has entered.
    /// </summary>
    struct Beans
    {
        public Transform bean;
        public int indexInGrids;
    }

    #region 参数
    /// <summary>
    /// Set in Awake to the newest instance, giving static access to this manager.
    /// </summary>
    public static SnakeManager instance;

    /// <summary>
    /// Set by Death and cleared in Start; while it is true Update returns at once, so neither the
    /// snake nor the block moves.
    /// </summary>
    public bool pause;
    /// <summary>
    /// True from the moment a piece lands in BlockFillGrids until LinePop has finished and a new
    /// snake is born; Update, BlockMove and BlockFillGrids all return early while it is set, so no
    /// piece moves during row clearing.
    /// </summary>
    private bool fillingGrids;

    private UI ui;
    private Transform deathFace;

    /// <summary>
    /// False while the snake is being steered; SnakeSwitchBlock sets it when the snake turns into a
    /// block, and SnakeBorn clears it for each new snake.
    /// </summary>
    public bool switchBlock;
    /// <summary>
    /// Update runs block movement only while both switchBlock and this flag are true; SnakeBorn
    /// resets it to false for each new snake.
    /// </summary>
    public bool blockMove;

    private const string tag_Block = "Block";
    private const string tag_Bean = "Bean";

    /// <summary>
    /// Direction of the last step actually taken; SnakeMove falls back to it when there is no
    /// input, and SnakeMoveToBoundary uses it to decide how the head turns at a wall.
    /// </summary>
    private Dir lastDir;
    public List<Body> bodyList = new List<Body>();
    private List<Beans> beans = new List<Beans>();

    /// <summary>
    /// Direction of the pending step; input, SnakeMoveToBoundary and BlockMove's wall checks can
    /// all overwrite it before the step is made.
    /// </summary>
    private Dir curDir;

    /// <summary>
    /// Tolerance for comparing float positions against the boundaries, since positions built from
    /// repeated 0.8 steps do not land exactly on them.
    /// </summary>
    private const float error = 0.01f;
    private const float gridSize = 0.8f;
    private const int gridRow = 20;
    private const int gridColumn = 10;
    /// <summary>
    /// gridRow is 20, but only 19 rows are stored: 20 * 10 - 10 = 190 cells, with index = row * 10
    /// + column and row 0 at the bottom. Index 190 (row 19, column 0, at (-3.2, 7.2)) is where a
    /// new snake starts, one row above the array.
    /// </summary>
    public Grid[] grids = new Grid[gridRow * gridColumn - gridColumn];

    /// <summary>
    /// Centres of the outer cells: right is column 9 (-3.2 + 9 * 0.8 = 4), left is column 0, down
    /// is row 0, and up is row 19 (-8 + 19 * 0.8 = 7.2), the spawn row above the stored grid.
    /// </summary>
    private const float boundaryRight = 4f;
    private const float boundaryUp = 7.2f;
    private const float boundaryLeft = -3.2f;
    private const float boundaryDown = -8f;
    /// <summary>
    /// One-cell offsets for each direction; MovePos pairs each one with the matching index change,
    /// ±10 for vertical steps and ±1 for horizontal ones.
    /// </summary>
    private Vector2 upMove = new Vector2(0, gridSize);
    private Vector2 downMove = new Vector2(0, -gridSize);
    private Vector2 leftMove = new Vector2(-gridSize, 0);
    private Vector2 rightMove = new Vector2(gridSize, 0);

    /// <summary>
    /// Step interval bounds in seconds: GetCurMoveTime starts at 0.5 and subtracts 0.05 for each
    /// score tier passed, down to the 0.1 floor.
    /// </summary>
    private const float moveTimeMax = 0.5f;
    public const float moveTimeMin = 0.1f;
    private const float moveTimeGap = 0.05f;
    /// <summary>
    /// Seconds that must build up in moveTimer before the next snake or block step; a value of 0
    /// makes a pressed move happen on the same call.
    /// </summary>
    public float curMoveTime;
    private float moveTimer;

    /// <summary>
    /// Cumulative thresholds on a 0 to 99 roll that pick the snake length in SnakeBorn: 10% one
    /// body, 20% two, 30% three and 40% four.
    /// </summary>
    private int[] probs = new int[] { 10, 30, 60, 100 };
    public Vector2 bornPos;
    private Object bodyObj;
    private Object scoreBeanObj;
    /// <summary>
    /// Skins and Blocks are read as 4 groups of 7 sprites; SelectSnakeType decides how many groups
    /// a new snake may draw from.
    /// </summary>
    private Sprite[] Skins;
    private Sprite[] Blocks;

    /// <summary>
    /// Sprite swapped onto every settled block and every body of the current piece when Death runs.
    /// </summary>
    private Sprite deathBlock;

    public Sprite[] eyeSprites;
    public Sprite[] mouthSprites;

    /// <summary>
    /// Template for the row-clear effect and the first member of the lineEffects pool;
    /// LineEffectPlay clones it when the pool is empty.
    /// </summary>
    private Transform lineEffect;
    private List<Transform> lineEffects = new List<Transform>();

    /// <summary>
    /// Clips keyed by asset name; the hit, eatBean, blockHit and linePop keys are read with the
    /// indexer, which throws if no clip of that name was loaded.
    /// </summary>
    private Dictionary<string, AudioClip> clipDict = new Dictionary<string, AudioClip>();
    private AudioSource _audio;
    #endregion

    private void Awake()
    {
        Application.targetFrameRate = 60;
        instance = this;
        bodyObj = Resources.Load("Prefab/body", typeof(Object));
        scoreBeanObj = Resources.Load("Prefab/scoreBean", typeof(Object));

        // count is an sbyte, and each array has 28 slots. A folder with more than 28 sprites would
        // overrun the array.
        sbyte count = 0;
        Skins = new Sprite[28];
        Blocks = new Sprite[28];
        // Sprites are stored in the order LoadAll returns them, so which group a sprite falls into
        // depends on that order.
        Object[] skinRes = Resources.LoadAll("Texture/Skin", typeof(Sprite));
        foreach (Object item in skinRes)
        {
            Skins[count] = (Sprite)item;
            count++;
        }

        count = 0;
        Object[] blockRes = Resources.LoadAll("Texture/Block", typeof(Sprite));
        foreach (Object item in blockRes)
        {
            Blocks[count] = (Sprite)item;
            count++;
        }

        // Eye and mouth sprites are loaded by numbered file name, eye_0 to eye_11 and mouth_0 to
        // mouth_7; a file that cannot be loaded leaves null in its slot.
        eyeSprites = new Sprite[12];
        for (sbyte i = 0; i < eyeSprites.Length; i++)
        {
            eyeSprites[i] = Resources.Load("Texture/Eye/eye_" + i, typeof(Sprite)) as Sprite;
        }
        mouthSprites = new Sprite[8];
        for (sbyte i = 0; i < mouthSprites.Length; i++)
        {
            mouthSprites[i] = Resources.Load("Texture/Mouth/mouth_" + i, typeof(Sprite)) as Sprite;
        }

        deathBlock = Resources.Load("Texture/灰色砖块", typeof(Sprite)) as Sprite;

        // Needs a Canvas carrying a UI component in the scene; SelectSnakeType and GetCurMoveTime
        // read the score through ui, so it must be set before Start calls SnakeBorn.
        ui = FindObjectOfType<Canvas>().GetComponent<UI>();
        deathFace = ui.transform.Find("deathFace");

        bornPos = new Vector2(boundaryLeft, boundaryUp);
        // Fills rows 0 to 18 from the bottom up, ten cells each; for example, index 23 is row 2,
        // column 3, at (-3.2 + 2.4, -8 + 1.6) = (-0.8, -6.4).
        int gridIndex = 0;
        for (sbyte i = 0; i < gridRow - 1; i++)
            for (sbyte j = 0; j < gridColumn; j++)
            {
                grids[gridIndex].pos = new Vector2(boundaryLeft + gridSize * j, boundaryDown + gridSize * i);
                grids[gridIndex].filledInventory = null;
                gridIndex++;
            }

        // The scene template itself is the first effect in the pool.
        lineEffect = transform.Find("lineEffect");
        lineEffects.Add(lineEffect);

        _audio = Camera.main.gameObject.GetComponent<AudioSource>(); 
        Object[] clips = Resources.LoadAll("Music", typeof(AudioClip));
        // Dictionary.Add throws on a duplicate key, so two clips with the same name in the folder
        // stop Awake at this point.
        foreach (AudioClip item in clips)
        {
            clipDict.Add(item.name, item);
        }
    }

    /// <summary>
    /// Runs after Awake, so the grid, sprites and ui are ready when the first snake is born.
    /// </summary>
    private void Start()
    {
        pause = false;
        SnakeBorn();
    }

    #region 蛇的出生
    /// <summary>
    /// Resets the per-piece state and builds a snake of 1 to 4 bodies, all stacked at bornPos with
    /// IndexInGrids 190, the first index past the array. SnakeMove and EatBeans skip grid lookups
    /// past the array, while BlockFillGrids treats such a body as having landed off the board and
    /// calls Death. It ends by placing one score bean, which ends the game if no cell qualifies.
    /// </summary>
    private void SnakeBorn()
    {
        switchBlock = false;
        blockMove = false;

        lastDir = curDir = Dir.Right;
        // The snake step interval and the block fall interval both start from the current score
        // tier.
        curMoveTime = curDownTime = GetCurMoveTime();
        moveTimer = downTimer = 0f;
        // Only the list is cleared; the previous piece's bodies stay in the scene as settled
        // blocks referenced from grids.
        bodyList.Clear();

        // Example: a roll of 25 fails the < 10 test and passes the < 30 test, giving two bodies.
        int rand = Random.Range(0, 100);
        int bodyCount;
        if (rand < probs[0])
        {
            bodyCount = 1;
        }
        else if (rand < probs[1])
        {
            bodyCount = 2;
        }
        else if (rand < probs[2])
        {
            bodyCount = 3;
        }
        else
        {
            bodyCount = 4;
        }

        // Groups 1 to 4 give 7, 14, 21 or 28 usable sprites; Random.Range with ints excludes the
        // upper bound, so group 1 picks from indices 0 to 6.
        int len = SelectSnakeType() * 7;

        // Skin and block sprites are rolled separately, so a snake's block sprite index need not
        // match its skin index.
        Sprite skinGroup = Skins[Random.Range(0, len)];
        Sprite blockGroup = Blocks[Random.Range(0, len)];

        for (sbyte i = 0; i < bodyCount; i++)
        {
            Transform _body = (Instantiate(bodyObj, transform) as GameObject).transform;
            _body.localPosition = bornPos;

            Body b = _body.GetComponent<Body>();
            b.BodyIndex = i;
            b.SkinSprite = skinGroup;
            b.BlockSprite = blockGroup;
            b.IndexInGrids = b.moveBeforeIndexInGrids = grids.Length;

            bodyList.Add(b);
        }

        FillScoreBeans();
    }

    /// <summary>
    /// Maps the score to a sprite group using the UI thresholds spdScore_0, spdScore_2 and
    /// spdScore_4: a score below the first gives 1, and a score at or above the last gives 4.
    /// </summary>
    public int SelectSnakeType()
    {
        int group = 1;
        if (ui.Score < UI.spdScore_0)
            group = 1;
        else if (ui.Score < UI.spdScore_2)
            group = 2;
        else if (ui.Score < UI.spdScore_4)
            group = 3;
        else
            group = 4;

        return group;
    }
    #endregion

    /// <summary>
    /// Only one mode runs per frame: the snake steps while switchBlock is false; otherwise block
    /// movement runs only when blockMove is also true. BlockMove runs before BlockDown, so if
    /// BlockMove lands the piece it sets fillingGrids, and a landing call from BlockDown in the
    /// same frame returns at once.
    /// </summary>
    private void Update()
    {
        if (pause || fillingGrids) return;

        if (!switchBlock)
        {
            SnakeMove();
        }
        else if (blockMove)
        {
            BlockMove();
            BlockDown();
        }
    }

    #region 生成分数豆
    /// <summary>
    /// Places one bean in a random cell that is empty and has no Block anywhere above it in its
    /// column, so no settled block covers the bean. If no cell qualifies, it calls Death instead.
    /// </summary>
    private void FillScoreBeans()
    {
        List<int> emptyGridsList = new List<int>();
        List<int> removeList = new List<int>();
        // Starts with every index from 0 to 189; because nothing is removed until after the scan,
        // emptyGridsList[j] equals j inside it.
        for (int i = 0; i < grids.Length; i++)
        {
            emptyGridsList.Add(i);
        }

        for (int i = 0; i < emptyGridsList.Count; i++)
        {
            if (grids[emptyGridsList[i]].filledInventory != null)
            {
                removeList.Add(emptyGridsList[i]);
            }
            else
            {
                // j starts one row above i and steps by whole rows up to the top grid row.
                for (int j = i + gridColumn; j < grids.Length; j += gridColumn)
                {
                    // Example: an empty cell 5 with a Block at 45 (row 4, same column) is
                    // rejected, while a Bean above it does not count.
                    if (grids[emptyGridsList[j]].filledInventory != null && grids[emptyGridsList[j]].filledInventory.CompareTag(tag_Block))
                    {
                        removeList.Add(emptyGridsList[i]);
                        break;
                    }
                }
            }
        }
        for (int i = 0; i < removeList.Count; i++)
        {
            // Removal is by value, which matches the intended entries because each index appears
            // at most once in each list.
            emptyGridsList.Remove(removeList[i]);
        }

        if (emptyGridsList.Count == 0)
        {
            print("No Empty Grid... GameOver");
            Death();
        }
        else
        {
            Transform _scoreBeanTransform = (Instantiate(scoreBeanObj, transform) as GameObject).transform;
            int _index = emptyGridsList[Random.Range(0, emptyGridsList.Count)];
            _scoreBeanTransform.localPosition = grids[_index].pos;
            // Storing the bean's Transform in the cell makes later checks see the cell as taken by
            // a Bean.
            grids[_index].filledInventory = _scoreBeanTransform;

            Beans data = new Beans();
            data.bean = _scoreBeanTransform;
            data.indexInGrids = _index;
            beans.Add(data);
        }
    }
    #endregion

    #region 检测蛇方向是否有砖块
    /// <summary>
    /// Returns true if any body has a Block at its own index plus dir; BlockMove passes +1 for the
    /// right neighbour and -1 for the left. Indices outside 0 to 189 are skipped.
    /// </summary>
    private bool SideTouchBlock(sbyte dir)
    {
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            int indexInGrids = bodyList[i].IndexInGrids + dir;
            if (indexInGrids >= 0 && indexInGrids < grids.Length && grids[indexInGrids].filledInventory != null && grids[indexInGrids].filledInventory.CompareTag(tag_Block))
                return true;
        }
        return false;
    }
    #endregion

    #region 速度控制
    /// <summary>
    /// Returns the step interval for the current score tier: 0.5 s below spdScore_0, and 0.05 s
    /// less for each later threshold passed, so a score between spdScore_1 and spdScore_2 gives 0.4
    /// s. The tier just below spdScore_7 gives 0.15 s, and a score at or above spdScore_7 gives the
    /// 0.1 s floor.
    /// </summary>
    public float GetCurMoveTime()
    {
        if (ui.Score < UI.spdScore_0)
            return moveTimeMax;
        if (ui.Score < UI.spdScore_1)
            return (moveTimeMax - 1f * moveTimeGap);
        if (ui.Score < UI.spdScore_2)
            return (moveTimeMax - 2f * moveTimeGap);
        if (ui.Score < UI.spdScore_3)
            return (moveTimeMax - 3f * moveTimeGap);
        if (ui.Score < UI.spdScore_4)
            return (moveTimeMax - 4f * moveTimeGap);
        if (ui.Score < UI.spdScore_5)
            return (moveTimeMax - 5f * moveTimeGap);
        if (ui.Score < UI.spdScore_6)
            return (moveTimeMax - 6f * moveTimeGap);
        if (ui.Score < UI.spdScore_7)
            return (moveTimeMax - 7f * moveTimeGap);
        return moveTimeMin;
    }
    #endregion

    #region 蛇死亡逻辑
    /// <summary>
    /// Freezes play through pause, swaps every settled Block cell and each body of the current
    /// piece to the death sprite, then shows the death face one second later. fillingGrids is left
    /// as it is.
    /// </summary>
    private void Death()
    {
        pause = true;
        for (int i = 0; i < grids.Length; i++)
        {
            if (grids[i].filledInventory != null && grids[i].filledInventory.CompareTag(tag_Block))
            {
                grids[i].filledInventory.GetComponent<SpriteRenderer>().sprite = deathBlock;
            }
        }
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            bodyList[i].BlockSprite = deathBlock;
        }
        StartCoroutine(OpenDeathFace());
    }

    /// <summary>
    /// Waits one second of scaled time before activating the death face.
    /// </summary>
    private IEnumerator OpenDeathFace()
    {
        yield return new WaitForSeconds(1f);
        deathFace.gameObject.SetActive(true);
    }
    #endregion

    #region 蛇移动
    /// <summary>
    /// Returns the local offset for one step in dir and, as a side effect, moves the matching
    /// body's IndexInGrids by the same step: ±10 for Up or Down, ±1 for Left or Right. With snake
    /// true only the head (index 0) is updated and bodyIndex is ignored; Dir.Null returns a zero
    /// vector and changes nothing. The caller must apply the offset, because this method moves no
    /// Transform.
    /// </summary>
    public Vector3 MovePos(Dir dir, sbyte bodyIndex, bool snake)
    {
        Vector2 offset = Vector2.zero;

        switch (dir)
        {
            case Dir.Up:
                offset = upMove;
                if (snake)
                {
                    bodyList[0].IndexInGrids += gridColumn;
                }
                else
                {
                    bodyList[bodyIndex].IndexInGrids += gridColumn;
                }
                break;
            case Dir.Down:
                offset = downMove;
                if (snake)
                {
                    bodyList[0].IndexInGrids -= gridColumn;
                }
                else
                {
                    bodyList[bodyIndex].IndexInGrids -= gridColumn;
                }
                break;
            case Dir.Left:
                offset = leftMove;
                if (snake)
                {
                    bodyList[0].IndexInGrids--;
                }
                else
                {
                    bodyList[bodyIndex].IndexInGrids--;
                }
                break;
            case Dir.Right:
                offset = rightMove;
                if (snake)
                {
                    bodyList[0].IndexInGrids++;
                }
                else
                {
                    bodyList[bodyIndex].IndexInGrids++;
                }
                break;
        }
        return offset;
    }

    /// <summary>
    /// Rewrites curDir when the head sits on an edge cell or the request reverses lastDir, and
    /// returns true if it changed it. Positions are read from the head's localPosition, within
    /// ±error of a boundary. Example: moving Right along the top row (y 7.2), an Up press becomes
    /// Right; when the head reaches x 4 on that row, Right becomes Down.
    /// </summary>
    private bool SnakeMoveToBoundary()
    {
        if (lastDir == Dir.Right)
        {
            // On the right wall: Down or Right at the bottom corner become Up; Right above the
            // bottom, any Left, and Up at the top corner become Down.
            if (bodyList[0].transform.localPosition.x > boundaryRight - error && bodyList[0].transform.localPosition.x < boundaryRight + error)
            {
                if (curDir == Dir.Down && bodyList[0].transform.localPosition.y > boundaryDown - error && bodyList[0].transform.localPosition.y < boundaryDown + error
                    || curDir == Dir.Right && bodyList[0].transform.localPosition.y > boundaryDown - error && bodyList[0].transform.localPosition.y < boundaryDown + error)
                {
                    curDir = Dir.Up;
                    return true;
                }
                else if (curDir == Dir.Right && bodyList[0].transform.localPosition.y > boundaryDown - error
                || curDir == Dir.Left
                || curDir == Dir.Up && bodyList[0].transform.localPosition.y > boundaryUp - error && bodyList[0].transform.localPosition.y < boundaryUp + error)
                {
                    curDir = Dir.Down;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.y > boundaryUp - error && bodyList[0].transform.localPosition.y < boundaryUp + error)
            {
                if (curDir == Dir.Up)
                {
                    curDir = Dir.Right;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.y > boundaryDown - error && bodyList[0].transform.localPosition.y < boundaryDown + error)
            {
                if (curDir == Dir.Down)
                {
                    curDir = Dir.Right;
                    return true;
                }
            }
            // A plain reversal that no wall rule handled, such as Left after Right in open space,
            // is turned back into lastDir; the three branches below do the same for the other
            // directions.
            if (curDir == Dir.Left)
            {
                curDir = Dir.Right;
                return true;
            }
        }
        else if (lastDir == Dir.Left)
        {
            // On the left wall: Left below the top, any Right, and Down at the bottom corner
            // become Up; Up or Left at the top corner become Down.
            if (bodyList[0].transform.localPosition.x > boundaryLeft - error && bodyList[0].transform.localPosition.x < boundaryLeft + error)
            {
                if (curDir == Dir.Left && bodyList[0].transform.localPosition.y < boundaryUp - error
                || curDir == Dir.Right || curDir == Dir.Down && bodyList[0].transform.localPosition.y > boundaryDown - error && bodyList[0].transform.localPosition.y < boundaryDown + error)
                {
                    curDir = Dir.Up;
                    return true;
                }
                else if (curDir == Dir.Up && bodyList[0].transform.localPosition.y > boundaryUp - error && bodyList[0].transform.localPosition.y < boundaryUp + error
                || curDir == Dir.Left && bodyList[0].transform.localPosition.y > boundaryUp - error && bodyList[0].transform.localPosition.y < boundaryUp + error)
                {
                    curDir = Dir.Down;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.y > boundaryUp - error && bodyList[0].transform.localPosition.y < boundaryUp + error)
            {
                if (curDir == Dir.Up)
                {
                    curDir = Dir.Left;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.y > boundaryDown - error && bodyList[0].transform.localPosition.y < boundaryDown + error)
            {
                if (curDir == Dir.Down)
                {
                    curDir = Dir.Left;
                    return true;
                }
            }
            if (curDir == Dir.Right)
            {
                curDir = Dir.Left;
                return true;
            }
        }
        else if (lastDir == Dir.Up)
        {
            // On the top row: Up short of the right corner, any Down, and Left at the left corner
            // become Right; Right or Up at the right corner become Left.
            if (bodyList[0].transform.localPosition.y > boundaryUp - error && bodyList[0].transform.localPosition.y < boundaryUp + error)
            {
                if (curDir == Dir.Up && bodyList[0].transform.localPosition.x < boundaryRight - error
                || curDir == Dir.Down || curDir == Dir.Left && bodyList[0].transform.localPosition.x > boundaryLeft - error && bodyList[0].transform.localPosition.x < boundaryLeft + error)
                {
                    curDir = Dir.Right;
                    return true;
                }
                else if (curDir == Dir.Right && bodyList[0].transform.localPosition.x > boundaryRight - error && bodyList[0].transform.localPosition.x < boundaryRight + error
                || curDir == Dir.Up && bodyList[0].transform.localPosition.x > boundaryRight - error && bodyList[0].transform.localPosition.x < boundaryRight + error)
                {
                    curDir = Dir.Left;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.x > boundaryRight - error && bodyList[0].transform.localPosition.x < boundaryRight + error)
            {
                if (curDir == Dir.Right)
                {
                    curDir = Dir.Up;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.x > boundaryLeft - error && bodyList[0].transform.localPosition.x < boundaryLeft + error)
            {
                if (curDir == Dir.Left)
                {
                    curDir = Dir.Up;
                    return true;
                }
            }
            if (curDir == Dir.Down)
            {
                curDir = Dir.Up;
                return true;
            }
        }
        else if (lastDir == Dir.Down)
        {
            // On the bottom row: Down right of the left corner, any Up, and Right at the right
            // corner become Left; Left or Down at the left corner become Right.
            if (bodyList[0].transform.localPosition.y > boundaryDown - error && bodyList[0].transform.localPosition.y < boundaryDown + error)
            {
                if (curDir == Dir.Down && bodyList[0].transform.localPosition.x > boundaryLeft + error
                || curDir == Dir.Up || curDir == Dir.Right && bodyList[0].transform.localPosition.x > boundaryRight - error && bodyList[0].transform.localPosition.x < boundaryRight + error)
                {
                    curDir = Dir.Left;
                    return true;
                }
                else if (curDir == Dir.Left && bodyList[0].transform.localPosition.x > boundaryLeft - error && bodyList[0].transform.localPosition.x < boundaryLeft + error
                || curDir == Dir.Down && bodyList[0].transform.localPosition.x > boundaryLeft - error && bodyList[0].transform.localPosition.x < boundaryLeft + error)
                {
                    curDir = Dir.Right;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.x > boundaryRight - error && bodyList[0].transform.localPosition.x < boundaryRight + error)
            {
                if (curDir == Dir.Right)
                {
                    curDir = Dir.Down;
                    return true;
                }
            }
            else if (bodyList[0].transform.localPosition.x > boundaryLeft - error && bodyList[0].transform.localPosition.x < boundaryLeft + error)
            {
                if (curDir == Dir.Left)
                {
                    curDir = Dir.Down;
                    return true;
                }
            }
            if (curDir == Dir.Up)
            {
                curDir = Dir.Down;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Update calls this every frame with no argument, and input calls it with a DirPress. With
    /// input, a reversal or a wall-corrected direction keeps the normal interval, a held key uses
    /// moveTimeMin, and a fresh press uses 0, so the step happens on this call. Once the interval
    /// has passed, the head's next cell is checked: a Block there turns the snake into a block in
    /// place; otherwise the head moves, beans are eaten and lastDir is updated.
    /// </summary>
    public void SnakeMove(DirPress dirPress = null)
    {
        if (dirPress == null)
        {
            curMoveTime = GetCurMoveTime();
            curDir = lastDir;
        }
        else
        {
            curDir = dirPress.GetDir();
            // SnakeMoveToBoundary is evaluated here only when the press is not a direct reversal,
            // and it may already rewrite curDir.
            if (lastDir == Dir.Left && curDir == Dir.Right
                || lastDir == Dir.Right && curDir == Dir.Left
                || lastDir == Dir.Up && curDir == Dir.Down
                || lastDir == Dir.Down && curDir == Dir.Up
                || SnakeMoveToBoundary()
                )
            {
                curMoveTime = GetCurMoveTime();
            }
            else if (dirPress.keepDown)
            {
                curMoveTime = moveTimeMin;
            }
            else
            {
                curMoveTime = 0f;
            }
        }

        moveTimer += Time.deltaTime;
        // moveTimer is shared with BlockMove and is reset only after a step is taken.
        if (moveTimer < curMoveTime)
        {
            return;
        }

        // Runs again on every step, including steps with no input, so the head also turns by
        // itself when it runs into a wall or a corner.
        SnakeMoveToBoundary();

        bodyList[0].FaceDir(curDir);
        // index is the cell the head would enter; it keeps the current index if curDir matches
        // none of the cases below.
        int index = bodyList[0].IndexInGrids;
        switch (curDir)
        {
            case Dir.Up:
                index = bodyList[0].IndexInGrids + gridColumn;
                break;
            case Dir.Down:
                index = bodyList[0].IndexInGrids - gridColumn;
                break;
            case Dir.Left:
                index = bodyList[0].IndexInGrids - 1;
                break;
            case Dir.Right:
                index = bodyList[0].IndexInGrids + 1;
                break;
        }
        // Targets outside the array, such as cells in the spawn row, skip the test, and the head
        // moves. On a Block the snake neither moves nor changes lastDir; it becomes a block where
        // it stands.
        if (index >= 0 && index < grids.Length && grids[index].filledInventory != null && grids[index].filledInventory.CompareTag(tag_Block))
        {
            _audio.PlayOneShot(clipDict["hit"]);
            SnakeSwitchBlock();
        }
        else
        {
            // Only the head gets a new MoveTargetPos and index here; MovePos adds one cell to
            // IndexInGrids before EatBeans reads it.
            bodyList[0].MoveTargetPos = bodyList[0].MoveTargetPos + MovePos(curDir, 0, true);
            EatBeans();
            lastDir = curDir;
        }
        moveTimer = 0f;
    }

    /// <summary>
    /// Acts only when the head's cell holds a Bean: it drops the matching entry from beans,
    /// destroys the bean, frees the cell, turns the snake into a block and adds score. A head index
    /// past the array, as in the spawn row, returns at once.
    /// </summary>
    private void EatBeans()
    {
        if (bodyList[0].IndexInGrids >= grids.Length || grids[bodyList[0].IndexInGrids].filledInventory == null || !grids[bodyList[0].IndexInGrids].filledInventory.CompareTag(tag_Bean)) return;

        _audio.PlayOneShot(clipDict["eatBean"]);
        for (int i = 0; i < beans.Count; i++)
        {
            if (beans[i].indexInGrids == bodyList[0].IndexInGrids)
            {
                // The loop breaks right after this removal, so the shifted list is not walked any
                // further.
                beans.Remove(beans[i]);

                Destroy(grids[bodyList[0].IndexInGrids].filledInventory.gameObject);
                grids[bodyList[0].IndexInGrids].filledInventory = null;
                SnakeSwitchBlock();
                ui.EatBeansGetScore();
                break;
            }
        }
    }

    /// <summary>
    /// Retags every body as Block, so the cells that store them after landing count as blocks in
    /// later checks, and sets switchBlock so that Update turns to block movement.
    /// </summary>
    private void SnakeSwitchBlock()
    {
        StartCoroutine(bodyList[0].Ecdysis());
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            bodyList[i].transform.tag = tag_Block;
        }
        switchBlock = true;
    }

    /// <summary>
    /// Counts the bodies that share a grid index with the body just before them in the list, then
    /// destroys that many bodies from the tail end of the list. Example: indices [190, 190, 190,
    /// 191] mark bodies 1 and 2, so the last two bodies (at 190 and 191) are removed. The outer
    /// loop repeats the adjacent-pair scan over shorter ranges, and Contains keeps each body
    /// counted once.
    /// </summary>
    public void DestroyOverlaps()
    {
        List<Body> overLaps = new List<Body>();
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            for (sbyte j = 0; j < bodyList.Count - i - 1; j++)
            {
                if (bodyList[j].IndexInGrids == bodyList[j + 1].IndexInGrids)
                {
                    if (!overLaps.Contains(bodyList[j + 1]))
                        overLaps.Add(bodyList[j + 1]);
                }
            }
        }
        int _overLaps = overLaps.Count;
        // Walking from the end means each Remove shifts no entry that is still to be visited.
        for (int i = bodyList.Count - 1; i >= 0; i--)
        {
            if (_overLaps == 0) break;
            Body b = bodyList[i];
            bodyList.Remove(b);
            Destroy(b.gameObject);
            _overLaps--;
        }
    }
    #endregion

    #region 砖块移动
    /// <summary>
    /// Handles one sideways or downward step of the block piece and decides when it lands. From
    /// Update (no argument) it takes no step itself, because the automatic fall is done by
    /// BlockDown, but it locks a grounded piece through BlockFillGrids. With a DirPress, Up is
    /// ignored, walls and neighbouring blocks cancel a move by setting Dir.Null, a grounded piece
    /// can still slide one cell left or right, and Down locks it.
    /// </summary>
    public void BlockMove(DirPress dirPress = null)
    {
        if (fillingGrids) return;
        if (dirPress == null)
        {
            curMoveTime = GetCurMoveTime();
            curDir = Dir.Down;
        }
        else
        {
            if (dirPress.keepDown)
            {
                curMoveTime = moveTimeMin;
            }
            else
            {
                curMoveTime = 0f;
            }
            curDir = dirPress.GetDir();
        }

        moveTimer += Time.deltaTime;
        if (moveTimer < curMoveTime)
        {
            return;
        }

        // Up is never a block move, so it is cancelled.
        if (curDir == Dir.Up)
        {
            curDir = Dir.Null;
        }

        // Every body is checked against the side walls, because any of them can be the outermost
        // cell of the block.
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            if (bodyList[i].transform.localPosition.x > boundaryRight - error && bodyList[i].transform.localPosition.x < boundaryRight + error)
            {
                if (curDir == Dir.Right)
                {
                    curDir = Dir.Null;
                }
            }
            else if (bodyList[i].transform.localPosition.x > boundaryLeft - error && bodyList[i].transform.localPosition.x < boundaryLeft + error)
            {
                if (curDir == Dir.Left)
                {
                    curDir = Dir.Null;
                }
            }
        }

        // Blocks on both sides cancel any move, including Down, though a Down press restores Down
        // below when nothing is under the piece.
        if (SideTouchBlock(+1) && SideTouchBlock(-1) || SideTouchBlock(+1) && curDir == Dir.Right || SideTouchBlock(-1) && curDir == Dir.Left)
        {
            curDir = Dir.Null;
        }

        // A piece resting on a block or on the floor can still slide along it; only a Down press
        // or an Update call locks it.
        if (BlockBottomTouchBlock())
        {
            if (dirPress != null)
            {
                if (dirPress.GetDir() == Dir.Right)
                {
                    Body rightBody = null;
                    // Each pass keeps the farther-right body of the pair i and i + 1, so after the
                    // loop rightBody is the farther-right of the last two bodies in list order; it
                    // stays null when there are fewer than two bodies.
                    for (sbyte i = 0; i < bodyList.Count - 1; i++)
                    {
                        if (bodyList[i].transform.localPosition.x < bodyList[i + 1].transform.localPosition.x)
                        {
                            rightBody = bodyList[i + 1];
                        }
                        else
                        {
                            rightBody = bodyList[i];
                        }
                    }
                    if (rightBody != null)
                    {
                        // A body in column 9 has no cell to its right in its row, so it does not
                        // slide.
                        if (rightBody.IndexInGrids % gridColumn < gridColumn - 1 && grids[rightBody.IndexInGrids + 1].filledInventory == null)
                        {
                            // MovePos with curDir both moves each Transform and updates each
                            // body's IndexInGrids; a curDir set to Null by the checks above gives
                            // a zero step.
                            for (sbyte i = 0; i < bodyList.Count; i++)
                            {
                                bodyList[i].transform.localPosition += MovePos(curDir, i, false);
                            }
                            lastDir = curDir = Dir.Right;
                            moveTimer = 0f;
                        }
                    }
                    else
                    {
                        // Reached when rightBody stayed null, which for a one-body piece makes
                        // temp that single body.
                        Body temp = null;
                        if (bodyList.Count == 1)
                        {
                            temp = bodyList[0];
                        }
                        else
                        {
                            for (sbyte i = 0; i < bodyList.Count - 1; i++)
                            {
                                if (bodyList[i].transform.localPosition.y < bodyList[i + 1].transform.localPosition.y)
                                {
                                    temp = bodyList[i];
                                }
                                else
                                {
                                    temp = bodyList[i + 1];
                                }
                            }
                        }
                        // Same test as the branch above: the body must not be in column 9, and the
                        // cell to its right must hold nothing at all, a bean included.
                        if (temp.IndexInGrids % gridColumn < gridColumn - 1 && grids[temp.IndexInGrids + 1].filledInventory == null)
                        {
                            for (sbyte i = 0; i < bodyList.Count; i++)
                            {
                                bodyList[i].transform.localPosition += MovePos(curDir, i, false);
                            }
                            lastDir = curDir = Dir.Right;
                            moveTimer = 0f;
                        }
                    }
                }
                else if (dirPress.GetDir() == Dir.Left)
                {
                    Body leftBody = null;
                    // Mirror of the right-slide search: each pass keeps the farther-left body of
                    // the pair, so leftBody is the farther-left of the last two bodies.
                    for (sbyte i = 0; i < bodyList.Count - 1; i++)
                    {
                        if (bodyList[i].transform.localPosition.x < bodyList[i + 1].transform.localPosition.x)
                        {
                            leftBody = bodyList[i];
                        }
                        else
                        {
                            leftBody = bodyList[i + 1];
                        }
                    }
                    if (leftBody != null)
                    {
                        // Column 0 has no cell to its left in the same row, so a body there cannot
                        // slide.
                        if (leftBody.IndexInGrids % gridColumn > 0 && grids[leftBody.IndexInGrids - 1].filledInventory == null)
                        {
                            for (sbyte i = 0; i < bodyList.Count; i++)
                            {
                                bodyList[i].transform.localPosition += MovePos(curDir, i, false);
                            }
                            lastDir = curDir = Dir.Left;
                            moveTimer = 0f;
                        }
                    }
                    else
                    {
                        Body temp = null;
                        if (bodyList.Count == 1)
                        {
                            temp = bodyList[0];
                        }
                        else
                        {
                            for (sbyte i = 0; i < bodyList.Count - 1; i++)
                            {
                                if (bodyList[i].transform.localPosition.y < bodyList[i + 1].transform.localPosition.y)
                                {
                                    temp = bodyList[i];
                                }
                                else
                                {
                                    temp = bodyList[i + 1];
                                }
                            }
                        }
                        if (temp.IndexInGrids % gridColumn > 0 && grids[temp.IndexInGrids - 1].filledInventory == null)
                        {
                            for (sbyte i = 0; i < bodyList.Count; i++)
                            {
                                bodyList[i].transform.localPosition += MovePos(curDir, i, false);
                            }
                            lastDir = curDir = Dir.Left;
                            moveTimer = 0f;
                        }
                    }
                }
                else if (dirPress.GetDir() == Dir.Down)
                {
                    // A Down press on a grounded piece locks it at once instead of waiting for
                    // BlockDown.
                    BlockFillGrids();
                }
            }
            else
            {
                // An Update call on a grounded piece locks it once the move interval has passed.
                BlockFillGrids();
            }
        }
        else
        {
            if (dirPress == null)
            {
                // Automatic downward steps belong to BlockDown, so the Update call only restarts
                // the interval here.
                if (curDir == Dir.Down)
                {
                    moveTimer = 0f;
                    return;
                }
            }
            else if (dirPress.GetDir() == Dir.Down)
            {
                curDir = Dir.Down;
            }

            if (curDir == Dir.Down)
            {
                // A manual Down step restarts BlockDown's timer, so the piece does not drop a
                // second row right after it.
                downTimer = 0f;
            }

            for (sbyte i = 0; i < bodyList.Count; i++)
            {
                bodyList[i].transform.localPosition += MovePos(curDir, i, false);
            }
            lastDir = curDir;
            moveTimer = 0f;
        }
    }
    #endregion

    #region 砖块自动下落
    /// <summary>
    /// Interval and running timer for the automatic fall; SnakeBorn seeds them with the snake
    /// interval and resets the timer, and BlockDown refreshes the interval after each row the piece
    /// drops.
    /// </summary>
    private float curDownTime;
    private float downTimer;
    /// <summary>
    /// Drops the piece one row each time curDownTime elapses, or locks it through BlockFillGrids if
    /// anything is under it. The lock path leaves downTimer as it is; SnakeBorn resets it for the
    /// next piece.
    /// </summary>
    private void BlockDown()
    {
        downTimer += Time.deltaTime;
        if (downTimer < curDownTime)
        {
            return;
        }

        if (BlockBottomTouchBlock())
        {
            BlockFillGrids();
        }
        else
        {
            for (sbyte i = 0; i < bodyList.Count; i++)
            {
                bodyList[i].transform.localPosition += MovePos(Dir.Down, i, false);
            }
            downTimer = 0f;
            curDownTime = GetCurMoveTime();
        }
    }

    /// <summary>
    /// True when any body has a Block directly below it (index - 10) or sits in row 0, where index
    /// - 10 is negative; a body at 3, for example, gives -7, so the piece is on the floor. A body
    /// whose below-index is still 190 or more is ignored.
    /// </summary>
    private bool BlockBottomTouchBlock()
    {
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            int index = bodyList[i].IndexInGrids - gridColumn;
            if (index >= 0 && index < grids.Length)
            {
                if (grids[index].filledInventory != null && grids[index].filledInventory.CompareTag(tag_Block))
                {
                    return true;
                }
            }
            else if (index < 0)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region 砖块填充格子
    /// <summary>
    /// Locks the piece by storing each body's Transform in its cell, first destroying whatever was
    /// there, such as a bean under it. A body at index 190 or more lies off the board, which calls
    /// Death and stops storing the remaining bodies. Row clearing starts only if pause is still
    /// false; after Death, fillingGrids stays true, which keeps Update idle.
    /// </summary>
    private void BlockFillGrids()
    {
        // fillingGrids is set here and cleared only at the end of LinePop, so a second landing in
        // the same frame or during row clearing is ignored.
        if (fillingGrids) return;
        fillingGrids = true;
        _audio.PlayOneShot(clipDict["blockHit"]);
        for (sbyte i = 0; i < bodyList.Count; i++)
        {
            if (bodyList[i].IndexInGrids >= grids.Length)
            {
                Death();
                break;
            }
            // An invalid index, such as a negative one, throws from the array access; the handler
            // logs the body's position in the list and its index, then destroys the head's object.
            try
            {
                if (grids[bodyList[i].IndexInGrids].filledInventory != null)
                {
                    Destroy(grids[bodyList[i].IndexInGrids].filledInventory.gameObject);
                    grids[bodyList[i].IndexInGrids].filledInventory = null;
                }
                grids[bodyList[i].IndexInGrids].filledInventory = bodyList[i].transform;
            }
            catch
            {
                Debug.LogError(i + "    " + bodyList[i].IndexInGrids);
                Destroy(bodyList[0].gameObject);
            }
        }

        if (!pause)
            StartCoroutine(LinePop());
    }

    /// <summary>
    /// Clears full rows one at a time, lowest first, until a pass over rows 0 to 18 finds none;
    /// then it scores the number cleared, spawns the next snake and only then clears fillingGrids.
    /// A row is full when all ten cells hold something other than a Bean. After each clear it waits
    /// 0.22 s and scans again from row 0.
    /// </summary>
    IEnumerator LinePop()
    {
        bool stop = false;
        int lines = 0;
        while (!stop)
        {
            for (sbyte i = 0; i < gridRow - 1; i++)
            {
                // stop is set once a pass reaches row 18; a clear in a lower row breaks out before
                // that, which makes the while loop scan again from row 0.
                if (i == gridRow - 2)
                {
                    stop = true;
                }

                bool line = true;
                for (sbyte j = 0; j < gridColumn; j++)
                {
                    if (grids[i * gridColumn + j].filledInventory == null || grids[i * gridColumn + j].filledInventory.CompareTag(tag_Bean))
                    {
                        line = false;
                        break;
                    }
                }

                if (line)
                {
                    _audio.PlayOneShot(clipDict["linePop"]);
                    for (int k = i * gridColumn; k < i * gridColumn + gridColumn; k++)
                    {
                        Destroy(grids[k].filledInventory.gameObject);
                        grids[k].filledInventory = null;
                    }

                    // The effect is placed at local x 0 and at the cleared row's y; row 2, for
                    // example, gives -8 + 1.6 = -6.4.
                    LineEffectPlay(new Vector3(0, boundaryDown + i * gridSize));

                    yield return new WaitForSeconds(0.22f);

                    // Walking upward from the row above, each Block drops one row into a cell
                    // already emptied by the clear or by the drop before it; a Bean in the way is
                    // destroyed, and beans themselves are not moved.
                    for (int k = i * gridColumn + gridColumn; k < grids.Length; k++)
                    {
                        if (grids[k].filledInventory != null && grids[k].filledInventory.CompareTag(tag_Block))
                        {
                            if (grids[k - gridColumn].filledInventory != null && grids[k - gridColumn].filledInventory.CompareTag(tag_Bean))
                            {
                                Destroy(grids[k - gridColumn].filledInventory.gameObject);
                                grids[k - gridColumn].filledInventory = null;
                            }
                            // Both the Transform and the grid reference move down one row.
                            grids[k].filledInventory.localPosition = grids[k - gridColumn].pos;
                            grids[k - gridColumn].filledInventory = grids[k].filledInventory;
                            grids[k].filledInventory = null;
                        }
                    }
                    lines++;
                    break;
                }
            }
        }
        // Called even when no row was cleared, with a count of 0.
        ui.LinePopGetScore(lines);

        // SnakeBorn runs before fillingGrids is cleared, so Update stays idle while the new snake
        // is built; its bean placement can also end the game through Death.
        SnakeBorn();
        fillingGrids = false;
    }

    /// <summary>
    /// Takes the first pooled effect, resets it to zero width at pos and tweens its scale to (1.6,
    /// 1) over 0.2 s with DOTween, hiding the sprite when the tween completes; AddLineEffect
    /// returns it to the pool 0.5 s later. An empty pool gets one new copy of the template, and the
    /// method then calls itself once to use it.
    /// </summary>
    private void LineEffectPlay(Vector3 pos)
    {
        if (lineEffects.Count > 0)
        {
            Transform temp = lineEffects[0];
            lineEffects.Remove(lineEffects[0]);
            temp.localScale = new Vector2(0, 1);
            temp.localPosition = pos;
            temp.gameObject.SetActive(true);
            temp.DOScale(new Vector3(1.6f, 1f), 0.2f).onComplete = () =>
            {
                temp.GetComponent<SpriteRenderer>().enabled = false;
            };
            StartCoroutine(AddLineEffect(temp));
        }
        else
        {
            Transform c = Instantiate(lineEffect, transform);
            // The copy starts inactive; the recursive call activates it.
            c.gameObject.SetActive(false);
            lineEffects.Add(c);
            LineEffectPlay(pos);
        }
    }
    /// <summary>
    /// After 0.5 s, which outlasts the 0.2 s tween, deactivates the effect, re-enables its renderer
    /// for the next use and puts it back at the end of the pool.
    /// </summary>
    IEnumerator AddLineEffect(Transform temp)
    {
        yield return new WaitForSeconds(0.5f);
        temp.gameObject.SetActive(false);
        temp.GetComponent<SpriteRenderer>().enabled = true;
        lineEffects.Add(temp);
    }
    #endregion
}
