// The start does Unity's part for the game and no more: it builds the scene as Unity would load it
// (art and sound are blank placeholders with names), runs frames, passes typed input, and prints
// the screen. The tests build their scenes here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using BrickGame;
using Hellmade.Sound;
using MarchingBytes;
using Timers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One scene of the game as Unity would load it, and the commands that drive it.
/// </summary>
public class Host
{
    public const float frameTime = 0.02f;
    /// <summary>
    /// The field is this many cells wide and tall; BrickGrid gets these values and ShowField reads
    /// the same constants, so the printed grid matches the one the game builds.
    /// </summary>
    public const int width = 6;
    public const int height = 10;
    public GameManager gameManager;
    public BrickGrid brickGrid;
    public CanvasManager canvasManager;
    public Light blueLight;
    public Light redLight;
    /// <summary>
    /// The arrow object is handed to GameManager, and ShowField reports its position while it is
    /// active.
    /// </summary>
    GameObject arrow;
    /// <summary>
    /// This is the game canvas; Visible hides it whenever a menu canvas is also enabled.
    /// </summary>
    GameObject gameScreen;
    /// <summary>
    /// Canvases are stored in build order, which sets the order in which Show prints them and Press
    /// searches them.
    /// </summary>
    List<GameObject> screens = new List<GameObject>();
    /// <summary>
    /// This collects every screen title plus the rule text, each with both languages, and is handed
    /// to CanvasManager as one array.
    /// </summary>
    List<LanguageInfo> languageInfos = new List<LanguageInfo>();

    /// <summary>
    /// Loads the scene afresh and runs its first frame.
    /// </summary>
    public Host()
    {
        // Reset marks every object of a previous scene destroyed and clears input, the quit flag
        // and the cached PlayerPrefs, so it runs before anything of this scene is made.
        Engine.Reset();
        // Camera.main finds the camera by this tag.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var manager = new GameObject("GameManager");
        gameManager = manager.AddComponent<GameManager>();
        brickGrid = manager.AddComponent<BrickGrid>();
        canvasManager = manager.AddComponent<CanvasManager>();
        var pool = manager.AddComponent<EasyObjectPool>();
        // This looping one-second timer has GameManager.OneSecond as its action.
        manager.AddComponent<GUI_TimersList>().Timers.Add(new Timer(1, Timer.INFINITE, gameManager.OneSecond));
        arrow = new GameObject("arrow");
        Set(gameManager, "arrow", arrow);
        foreach (var script in new Component[] { gameManager, brickGrid })
        {
            // Every non-public AudioClip field of the two scripts gets a clip named after the
            // field; public clip fields are left alone.
            foreach (var field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(AudioClip)))
                field.SetValue(script, new AudioClip { name = field.Name });
        }

        // Enum.GetValues yields the colours in declaration order, so the prefabs come out as red,
        // yellow, blue, green, purple.
        var prefabs = Enum.GetValues<BrickType>().Select(BrickPrefab).ToArray();
        var wall = new GameObject("wall") { tag = "wall" };
        wall.AddComponent<BoxCollider2D>();
        // The wall is a template handed to BrickGrid, so it is kept out of the scene like the
        // brick prefabs.
        Engine.KeepAside(wall);
        Set(brickGrid, "brickPrefabs", prefabs);
        Set(brickGrid, "wall", wall);
        Set(brickGrid, "width", width);
        Set(brickGrid, "height", height);
        // Each pool is named after its prefab, which is the colour name, and holds 12 copies.
        // Because fixedSize stays false, the pool makes another copy when these run out.
        pool.poolInfo = prefabs.Select(p => new PoolInfo { poolName = p.name, prefab = p, poolSize = 12 }).ToArray();

        // The canvases and CanvasManager's fields must exist before the first frame runs the
        // scripts' Start.
        BuildScreens();
        blueLight = new GameObject("blue light").AddComponent<Light>();
        blueLight.gameObject.AddComponent<BlueLightFlicker>();
        redLight = new GameObject("red light").AddComponent<Light>();
        var flicker = redLight.gameObject.AddComponent<RedLightFlicker>();
        // Only the red light gets a timer here: ChangeIntensity is called every 0.1 s.
        redLight.gameObject.AddComponent<GUI_TimersList>().Timers.Add(new Timer(0.1f, Timer.INFINITE, flicker.ChangeIntensity));
        // This first frame runs Start on every new active behaviour, then Update.
        Engine.Frame(frameTime);
    }

    /// <summary>
    /// This builds one colour's template: a brick tagged as TagGroup.brick names it, with physics
    /// parts, spark and mask children, and an energy label. It is kept aside so that only the
    /// pool's copies are in the scene.
    /// </summary>
    GameObject BrickPrefab(BrickType type)
    {
        var prefab = new GameObject(type.ToString()) { tag = "brick" };
        var brick = prefab.AddComponent<Brick>();
        brick.brickType = type;
        prefab.AddComponent<Rigidbody2D>();
        prefab.AddComponent<BoxCollider2D>();
        prefab.AddComponent<SpriteRenderer>();
        Set(brick, "spark", Child(prefab.transform, "spark"));
        Set(brick, "maskObject", Child(prefab.transform, "mask"));
        Label(prefab.transform, "energy");
        Engine.KeepAside(prefab);
        return prefab;
    }

    /// <summary>
    /// The nine canvases of CanvasManager with their texts and buttons.
    /// </summary>
    void BuildScreens()
    {
        var c = canvasManager;
        // Each level's entry is filled in two passes with the same index: its button and cost
        // label come from level select, and its record labels come from the score canvas.
        var levels = new CanvasManager.LevelInfoUI[9];
        c.startCanvas = Screen("start", "主菜单", "Main Menu");
        // Button names are GameManager method names (see Buttons).
        Buttons(c.startCanvas, "LevelSelect", "Setting", "About", "Score", "Quit");
        c.levelSelectCanvas = Screen("level select", "选择关卡", "Select Level");
        // Both gold labels, this one and the one on the score canvas, end up in CanvasManager's
        // gold array.
        var gold = new List<Text> { Label(c.levelSelectCanvas, "gold") };
        for (int i = 0; i < levels.Length; i++)
        {
            // For example, "LevelSet 4" is a button whose click calls LevelSet(4).
            var button = Buttons(c.levelSelectCanvas, "LevelSet " + i)[0];
            levels[i].levelButton = new CanvasManager.LevelButton { button = button, unlockCost = Label(button, "cost") };
        }
        Buttons(c.levelSelectCanvas, "BackToManu");
        c.gameCanvas = Screen("game", "游戏", "Game");
        gameScreen = c.gameCanvas.gameObject;
        c.totalTime = Label(c.gameCanvas, "time");
        c.goal = Label(c.gameCanvas, "score");
        c.nextWave = Label(c.gameCanvas, "next row in");
        c.waveCount = Label(c.gameCanvas, "waves left");
        c.realLevel = Label(c.gameCanvas, "real level");
        Buttons(c.gameCanvas, "Pause");
        c.pauseCanvas = Screen("pause", "暂停", "Paused");
        // Index 3 is SoundSwitch, used below as one of the two sound buttons.
        var pauseButtons = Buttons(c.pauseCanvas, "Play", "ReStart", "RuleTip", "SoundSwitch", "BackToManu");
        c.ruleTipCanvas = Screen("rule tip", "规则", "Rules");
        languageInfos.Add(new LanguageInfo { infoText = Label(c.ruleTipCanvas, "rule"), chinese = "点击一块亮的砖，再点击一次把它射到对面；三块以上同色相连就会消除。", english = "Click a bright brick, click again to shoot it to the other side; three or more touching bricks of one colour clear." });
        Buttons(c.ruleTipCanvas, "BackToPause");
        c.gameOverCanvas = Screen("game over", "游戏结束", "Game Over");
        c.finalResult = Label(c.gameOverCanvas, "result");
        c.finalTime = Label(c.gameOverCanvas, "time");
        c.finalGoal = Label(c.gameOverCanvas, "score");
        c.awardGold = Label(c.gameOverCanvas, "gold won");
        Buttons(c.gameOverCanvas, "ReStart", "BackToManu");
        c.settingCanvas = Screen("setting", "设置", "Settings");
        var settingButtons = Buttons(c.settingCanvas, "LanguageTrans", "SoundSwitch", "BackToManu");
        // The label is a child of the LanguageTrans button.
        c.languageButton = Label(settingButtons[0], "label");
        c.aboutCanvas = Screen("about", "关于", "About");
        Buttons(c.aboutCanvas, "BackToManu");
        c.scoreCanvas = Screen("score", "记录", "Records");
        gold.Add(Label(c.scoreCanvas, "gold"));
        for (int i = 0; i < levels.Length; i++)
        {
            // A record row is a plain child holding three labels; it has no button.
            var row = Child(c.scoreCanvas, "level " + i).transform;
            levels[i].maxLevel = Label(row, "real level");
            levels[i].bestScore = Label(row, "score");
            levels[i].maxTime = Label(row, "time");
        }
        Buttons(c.scoreCanvas, "BackToManu");
        c.gold = gold.ToArray();
        // These are the two SoundSwitch buttons: the one on pause and the one on settings.
        c.sound = new[] { pauseButtons[3], settingButtons[1] };
        c.languageInfos = languageInfos.ToArray();
        Set(c, "LevelInfoUIs", levels);
        // The sprites have names so that Show can print which one a button shows.
        Set(c, "soundOn", new Sprite { name = "soundOn" });
        Set(c, "soundOff", new Sprite { name = "soundOff" });
    }

    Canvas Screen(string name, string chinese, string english)
    {
        var screen = new GameObject(name);
        screens.Add(screen);
        // The title label carries both texts; the language switch chooses between them.
        languageInfos.Add(new LanguageInfo { infoText = Label(screen.transform, "title"), chinese = chinese, english = english });
        return screen.AddComponent<Canvas>();
    }

    /// <summary>
    /// Each button's onClick calls the GameManager callback it is named after, with the number
    /// after the name as argument.
    /// </summary>
    Button[] Buttons(Component parent, params string[] names)
    {
        // The name is split on spaces. The first word is looked up as a public GameManager method,
        // and each further word is parsed as an int argument when the button is clicked.
        return names.Select(name =>
        {
            var button = Child(parent, name).AddComponent<Button>();
            // Show and CanvasManager read the image's sprite, so each button gets one.
            button.image = button.gameObject.AddComponent<Image>();
            var words = name.Split(' ');
            var callback = typeof(GameManager).GetMethod(words[0]);
            button.onClick.AddListener(() => callback.Invoke(gameManager, words.Skip(1).Select(w => (object)int.Parse(w)).ToArray()));
            return button;
        }).ToArray();
    }

    static Text Label(Component parent, string name)
    {
        return Child(parent, name).AddComponent<Text>();
    }

    static GameObject Child(Component parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// Sets a serialized field, private ones too, as Unity's loader does.
    /// </summary>
    static void Set(object script, string field, object value)
    {
        // Inherited private fields are not found with these flags; only those declared on the
        // script's own type, or public ones, are.
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(script, value);
    }

    /// <summary>
    /// The enabled canvases. The menus cover the whole screen and are drawn over the game canvas,
    /// so that one is seen only alone.
    /// </summary>
    IEnumerable<GameObject> Visible()
    {
        // Canvases are kept in build order. For example, with pause and game both enabled, only
        // pause is returned; with game alone, game is returned.
        var up = screens.Where(s => s.GetComponent<Canvas>().enabled).ToList();
        return up.Count > 1 ? up.Where(s => s != gameScreen) : up;
    }

    static IEnumerable<(GameObject part, int depth)> Parts(GameObject parent, int depth)
    {
        // The walk is depth first: each child is followed by all of its descendants, with one more
        // depth per level. Press starts at 0; Show starts at 1 so every part is indented.
        return parent.transform.Cast<Transform>().SelectMany(t => new[] { (t.gameObject, depth) }.Concat(Parts(t.gameObject, depth + 1)));
    }

    /// <summary>
    /// Runs one command line and returns what it prints.
    /// </summary>
    public string Run(string line)
    {
        // Empty entries are dropped, so a blank line gives no words, hits the null case and prints
        // nothing.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    return "";
                case "press":
                    return Press(string.Join(" ", words.Skip(1)));
                case "show":
                    return Show();
                case "wait":
                    // The seconds are rounded to whole frames: wait 0.5 runs 25 frames, and a
                    // negative time runs none.
                    for (int i = (int)Math.Round(Number(words[1]) / frameTime); i > 0; i--)
                        Engine.Frame(frameTime);
                    return "";
                case "click":
                case "mouse":
                case "touch":
                    // A missing coordinate throws IndexOutOfRangeException and a non-number throws
                    // FormatException; both end in the help text.
                    var point = new Vector2(Number(words[1]), Number(words[2]));
                    Input.mousePosition = point;
                    // Only click releases the mouse button; mouse just moves the pointer, and
                    // touch also adds one Began touch. Engine.Frame clears the release and the
                    // touches after this one frame.
                    Input.mouseButtonUp = words[0] == "click";
                    if (words[0] == "touch")
                        Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = point } };
                    Engine.Frame(frameTime);
                    return "";
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
        }
        return "commands: press NAME [N], click X Y, mouse X Y, touch X Y, wait S, show\n";
    }

    static float Number(string word)
    {
        // Invariant culture makes "0.5" parse the same under any locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Clicks a button on a visible canvas when it is interactable, then runs one frame.
    /// </summary>
    string Press(string name)
    {
        // The first matching button in canvas order, then depth-first order, wins. Under a menu
        // the game canvas is hidden, so its Pause button cannot be found there.
        var button = Visible().SelectMany(s => Parts(s, 0)).Select(p => p.part.GetComponent<Button>()).FirstOrDefault(b => b != null && b.gameObject.name == name);
        if (button == null)
            return "no button " + name + " on the screen\n";
        if (!button.interactable)
            return name + " is greyed out\n";
        // The listeners run, then one frame lets the scripts' Update react.
        button.onClick.Invoke();
        Engine.Frame(frameTime);
        return "";
    }

    /// <summary>
    /// Each visible canvas with its texts and buttons, the field while the game canvas is seen,
    /// the lights and the volume.
    /// </summary>
    public string Show()
    {
        var text = new StringBuilder();
        foreach (var screen in Visible())
        {
            text.AppendLine("== " + screen.name + " ==");
            foreach (var (part, depth) in Parts(screen, 1))
            {
                var button = part.GetComponent<Button>();
                var label = part.GetComponent<Text>();
                // Each level adds two spaces of indent, and buttons are shown in brackets.
                text.Append(new string(' ', 2 * depth) + (button ? "[" + part.name + "]" : part.name));
                if (button && !button.interactable)
                    text.Append(" greyed");
                if (button && button.image.sprite)
                    text.Append(" " + button.image.sprite.name);
                text.AppendLine(label ? ": " + label.text : "");
            }
            if (screen == gameScreen)
                ShowField(text);
        }
        // Invariant culture with two decimals, for example "lights: blue 1.00, red 0.35; volume
        // 1".
        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "lights: blue {0:0.00}, red {1:0.00}; volume {2}", blueLight.intensity, redLight.intensity, EazySoundManager.GlobalVolume));
        return text.ToString();
    }

    /// <summary>
    /// A character a cell from the top row down: the colour's first letter, upper case when the
    /// brick can be moved, # when masked, . when empty.
    /// </summary>
    void ShowField(StringBuilder text)
    {
        // Rows are printed from the top (y = 9) down, so row 0 is at the bottom, as y grows upward
        // in the world.
        for (int y = height - 1; y >= 0; y--)
        {
            // Taking y % 10 keeps each row label to one digit.
            text.Append("  " + y % 10 + " ");
            for (int x = 0; x < width; x++)
            {
                // The cell is probed at world point (x, y).
                var cell = Physics2D.OverlapPoint(new Vector2(x, y));
                var brick = cell ? cell.GetComponent<Brick>() : null;
                // The colours' first letters r, y, b, g and p are distinct. For example, a red
                // brick prints R when it can move, r when it cannot, and # when masked.
                var letter = brick == null ? '.' : brick.mask ? '#' : brick.brickType.ToString()[0];
                text.Append(brick != null && brick.move && !brick.mask ? char.ToUpper(letter) : letter);
            }
            text.AppendLine();
        }
        // This prints a column ruler under the grid, 0 to 5.
        text.AppendLine("    " + string.Concat(Enumerable.Range(0, width).Select(x => x % 10)));
        if (arrow.activeSelf)
            text.AppendLine($"  arrow at {arrow.transform.position.x} {arrow.transform.position.y}, pointing {(arrow.transform.eulerAngles.x < 0 ? "down" : "up")}");
    }
}
