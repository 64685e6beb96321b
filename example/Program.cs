// The start: it does the host's part that Unity's editor and player would do. It registers blank
// placeholder sprites, silent clips, the two prefabs and the scenes "logo" and "game", loads "logo",
// then reads commands from standard input, one a line, turns them into touches, clicks, the app's
// pause and quit and frames, and prints the screen as text after each.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Printed by Execute for any line it can't match, including an empty line or a known word with
    /// the wrong number of arguments.
    /// </summary>
    public const string Commands = "commands: up, down, left, right, hold DIR SECONDS, wait SECONDS, pause, switch, play, background, foreground, quit";
    /// <summary>
    /// Start registers this sprite under Texture/, and Board marks X wherever a renderer shows a
    /// sprite of this name, so both uses must stay the same.
    /// </summary>
    const string DeathBlock = "灰色砖块";
    /// <summary>
    /// These are set by the scene builders and read by Screen, Board, Press and Click; the game
    /// fields only hold while the scene is game, and logoImages only while it is logo.
    /// </summary>
    static Image[] logoImages;
    static Transform board;
    static Transform canvas;
    static SpriteRenderer background;
    static AudioSource audio;

    static void Main()
    {
        Start();
        System.Console.WriteLine(Screen());
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            // Execute returns false only after it has sent quit, so the loop returns here without
            // the Player.Quit below, which runs only when input ends.
            if (!Execute(line))
            {
                return;
            }
            System.Console.WriteLine(Screen());
        }
        Player.Quit();
    }

    /// <summary>
    /// Registers the assets and both scenes and loads "logo".
    /// </summary>
    public static void Start()
    {
        // Reset comes first, so Start can be called again and begins from an empty player with the
        // clock at 0.
        Player.Reset();
        for (int i = 0; i < 28; i++)
        {
            // The "00" format pads to two digits: i = 5 gives skin_05 and block_05, while eyes and
            // mouths stay unpadded, as eye_5.
            AddSprite("Texture/Skin/skin_" + i.ToString("00"));
            AddSprite("Texture/Block/block_" + i.ToString("00"));
        }
        for (int i = 0; i < 12; i++)
        {
            AddSprite("Texture/Eye/eye_" + i);
        }
        for (int i = 0; i < 8; i++)
        {
            AddSprite("Texture/Mouth/mouth_" + i);
        }
        AddSprite("Texture/" + DeathBlock);
        AddSprite("Texture/暂停按钮");
        AddSprite("Texture/开始按钮");
        foreach (string clip in new[] { "hit", "eatBean", "blockHit", "linePop" })
        {
            Player.AddAsset("Music/" + clip, new AudioClip(clip));
        }

        // The body prefab is a root whose own renderer is off, with face under skin; Board counts
        // snake only by the skin renderer. AddAsset takes the prefab out of the scene, so it is
        // never woken.
        GameObject body = new GameObject("body");
        body.AddComponent<SpriteRenderer>().enabled = false;
        body.AddComponent<Body>();
        GameObject face = Child(Child(body, "skin", typeof(SpriteRenderer)), "face");
        Child(face, "mouth", typeof(SpriteRenderer));
        Child(face, "eye", typeof(SpriteRenderer));
        Player.AddAsset("Prefab/body", body);
        GameObject bean = new GameObject("scoreBean");
        bean.tag = "Bean";
        bean.AddComponent<SpriteRenderer>();
        Player.AddAsset("Prefab/scoreBean", bean);

        // SwitchScene runs the builder and only then wakes the new behaviours, so every component
        // built below exists before any Awake.
        Player.AddScene("logo", BuildLogo);
        Player.AddScene("game", BuildGame);
        Player.SwitchScene("logo");
    }

    static void BuildLogo()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        new GameObject("UGame").AddComponent<UGame>();
        new GameObject("UmengManager").AddComponent<UmengManager>();
        GameObject logoCanvas = new GameObject("Canvas");
        logoCanvas.AddComponent<Canvas>();
        LogoUI logo = logoCanvas.AddComponent<LogoUI>();
        // Nine transparent images sit 60 apart on one row: i = 0 is at x = -240 and i = 8 at x =
        // 240.
        logoImages = new Image[9];
        for (int i = 0; i < logoImages.Length; i++)
        {
            logoImages[i] = Child(logoCanvas, "logo_" + i, typeof(Image)).GetComponent<Image>();
            logoImages[i].color = new Color(1f, 1f, 1f, 0f);
            logoImages[i].transform.localPosition = new Vector3(-240f + 60f * i, 0f);
        }
        // Set as Unity's serializer sets the scene's private serialized field.
        typeof(LogoUI).GetField("img_ShakeArr", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(logo, logoImages);
    }

    /// <summary>
    /// The board's object comes before the Canvas, so SnakeManager wakes before UI.
    /// </summary>
    static void BuildGame()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // Every clip played through this source is noted in playedClips, which Screen prints.
        audio = camera.AddComponent<AudioSource>();
        GameObject bg = new GameObject("background");
        background = bg.AddComponent<SpriteRenderer>();
        board = Child(bg, "board", typeof(SpriteRenderer), typeof(SnakeManager)).transform;
        // lineEffect is a board child like the cells, so Board has to skip it by name; it starts
        // inactive.
        Child(board.gameObject, "lineEffect", typeof(SpriteRenderer)).SetActive(false);

        GameObject ui = new GameObject("Canvas");
        ui.AddComponent<Canvas>();
        ui.AddComponent<UI>();
        canvas = ui.transform;
        Child(ui, "pauseBtn", typeof(Image), typeof(Button)).GetComponent<Image>().sprite = (Sprite)Resources.Load("Texture/暂停按钮", typeof(Sprite));
        Child(Child(ui, "score", typeof(Image)), "Text", typeof(Text)).GetComponent<Text>().text = "0";
        Child(ui, "switchBtn", typeof(Button));
        // Both layouts get one DirPress per DirPointer value, named after it; Press looks a child
        // up by the command word with a capital first letter, so "left" needs a child named Left.
        foreach (string layout in new[] { "dirBtn", "dirBtnCross" })
        {
            GameObject pad = Child(ui, layout);
            foreach (DirPress.DirPointer dir in System.Enum.GetValues<DirPress.DirPointer>())
            {
                Child(pad, dir.ToString(), typeof(DirPress)).GetComponent<DirPress>().dirPointer = dir;
            }
        }
        GameObject deathFace = Child(ui, "deathFace", typeof(DeathFace));
        Child(Child(deathFace, "bestScore"), "Text", typeof(Text));
        Child(Child(deathFace, "score"), "Text", typeof(Text));
        Child(deathFace, "playBtn", typeof(Button));
        // The panel starts hidden; Screen prints game over only while it is active itself, and
        // Click refuses play while it is hidden.
        deathFace.SetActive(false);
    }

    static void AddSprite(string path)
    {
        // The sprite is named after the last path part: Texture/Eye/eye_3 gives eye_3, the name
        // that Screen prints and Board compares.
        Player.AddAsset(path, new Sprite(path.Substring(path.LastIndexOf('/') + 1)));
    }

    /// <summary>
    /// Makes a named child of parent with the given components added in order; with none it gives
    /// an empty node, such as a button layout.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        foreach (System.Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>
    /// Carries out one command line; false when the app quits. A wrong command prints the list of
    /// commands and changes nothing.
    /// </summary>
    public static bool Execute(string line)
    {
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        float seconds = 0f;
        // timed holds when the last word is a non-negative invariant number: "wait 0.5" gives 0.5,
        // while "wait -1" or "wait 0,5" fails and falls through to the list.
        bool timed = words.Length > 1 && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f;
        switch (words.Length == 0 ? "" : words[0])
        {
            case "up":
            case "down":
            case "left":
            case "right":
                if (words.Length == 1)
                {
                    Press(words[0], 0f);
                    return true;
                }
                break;
            case "hold":
                // hold needs exactly a direction and a time: "hold left 1" holds Left for 60
                // frames.
                if (words.Length == 3 && timed && "up down left right".Split(' ').Contains(words[1]))
                {
                    Press(words[1], seconds);
                    return true;
                }
                break;
            case "wait":
                if (words.Length == 2 && timed)
                {
                    Player.Run(seconds);
                    return true;
                }
                break;
            case "pause":
            case "switch":
            case "play":
                if (words.Length == 1)
                {
                    // play is the game-over panel's button; pause and switch map to pauseBtn and
                    // switchBtn.
                    Click(words[0] == "play" ? "deathFace/playBtn" : words[0] + "Btn");
                    return true;
                }
                break;
            case "background":
            case "foreground":
                if (words.Length == 1)
                {
                    Player.Pause(words[0] == "background");
                    return true;
                }
                break;
            case "quit":
                if (words.Length == 1)
                {
                    Player.Quit();
                    return false;
                }
                break;
        }
        System.Console.WriteLine(Commands);
        return true;
    }

    /// <summary>
    /// Presses the direction button of the layout shown for the given time (a tap lasts a frame);
    /// the time passes on any screen.
    /// </summary>
    static void Press(string dir, float seconds)
    {
        Transform layout = Layout();
        DirPress press = layout == null ? null : layout.Find(char.ToUpper(dir[0]) + dir.Substring(1)).GetComponent<DirPress>();
        if (press == null)
        {
            System.Console.WriteLine("no direction buttons on this screen");
        }
        // The button goes down, then the frames run, then it comes up, so the DirPress sees it
        // held through every frame; the time passes even with no button.
        press?.OnPointerDown(new PointerEventData());
        // A tap lasts one frame because seconds 0 becomes 1/60. Run rounds seconds × 60, so hold
        // 0.5 gives 30 frames and hold 0.02 gives 1.
        Player.Run(System.Math.Max(seconds, 1f / 60f));
        press?.OnPointerUp(new PointerEventData());
    }

    static void Click(string path)
    {
        Transform button = Player.sceneName == "game" ? canvas.Find(path) : null;
        // activeInHierarchy is also false for children of hidden panels, such as playBtn while
        // deathFace is off.
        if (button == null || !button.gameObject.activeInHierarchy)
        {
            System.Console.WriteLine("that button is not on the screen");
            return;
        }
        button.GetComponent<Button>().onClick.Invoke();
        // One frame runs after the click, so the Updates and the destroys it queued take effect
        // before the screen is printed.
        Player.Frame();
    }

    static Transform Layout()
    {
        if (Player.sceneName != "game")
        {
            return null;
        }
        Transform dirBtn = canvas.Find("dirBtn");
        return dirBtn.gameObject.activeSelf ? dirBtn : canvas.Find("dirBtnCross");
    }

    /// <summary>
    /// The scene and time; the logo images, or the game's texts, buttons, colour, board (row 19,
    /// the spawn row, on top), sounds since the last screen and the game-over panel.
    /// </summary>
    public static string Screen()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("scene " + Player.sceneName + ", time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
        if (Player.sceneName == "logo")
        {
            for (int i = 0; i < logoImages.Length; i++)
            {
                Vector3 p = logoImages[i].transform.position;
                s.AppendLine(string.Format(CultureInfo.InvariantCulture, "image {0} at ({1:0.0}, {2:0.0}) alpha {3:0.00}", i, p.x, p.y, logoImages[i].color.a));
            }
            return s.ToString();
        }
        Color c = background.color;
        s.AppendLine("score " + canvas.Find("score/Text").GetComponent<Text>().text + ", pause button " + canvas.Find("pauseBtn").GetComponent<Image>().sprite.name + ", layout " + Layout().gameObject.name);
        s.AppendLine(string.Format(CultureInfo.InvariantCulture, "background ({0:0.000}, {1:0.000}, {2:0.000})", c.r, c.g, c.b));
        foreach (string row in Board())
        {
            s.AppendLine(row);
        }
        s.AppendLine("sounds: " + string.Join(", ", audio.playedClips));
        audio.playedClips.Clear();
        Transform deathFace = canvas.Find("deathFace");
        if (deathFace.gameObject.activeSelf)
        {
            s.AppendLine("game over: score " + deathFace.Find("score/Text").GetComponent<Text>().text + ", best " + deathFace.Find("bestScore/Text").GetComponent<Text>().text);
        }
        return s.ToString();
    }

    /// <summary>
    /// The 20 rows of 10 cells, row 19 first: S snake skin, B block, X grey block, o bean, . empty.
    /// </summary>
    public static string[] Board()
    {
        // The order sets priority when two objects share a cell: a mark replaces only marks
        // earlier in this string, so S beats X, B and o.
        const string marks = ".oBXS";
        char[][] cells = new char[20][];
        for (int row = 0; row < cells.Length; row++)
        {
            cells[row] = new string('.', 10).ToCharArray();
        }
        for (int i = 0; i < board.childCount; i++)
        {
            Transform t = board.GetChild(i);
            Transform skin = t.Find("skin");
            SpriteRenderer r = t.GetComponent<SpriteRenderer>();
            // A cell is S if the object has a skin child with its renderer on. It is empty for
            // lineEffect or a hidden renderer, as on a body whose skin is off. Otherwise it is o
            // by tag, X by sprite name, else B.
            char mark = skin != null && skin.GetComponent<SpriteRenderer>().enabled ? 'S'
                : t.gameObject.name == "lineEffect" || !r.enabled ? '.'
                : t.CompareTag("Bean") ? 'o'
                : r.sprite != null && r.sprite.name == DeathBlock ? 'X' : 'B';
            // Cells are 0.8 apart from x = -3.2 and y = -8, so x = 4.0 gives (4.0 + 3.2) / 0.8 =
            // 9, and y = 7.2 gives row 19. Rounding absorbs float error, and positions outside 10
            // × 20 are dropped.
            int column = (int)System.Math.Round((t.localPosition.x + 3.2f) / 0.8f);
            int rowIndex = (int)System.Math.Round((t.localPosition.y + 8f) / 0.8f);
            if (column >= 0 && column < 10 && rowIndex >= 0 && rowIndex < 20 && marks.IndexOf(mark) > marks.IndexOf(cells[rowIndex][column]))
            {
                cells[rowIndex][column] = mark;
            }
        }
        string[] rows = new string[20];
        for (int row = 0; row < 20; row++)
        {
            // The rows are reversed so that row 19 comes first, each prefixed with its two-digit
            // number, as "19 ....S.....".
            rows[row] = (19 - row).ToString("00") + " " + new string(cells[19 - row]);
        }
        return rows;
    }
}
