using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scenes with the example's touches and clicks; the engine's state is static,
/// so the tests run one at a time, each with PlayerPrefs in a file of its own.
/// </summary>
public class GameTests : System.IDisposable
{
    const string Bean = "Bean";

    public GameTests()
    {
        // GetTempFileName creates the file; deleting it leaves an unused path, so nothing from an
        // earlier test is found there.
        PlayerPrefs.path = Path.GetTempFileName();
        File.Delete(PlayerPrefs.path);
    }

    public void Dispose()
    {
        File.Delete(PlayerPrefs.path);
    }

    static SnakeManager Snake
    {
        get { return SnakeManager.instance; }
    }

    static UI Ui
    {
        get { return Object.FindObjectOfType<UI>(); }
    }

    static int Head
    {
        get { return Snake.bodyList[0].IndexInGrids; }
    }

    static int[] Cells
    {
        get { return Snake.bodyList.Select(b => b.IndexInGrids).ToArray(); }
    }

    static int BeanCell
    {
        // This is -1 when no bean is on the grid.
        get { return System.Array.FindIndex(Snake.grids, g => g.filledInventory != null && g.filledInventory.CompareTag(Bean)); }
    }

    /// <summary>
    /// Starts the app, runs the logo until "game" is built, lays landed blocks on the given cells
    /// before the game's first frame, then runs that frame, in which the snake is born; again until
    /// ready holds.
    /// </summary>
    static void Begin(System.Func<bool> ready, params int[] blocks)
    {
        // The snake's length, skin and the bean's place come out differently from start to start,
        // so up to 500 starts are tried until ready holds.
        for (int i = 0; i < 500; i++)
        {
            Host.Start();
            // The logo hands over after about 2.6 s, well within these 5 s.
            Until(() => Player.sceneName == "game", 5f);
            foreach (int cell in blocks)
            {
                // The blocks are laid before the game's first frame, so the bean placed in that
                // frame already sees them.
                Place("Prefab/body", cell).tag = "Block";
            }
            Player.Frame();
            if (ready())
            {
                return;
            }
        }
        Assert.Fail("the random start never fitted the test");
    }

    static void Begin(params int[] blocks)
    {
        Begin(() => true, blocks);
    }

    /// <summary>
    /// Puts a copy of the game's prefab on a cell; a body comes as a block, shed of its skin.
    /// </summary>
    static Transform Place(string prefab, int cell)
    {
        // Parenting to the SnakeManager's transform puts the copy on the board, where Board()
        // scans it.
        Transform t = (Object.Instantiate(Resources.Load(prefab, typeof(Object)), Snake.transform) as GameObject).transform;
        Transform skin = t.Find("skin");
        if (skin != null)
        {
            Object.Destroy(skin.gameObject);
            t.GetComponent<SpriteRenderer>().enabled = true;
        }
        t.localPosition = Snake.grids[cell].pos;
        // The cell records the object as the game does for a landed block.
        Snake.grids[cell].filledInventory = t;
        return t;
    }

    static void Until(System.Func<bool> done, float seconds = 30f)
    {
        // One frame lasts 1/60 s, so 30 s is at most 1800 frames; the loop stops early once done
        // holds.
        for (int i = 0; i < seconds * 60f && !done(); i++)
        {
            Player.Frame();
        }
        Assert.True(done());
    }

    /// <summary>
    /// Taps down once, then across and down until the head is on the cell.
    /// </summary>
    static void MoveHeadTo(int cell)
    {
        Host.Execute("down");
        for (int i = 0; i < 30 && Head != cell; i++)
        {
            // A cell is row * 10 + column, with row 0 at the bottom. The head first lines up on
            // the column and then goes down, so 190 to 53 takes three rights and then downs.
            Host.Execute(Head % 10 < cell % 10 ? "right" : Head % 10 > cell % 10 ? "left" : "down");
        }
        Assert.Equal(cell, Head);
    }

    static char Shown(int cell)
    {
        // For example, cell 190 is row 0 of Board(), character 3, past the "19 " label.
        return Host.Board()[19 - cell / 10][3 + cell % 10];
    }

    static Transform Canvas
    {
        get { return Ui.transform; }
    }

    [Fact]
    public void LogoFadesShakesAndMergesInThreesBeforeTheGameShows()
    {
        Host.Start();
        Transform logo = Object.FindObjectOfType<LogoUI>().transform;
        Image[] images = Enumerable.Range(0, 9).Select(i => logo.GetChild(i).GetComponent<Image>()).ToArray();
        Vector3[] start = images.Select(i => i.transform.position).ToArray();
        // The spread of group g is the distance between its first and third image: 120 at the
        // start and under 60 once the group has merged.
        System.Func<int, float> spread = g => System.Math.Abs(images[3 * g + 2].transform.position.x - images[3 * g].transform.position.x);

        Host.Execute("wait 0.5");
        Assert.All(images, i => Assert.Equal(1f, i.color.a));
        Assert.Contains(images, i => i.transform.position.x != start[System.Array.IndexOf(images, i)].x);
        Host.Execute("wait 1.4");
        Assert.Equal("logo", Player.sceneName);
        Assert.All(Enumerable.Range(0, 3), g => Assert.InRange(spread(g), 118f, 122f));
        Host.Execute("wait 0.4");
        Assert.Equal("logo", Player.sceneName);
        Assert.All(Enumerable.Range(0, 3), g => Assert.InRange(spread(g), 0f, 60f));
        Host.Execute("wait 0.3");
        Assert.Equal("game", Player.sceneName);
        Assert.NotNull(Snake);
    }

    [Fact]
    public void NewGameBearsASnakeOfTheFirstTierWithAFaceAndOneBean()
    {
        Begin();
        Assert.InRange(Snake.bodyList.Count, 1, 4);
        Assert.All(Snake.bodyList, b => Assert.Equal(190, b.IndexInGrids));
        Assert.Equal(-3.2f, Snake.bodyList[0].transform.localPosition.x);
        Assert.Equal(7.2f, Snake.bodyList[0].transform.localPosition.y);
        string skin = Snake.bodyList[0].transform.Find("skin").GetComponent<SpriteRenderer>().sprite.name;
        string block = Snake.bodyList[0].GetComponent<SpriteRenderer>().sprite.name;
        // "skin_" is 5 characters long and "block_" is 6.
        Assert.InRange(int.Parse(skin.Substring(5)), 0, 6);
        Assert.InRange(int.Parse(block.Substring(6)), 0, 6);
        Assert.All(Snake.bodyList, b => Assert.Equal(skin, b.transform.Find("skin").GetComponent<SpriteRenderer>().sprite.name));
        Assert.Equal('S', Shown(190));
        Assert.Single(Host.Board(), row => row.Contains('o'));
        Assert.Equal('o', Shown(BeanCell));

        SpriteRenderer eye = Snake.bodyList[0].transform.Find("skin/face/eye").GetComponent<SpriteRenderer>();
        Assert.Equal("eye_0", eye.sprite.name);
        Host.Execute("wait 0.2");
        Assert.Equal("eye_1", eye.sprite.name);
        Assert.All(Snake.bodyList.Skip(1), b => Assert.Null(b.transform.Find("skin/face")));
    }

    [Fact]
    public void SnakeCrawlsOneCellEachHalfSecondAndTurnsDownAtTheRightEdge()
    {
        Begin();
        Host.Execute("wait 0.4");
        // One step takes 0.5 s, so at 0.4 s the head has not moved and by 0.6 s it has moved once.
        Assert.Equal(190, Head);
        Host.Execute("wait 0.2");
        Assert.Equal(191, Head);
        Host.Execute("wait 4");
        // Four more seconds is 8 steps, which brings the head from 191 to 199; the next step turns
        // it down to 189.
        Assert.Equal(199, Head);
        Host.Execute("wait 0.5");
        Assert.Equal(189, Head);
        Assert.Equal('S', Shown(189));
    }

    [Fact]
    public void TapTurnsAndStepsAtOnceReversalIsIgnoredAndHoldRepeats()
    {
        // The bean must lie below row 18 so that the first tap down does not eat it.
        Begin(() => BeanCell < 180);
        Host.Execute("down");
        Assert.Equal(180, Head);
        // Up straight after down is a reversal and is ignored.
        Host.Execute("up");
        Assert.Equal(180, Head);
        Host.Execute("wait 0.3");
        Assert.Equal(180, Head);
        Host.Execute("hold right 0.5");
        Assert.Equal(184, Head);
    }

    [Fact]
    public void EatingABeanScoresAndShedsTheSkinIntoABlock()
    {
        Begin();
        int bean = BeanCell;
        MoveHeadTo(bean);
        Assert.Equal(200, Ui.Score);
        Assert.Contains("score 200", Host.Screen());
        Assert.True(Snake.grids[bean].filledInventory == null);
        Host.Execute("wait 0.6");
        Assert.True(Snake.blockMove);
        Assert.All(Snake.bodyList, b =>
        {
            Assert.True(b.CompareTag("Block"));
            Assert.Null(b.transform.Find("skin"));
            Assert.True(b.GetComponent<SpriteRenderer>().enabled);
        });
        Assert.Equal('B', Shown(bean));
    }

    [Fact]
    public void FallingBlockFallsSlidesDropsAndLandsThenANewSnakeComes()
    {
        // The bean is kept off the edges and the top rows so the block can fall and slide either
        // way.
        Begin(() => BeanCell / 10 >= 6 && BeanCell / 10 <= 14 && BeanCell % 10 >= 1 && BeanCell % 10 <= 8);
        MoveHeadTo(BeanCell);
        Host.Execute("wait 0.6");
        int[] cells = Cells;
        Host.Execute("wait 0.5");
        Assert.Equal(cells.Select(c => c - 10), Cells);
        Host.Execute("left");
        // The block has fallen one row and moved one column left, 10 + 1 = 11 cells below where it
        // began.
        Assert.Equal(cells.Select(c => c - 11), Cells);
        Host.Execute("right");
        Host.Execute("down");
        Assert.Equal(cells.Select(c => c - 20), Cells);

        List<Body> block = Snake.bodyList.ToList();
        Until(() => !block.Contains(Snake.bodyList[0]));
        Assert.Contains("blockHit", Host.Screen());
        Assert.Equal(0, block[0].IndexInGrids / 10);
        Assert.All(block, b => Assert.Same(b.transform, Snake.grids[b.IndexInGrids].filledInventory));
        Assert.Equal(190, Head);
        Assert.True(BeanCell >= 0);
    }

    [Fact]
    public void AFullRowClearsWithItsEffectAndTheRowsAboveDrop()
    {
        // Row 0 lacks only column 9, and the block on 13 should drop to 3 once the row clears.
        Begin(0, 1, 2, 3, 4, 5, 6, 7, 8, 13);
        Transform above = Snake.grids[13].filledInventory;
        Until(() => Ui.Score >= 500);
        string screen = Host.Screen();
        Assert.Contains("linePop", screen);
        // A row clear scores 500; a bean eaten in the same span adds 200, which makes 700.
        Assert.Equal(screen.Contains("eatBean") ? 700 : 500, Ui.Score);
        Assert.Same(above, Snake.grids[3].filledInventory);
        Assert.Equal(Snake.grids[3].pos.y, above.localPosition.y);
        Assert.All(new[] { 0, 1, 2, 13 }, c => Assert.False(Shown(c) == 'B'));
    }

    [Fact]
    public void ScoreTiersStepTheColoursAndShortenTheStep()
    {
        Begin();
        Ui.Score = 200;
        Host.Execute("wait 3");
        Assert.Contains("background (0.086, 0.015, 0.141)", Host.Screen());
        Ui.Score = 5200;
        Assert.Contains("score 5200", Host.Screen());
        Host.Execute("wait 3");
        Assert.Contains("background (0.141, 0.015, 0.062)", Host.Screen());
        Assert.Equal(0.227f, Snake.GetComponent<SpriteRenderer>().color.r, 3);
        Assert.Equal(0.227f, Canvas.Find("score").GetComponent<Image>().color.r, 3);

        Begin();
        Ui.Score = 5200;
        // From 5000 points a step takes 0.45 s, so 0.47 s is room for exactly one step.
        Host.Execute("wait 0.47");
        Assert.Equal(191, Head);
    }

    [Fact]
    public void PauseStopsTheCrawlAndSwapsTheButtonSprite()
    {
        Begin();
        Host.Execute("pause");
        Assert.Contains("pause button 开始按钮", Host.Screen());
        Host.Execute("wait 2");
        Assert.Equal(190, Head);
        Host.Execute("pause");
        Assert.Contains("pause button 暂停按钮", Host.Screen());
        Host.Execute("wait 0.6");
        Assert.Equal(191, Head);
    }

    [Fact]
    public void SwitchSwapsTheLayoutAndTheChoiceOutlivesARestart()
    {
        Begin();
        Assert.Contains("layout dirBtn\n", Host.Screen().Replace("\r", ""));
        Host.Execute("switch");
        Assert.False(Canvas.Find("dirBtn").gameObject.activeSelf);
        Assert.True(Canvas.Find("dirBtnCross").gameObject.activeSelf);
        Assert.Equal(90f, Canvas.Find("switchBtn").localEulerAngles.z);
        Assert.Equal(1, PlayerPrefs.GetInt("joystic"));

        Begin();
        Assert.Contains("layout dirBtnCross", Host.Screen());
        Assert.Equal(90f, Canvas.Find("switchBtn").localEulerAngles.z);
        Host.Execute("down");
        Assert.Equal(180, Head);
        Host.Execute("switch");
        Assert.Equal(0, PlayerPrefs.GetInt("joystic"));
        Assert.Contains("layout dirBtn\n", Host.Screen().Replace("\r", ""));
    }

    /// <summary>
    /// Cells 0, 10, …, 180 fill column 0 up to row 18, leaving the spawn row free.
    /// </summary>
    static readonly int[] LeftColumn = Enumerable.Range(0, 19).Select(r => r * 10).ToArray();

    /// <summary>
    /// With column 0 stacked to the top, a tap down runs the new snake into it above the board.
    /// </summary>
    static void RunIntoTheStack()
    {
        Host.Execute("down");
        // The game sets pause when the snake runs into the stack.
        Until(() => Snake.pause);
    }

    [Fact]
    public void GameOverGreysTheBlocksThenShowsScoreAndBest()
    {
        PlayerPrefs.SetInt("bestScore", 300);
        Begin(LeftColumn);
        RunIntoTheStack();
        Assert.All(LeftColumn, c => Assert.Equal('X', Shown(c)));
        Transform deathFace = Canvas.Find("deathFace");
        // The panel appears between 0.9 and 1.1 s after the crash and reaches full size within 0.3
        // s more.
        Host.Execute("wait 0.9");
        Assert.False(deathFace.gameObject.activeSelf);
        Host.Execute("wait 0.2");
        Assert.True(deathFace.gameObject.activeSelf);
        Assert.InRange(deathFace.localScale.x, 0f, 0.99f);
        Host.Execute("wait 0.3");
        Assert.Equal(1f, deathFace.localScale.x);
        Assert.Contains("game over: score 0, best 300", Host.Screen());
        Assert.Equal(300, PlayerPrefs.GetInt("bestScore"));
    }

    [Fact]
    public void PlayAgainScalesThePanelOutAndReloadsAFreshGame()
    {
        Begin(LeftColumn);
        RunIntoTheStack();
        Host.Execute("wait 1.5");
        SnakeManager old = Snake;
        Transform deathFace = Canvas.Find("deathFace");
        Host.Execute("play");
        Host.Execute("wait 0.1");
        Assert.InRange(deathFace.localScale.x, 0.01f, 0.99f);
        Host.Execute("wait 0.3");
        Assert.NotSame(old, Snake);
        Assert.Equal(0, Ui.Score);
        string screen = Host.Screen();
        Assert.Contains("score 0,", screen);
        Assert.DoesNotContain("game over", screen);
        Assert.DoesNotContain(Host.Board(), row => row.Contains('X') || row.Contains('B'));
        Assert.True(BeanCell >= 0);
    }

    [Fact]
    public void AnalyticsStartWithTheChannelAndReportBackgroundForegroundAndQuit()
    {
        StringWriter output = new StringWriter();
        TextWriter console = System.Console.Out;
        System.Console.SetOut(output);
        try
        {
            Begin();
            Host.Execute("background");
            Host.Execute("foreground");
            Host.Execute("quit");
        }
        finally
        {
            System.Console.SetOut(console);
        }
        Assert.Equal(new[]
        {
            "Umeng.Analytics.StartWithAppKeyAndChannelId(YOUR_UMENG_APPKEY_APPSTORE, AppStore)",
            "Umeng.Analytics.onPause()",
            "Umeng.Analytics.onResume()",
            "Umeng.Analytics.onKillProcess()"
        }, output.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
        // UGame was made in the logo scene, so finding it here shows it outlived the scene switch.
        Assert.NotNull(Object.FindObjectOfType<UGame>());
    }

    [Fact]
    public void CrawlingSnakeGoesClockwiseRoundTheEdges()
    {
        // The path runs along the top row 191 to 199, down the right side 189 to 9, along the
        // bottom 8 to 0 and up the left side 10 to 190, then on to 191: 57 steps of 0.5 s.
        int[] edge = Enumerable.Range(191, 9)
            .Concat(Enumerable.Range(0, 19).Select(i => 189 - 10 * i))
            .Concat(Enumerable.Range(0, 9).Select(i => 8 - i))
            .Concat(Enumerable.Range(1, 19).Select(i => 10 * i))
            .Concat(new[] { 191 }).ToArray();
        Begin(() => !edge.Contains(BeanCell));
        // The 0.1 s shift makes each half-second wait end midway between steps.
        Host.Execute("wait 0.1");
        List<int> visited = new List<int>();
        foreach (int cell in edge)
        {
            Host.Execute("wait 0.5");
            visited.Add(Head);
        }
        Assert.Equal(edge, visited);
    }

    [Fact]
    public void FallingBlockIsStoppedByTheWallAndABlockBesideAndUpDoesNothing()
    {
        // These are row 17 from column 1 to 9 and column 1 from row 0 to 16. With the bean in
        // column 0, the shed block falls in the channel between the wall and that column.
        int[] blocks = Enumerable.Range(171, 9).Concat(Enumerable.Range(0, 17).Select(r => r * 10 + 1)).ToArray();
        Begin(() => BeanCell % 10 == 0 && BeanCell / 10 >= 2 && BeanCell / 10 <= 16, blocks);
        MoveHeadTo(BeanCell);
        Host.Execute("wait 0.55");
        Assert.True(Snake.blockMove);
        int[] cells = Cells;
        foreach (string dir in new[] { "left", "right", "up" })
        {
            Host.Execute(dir);
            Assert.Equal(cells, Cells);
        }

        // A U whose middle bodies touch the wall, run into a block at 62, is stopped by the wall too.
        Begin(() => Snake.bodyList.Count == 4 && BeanCell % 10 > 2, 62);
        Host.Execute("right");
        MoveHeadTo(51);
        foreach (string dir in new[] { "left", "up", "right", "right" })
        {
            Host.Execute(dir);
        }
        Host.Execute("wait 0.55");
        Assert.Equal(new[] { 61, 60, 50, 51 }, Cells);
        Host.Execute("left");
        Assert.Equal(new[] { 61, 60, 50, 51 }, Cells);

        // A block of one or two bodies resting in the bottom-left corner stays there when pushed on
        // against the wall.
        foreach (int count in new[] { 1, 2 })
        {
            Begin(() => Snake.bodyList.Count == count && BeanCell % 10 > 2, 2);
            MoveHeadTo(0);
            Host.Execute("right");
            Host.Execute("right");
            Host.Execute("wait 0.55");
            Host.Execute("left");
            Host.Execute("left");
            Assert.Equal(0, Cells.Last());
            Body corner = Snake.bodyList.Last();
            Until(() => Head == 190);
            Assert.Same(corner.transform, Snake.grids[0].filledInventory);
        }
    }

    [Fact]
    public void ARowHoldingABeanDoesNotClear()
    {
        Begin(() => BeanCell != 9, 0, 1, 2, 3, 5, 6, 7, 8);
        Place("Prefab/scoreBean", 4).tag = Bean;
        Until(() => Snake.grids[9].filledInventory != null);
        Assert.Equal("BBBBoBBBBB", Host.Board()[19].Substring(3));
        Assert.True(Ui.Score < 500);
    }

    [Fact]
    public void NoBeanIsPlacedUnderABlock()
    {
        Begin(Enumerable.Range(170, 9).Append(169).ToArray());
        // Row 17 from column 0 to 8 and cell 169 cover every cell of rows 0 to 17 except 179.
        Assert.True(BeanCell == 179 || BeanCell >= 180, "bean at " + BeanCell);
    }

    [Fact]
    public void RunningIntoABlockScoresNothingAndDropsOverlappingSegments()
    {
        Begin(() => Snake.bodyList.Count >= 2, 180);
        List<Body> snake = Snake.bodyList.ToList();
        Host.Execute("down");
        Assert.Contains("hit", Host.Screen());
        Assert.True(Snake.switchBlock);
        Host.Execute("wait 0.6");
        // Only the head is left; the bodies that overlapped were destroyed.
        Assert.Equal(new[] { snake[0] }, Snake.bodyList);
        // == null goes through the engine's equality, under which a destroyed object counts as
        // null.
        Assert.All(snake.Skip(1), b => Assert.True(b == null));
        Assert.Equal(0, Ui.Score);
    }

    [Fact]
    public void StepTimeFallsAtEachScoreThreshold()
    {
        Begin();
        // Each threshold cuts the step by 0.05 s, from 0.5 s below 5000 to 0.1 s from 150000 on.
        int[] thresholds = { 5000, 10000, 20000, 30000, 40000, 50000, 65000, 150000 };
        float[] times = { 0.5f, 0.45f, 0.4f, 0.35f, 0.3f, 0.25f, 0.2f, 0.15f, 0.1f };
        for (int i = 0; i < thresholds.Length; i++)
        {
            Ui.Score = thresholds[i] - 1;
            Assert.Equal(times[i], Snake.GetCurMoveTime(), 4);
            Ui.Score = thresholds[i];
            Assert.Equal(times[i + 1], Snake.GetCurMoveTime(), 4);
        }
    }

    [Fact]
    public void BestScoreIsKeptWhenBeaten()
    {
        PlayerPrefs.SetInt("bestScore", 300);
        Begin(LeftColumn);
        // The score is set before the crash so that it beats the stored best of 300.
        Ui.Score = 1200;
        RunIntoTheStack();
        Host.Execute("wait 1.1");
        Assert.Contains("game over: score 1200, best 1200", Host.Screen());
        Assert.Equal(1200, PlayerPrefs.GetInt("bestScore"));
    }
}
