/*
 * Runs a brick-shooting game as a state machine driven from Update, which reads touch and mouse
 * input into a PlayerInput each frame. A round runs from start through standby, move, then shot or
 * back, then gridUpdate and back to standby. Waves of bricks are queued by the once-per-second
 * OneSecond tick and spawned by NextWave on BrickGrid. Over writes records and gold into
 * PlayerInfo. UI buttons call the public methods, which swap canvases and change gameState. Pause
 * saves the current state and Play restores it.
 */
using BrickGame;
using Hellmade.Sound;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    BrickGrid brickGrid;
    CanvasManager canvasManager;

    /// <summary>
    /// Shown at the brick's opposing point while a brick is dragged, and hidden again in back, shot
    /// and Start.
    /// </summary>
    [SerializeField] GameObject arrow;
    
    /// <summary>
    /// Replaced by a fresh TimeClock in every GameInit.
    /// </summary>
    public TimeClock timeClock;

    /// <summary>
    /// Difficulty within a round, raised by NextWave from 0 up to 15. It is separate from level.
    /// </summary>
    int realLevel = 0;
    /// <summary>
    /// Waves left before realLevel rises.
    /// </summary>
    int waveCount;
    int goal;
    /// <summary>
    /// Waves waiting to spawn: OneSecond adds one per finished countdown and NextWave spawns one
    /// per frame.
    /// </summary>
    int nextWave;
    /// <summary>
    /// Index into info.levelDatas, chosen in LevelSet.
    /// </summary>
    int level;
    /// <summary>
    /// Seconds between waves, set from level in GameInit.
    /// </summary>
    int countDown = 12;
    /// <summary>
    /// Flipped after every wave so spawns alternate sides.
    /// </summary>
    bool setSide = true;

    GameObject target;

    /// <summary>
    /// Starts paused, so nothing moves until ReStart sets start.
    /// </summary>
    GameState gameState = GameState.pause;
    /// <summary>
    /// The state that Pause interrupted, restored by Play so a drag or shot under way goes on.
    /// </summary>
    GameState pausedState = GameState.standby;

    [SerializeField] AudioClip clickAudio;
    [SerializeField] AudioClip bgmAudio;
    [SerializeField] AudioClip shotAudio;
    [SerializeField] AudioClip crashAudio;
    [SerializeField] AudioClip  winAudio;
    [SerializeField] AudioClip loseAudio;
    [SerializeField] AudioClip energyAudio;
    [SerializeField] AudioClip coinAudio;


    int energyId;
    int coinId;
    int winId;
    int loseId;
    int clickId;
    int bgmId;
    int shotId;
    int crashId;
    Audio gameAudio;

    private PlayerInfo info = new PlayerInfo();


    // Start is called before the first frame update
    void Start()
    {
        // Must run before GameInit, which hands info to canvasManager.Init.
        info.Load();
       
        brickGrid = GetComponent<BrickGrid>();
        canvasManager = GetComponent<CanvasManager>();
        GameInit();
        AudioClipInit();
        arrow.SetActive(false);
        canvasManager.startCanvas.enabled = true;
    }

    void AudioClipInit()
    {
        clickId = EazySoundManager.PrepareSound(clickAudio);
        coinId = EazySoundManager.PrepareSound(coinAudio);
        energyId = EazySoundManager.PrepareSound(energyAudio);
        winId = EazySoundManager.PrepareSound(winAudio);
        loseId = EazySoundManager.PrepareSound(loseAudio);
        bgmId = EazySoundManager.PrepareMusic(bgmAudio,1,true,true);
        shotId = EazySoundManager.PrepareSound(shotAudio);
        crashId = EazySoundManager.PrepareSound(crashAudio);

        gameAudio = EazySoundManager.GetAudio(bgmId);
        // gameAudio holds the music until the first sound effect reassigns it.
        gameAudio.Play();
    }

    void MobileDevice(PlayerInput playerInput)
    {
        if (Input.touchCount > 0)
        {
            Touch touch0 = Input.GetTouch(0);
            // Both Began and Ended count, so one tap yields a click on press and another on
            // release.
            if (touch0.phase == TouchPhase.Began || touch0.phase == TouchPhase.Ended)
            {
                playerInput.click = true;
            }
            playerInput.position = touch0.position;
        }
    }

    void MouseDevice(PlayerInput playerInput)
    {
        if (Input.GetMouseButtonUp(0))
        {
            playerInput.click = true;
        }
        // This runs after MobileDevice and always assigns position, so the mouse position replaces
        // any touch position. Click is only ever set true, so either source raises it.
        playerInput.position = Input.mousePosition;
    }

    void Update()
    {
        //创建玩家鼠标、手机控制对象
        PlayerInput playerInput = new PlayerInput();
        MobileDevice(playerInput);
        MouseDevice(playerInput);

        GamePlaying(playerInput);
    }

    public void OneSecond()
    {
        // Ticks are ignored while paused, so the clock and the wave timer freeze.
        if (gameState == GameState.pause) { return; }
        //计时：
        timeClock.OneSecond();
        canvasManager.totalTime.text = timeClock.TimeInfo();
        //倒计时
        canvasManager.nextWave.text = timeClock.countdown.ToString();
        // TimeClock decrements before this check. With countDown 9, the reset and the extra wave
        // come on the 9th tick after the last reset, and the display shows 0 on that tick.
        if(timeClock.countdown == 0)
        {
            timeClock.countdown = countDown;
            nextWave++;
        }
    }

    void GameInit()
    {
        brickGrid.Reset(level);
        // Levels 0, 3 and 6 give 12 seconds, levels 1, 4 and 7 give 9, and every other level gives
        // 6.
        if(level == 0 || level == 3 || level == 6)
        {
            countDown = 12;
        }
        else if(level == 1 || level == 4 || level == 7)
        {
            countDown = 9;
        }
        else
        {
            countDown = 6;
        }
        timeClock = new TimeClock(countDown);
        canvasManager.Init(info);
        canvasManager.gameCanvas.enabled = true;
        goal = 0;
        waveCount = 0;
        realLevel = 0;
        // Two queued waves spawn over the first two unpaused frames.
        nextWave = 2;
        gameState = GameState.pause;
    }

    float RealLevelOdds(int realLevel)
    {
        // For example, realLevel 4 gives 0.05 + 0.1 = 0.15. NextWave caps realLevel at 15, so its
        // largest value gives 0.425.
        var result =  0.05f + 0.05f*realLevel/2;
        if (result > 0.5f)
        {
             result = 0.5f;
        }
        return result;
    }

    int WaveCount(int realLevel)
    {
        // Uses integer division: realLevel 1 to 3 gives 6, 4 to 6 gives 7, and 15 gives 10.
        return  6 + (realLevel-1)/3;
    }

    void NextWave()
    {
        // Spawns at most one wave per call, so a backlog drains one wave per frame.
        if(nextWave>0)
        {
            waveCount--;
            var odds = RealLevelOdds(realLevel);
            if(realLevel<2)
            {
                // Real levels 0 and 1 get zero odds, so BrickSet's last argument is then -0.05.
                odds = 0f;
            }
            brickGrid.BrickSet(setSide,odds,odds-0.05f);
            setSide = !setSide;
            nextWave--;
        }
        // On the first call after GameInit, waveCount goes from 0 to -1, then realLevel goes from
        // 0 to 1 and waveCount becomes 6.
        if(waveCount<=0)
        {
            if(realLevel < 15)
            {
                realLevel++;
            }
            canvasManager.realLevel.text = realLevel.ToString();
            waveCount = WaveCount(realLevel);
        }
        canvasManager.waveCount.text = waveCount.ToString();
    }

    void GamePlaying(PlayerInput playerInput)
    {
        // NextWave runs before the switch, so on the start frame it still sees the previous
        // round's counters until GameInit resets them later in the same frame.
        if (gameState != GameState.pause) { NextWave(); }
        Brick brick;
        switch (gameState)
        {
            case GameState.start:
                GameInit();
                gameState = GameState.standby;
                break;
            case GameState.standby:
                if (playerInput.click)
                {
                    gameAudio = EazySoundManager.GetAudio(clickId);
                    // target stays set after standby, because move, back and shot all read it.
                    target = brickGrid.BrickSelected(Camera.main.ScreenToWorldPoint(playerInput.position));
                    if (target)
                    {
                        // A hit on anything not tagged brick keeps standby and plays only the
                        // click sound. A brick with energy swaps in the energy sound.
                        if (target.CompareTag(TagGroup.brick.ToString()))
                        {
                            if (target.GetComponent<Brick>().energy > 0)
                            {
                                gameAudio = EazySoundManager.GetAudio(energyId);
                            }
                            gameState = GameState.move;
                        }
                    }
                    gameAudio.Play();
                }
                break;
            case GameState.move:
                target.GetComponent<Brick>().Move(Camera.main.ScreenToWorldPoint(playerInput.position));
                brick = target.GetComponent<Brick>();
                var position = brick.OpposingPoint();
                // The arrow is moved only when the opposing point changes.
                if (position != (Vector2)arrow.transform.position)
                {
                    ArrowInit(position,brick.upSide);
                }
                if (playerInput.click)
                {
                    gameAudio = EazySoundManager.GetAudio(shotId);
                    gameAudio.Play();
                    // The result of Shot decides whether the brick is followed as a shot or as a
                    // return.
                    if (brick.Shot())
                    {
                        gameState = GameState.shot;
                    }
                    else
                    {
                        gameState = GameState.back;
                    }
                }
                break;
            case GameState.back:
                if (target && target.CompareTag(TagGroup.brick.ToString()))
                {
                    brick = target.GetComponent<Brick>();
                    var size = (brick.collider2.transform.position - brick.gridPosition).sqrMagnitude;
                    // Squared distances are compared, which avoids a square root. Back ends once
                    // collider2 is within one brickSize of the grid slot.
                    if (size < Brick.brickSize * Brick.brickSize)
                    {
                        arrow.SetActive(false);
                        brick.state = BrickState.standby;
                        gameState = GameState.gridUpdate;
                    }
                }
                break;
            case GameState.shot:
                if (target && target.CompareTag(TagGroup.brick.ToString()))
                {
                    brick = target.GetComponent<Brick>();
                    var size = (brick.collider2.transform.position - brick.gridPosition).sqrMagnitude;
                    // A shot ends only when collider2 is essentially on its grid position, with
                    // squared distance below Epsilon. This is a much tighter test than back uses.
                    if (size < Mathf.Epsilon)
                    {
                        brick.state = BrickState.standby;
                        brick.moveAction = null;
                        arrow.SetActive(false);
                       
                        // The count of removed bricks is added to goal, and the crash sound plays
                        // only when it is above zero.
                        var count = brickGrid.BrickRemove(target, brick.brickType, 3);
                        if(count>0)
                        {
                            gameAudio = EazySoundManager.GetAudio(crashId);
                            gameAudio.Play();
                        }
                        goal += count;
                        canvasManager.goal.text = goal.ToString();
                        gameState = GameState.gridUpdate;
                    }
                }
                break;
            case GameState.gridUpdate:
                // Standby is set before IsOver so that Over can overwrite it with pause.
                gameState = GameState.standby;
                brickGrid.GridSnap();
                if (brickGrid.IsOver())
                {
                    Over();
                }
                break;

            case GameState.pause:
                break;
            case GameState.over:
                break;
            default:
                break;
        }
    }

    void ArrowInit(Vector2 position,bool upSide)
    {
        arrow.transform.position = position;
        Vector3 rotation;
        if (upSide)
        {
            // The arrow turns -90 or 90 degrees about x, depending on upSide.
            rotation = new Vector3(-90, 0, 0);
        }
        else
        {
            rotation = new Vector3(90, 0, 0);
        }
        arrow.transform.eulerAngles = rotation;
        arrow.SetActive(true); 
    }

    public int AwardGold()
    {
        // For example, goal 50, level 0 and realLevel 4 give 50 × (5 × 0.01 + 0.1) = 7.5,
        // truncated to 7.
        return (int)(goal * ((level + 1 + realLevel) * 0.01f + 0.1f));
    }

    public void Pause()
    {
        ClickAudio();
        canvasManager.gameCanvas.enabled = false;
        canvasManager.pauseCanvas.enabled = true;
        // Calling Pause while already paused stores pause itself, so Play then leaves the game
        // paused.
        pausedState = gameState;
        gameState = GameState.pause;
    }

    public void Over()
    {
        canvasManager.finalGoal.text = goal.ToString();
        canvasManager.finalTime.text = timeClock.TimeInfo();
        // Later checks overwrite the message, so Best Time beats Best Level and Best Level beats
        // Best Score. Each record is still updated on its own.
        string score = "Keep trying...";
        if (goal > info.levelDatas[level].bestScore)
        {
            info.levelDatas[level].bestScore = goal;
            score = "Best Score!";
        }
        if(realLevel > info.levelDatas[level].maxRealLevel)
        {
            info.levelDatas[level].maxRealLevel = realLevel;
            score = "Best Level!";
        }
        var maxTime = timeClock.TotalTime();
        if (maxTime>info.levelDatas[level].maxTimeCount)
        {
            info.levelDatas[level].maxTimeCount= maxTime;
            score = "Best Time!";
        }
        var award = AwardGold();
        canvasManager.awardGold.text = award.ToString();
        // Records and gold change only in memory here. Quit is where info.Save runs.
        info.gold += award;
        canvasManager.finalResult.text = score;
        gameAudio = EazySoundManager.GetAudio(winId);   
        canvasManager.LevelInfoUpDate(info);
        gameAudio.Play();
        canvasManager.AllCanvasClose();
        canvasManager.gameOverCanvas.enabled = true;
        // goal is reset so that a later BackToManu goes to the menu instead of calling Over again.
        goal = 0;
        gameState = GameState.pause;
    }

    public void Play()
    {
        ClickAudio();
        canvasManager.gameCanvas.enabled = true;
        canvasManager.pauseCanvas.enabled = false;
        gameState = pausedState;
    }

    public void ReStart()
    {
        ClickAudio();
        canvasManager.pauseCanvas.enabled = false;
        canvasManager.gameOverCanvas.enabled = false;
        // The start case of the next Update runs GameInit.
        gameState = GameState.start;
    }

    public void LevelSet(int level)
    {
        ClickAudio();
        // On a locked level, enough gold unlocks it and deducts the cost but stays on the select
        // screen, so playing it needs a second press. With too little gold, only the click plays.
        if (info.levelDatas[level].lockOn)
        {
            if (info.gold >= info.levelDatas[level].unLockCost)
            {
                info.levelDatas[level].lockOn = false;
                info.gold -= info.levelDatas[level].unLockCost;
                gameAudio = EazySoundManager.GetAudio(coinId);
                gameAudio.Play();
                canvasManager.LevelInfoUpDate(info);
                return;
            }
        }
        else
        {
            this.level = level;
            canvasManager.levelSelectCanvas.enabled = false;
            canvasManager.gameCanvas.enabled = true;
            ReStart();
        }
    }

    public void LevelSelect()
    {
        ClickAudio();
        canvasManager.levelSelectCanvas.enabled = true;
        canvasManager.startCanvas.enabled = false;
        canvasManager.gameCanvas.enabled = false;
    }

    public void Setting()
    {
        ClickAudio();
        canvasManager.startCanvas.enabled = false;
        canvasManager.settingCanvas.enabled = true;
    }

    public void About()
    {
        ClickAudio();
        canvasManager.startCanvas.enabled = false;
        canvasManager.aboutCanvas.enabled = true;
    }

    public void Score()
    {
        ClickAudio();
        canvasManager.startCanvas.enabled = false;
        canvasManager.scoreCanvas.enabled = true;
        canvasManager.LevelInfoUpDate(info);
    }

    public void BackToManu()
    {
        ClickAudio();
        // Leaving with points ends the round through Over, which shows the game-over canvas
        // instead of the menu.
        if (goal > 0)
        {
            Over();
            return;
        }
        canvasManager.AllCanvasClose();
        canvasManager.startCanvas.enabled =true;
    }

    public void BackToPause()
    {
        ClickAudio();
        canvasManager.ruleTipCanvas.enabled = false;
        canvasManager.pauseCanvas.enabled = true;
    }

    public void RuleTip()
    {
        ClickAudio();
        canvasManager.ruleTipCanvas.enabled =true;
        canvasManager.pauseCanvas.enabled = false;
    }

    public void LanguageTrans()
    {
        ClickAudio();
        info.isChinese = !info.isChinese;
        canvasManager.LanguageSet(info.isChinese);
    }

    public void SoundSwitch()
    {
        ClickAudio();
        // Toggles between 0 and 0.5. Any volume above 0 counts as on.
        if (EazySoundManager.GlobalVolume<=0)
        {
            EazySoundManager.GlobalVolume = 0.5f;
            canvasManager.SoundSwitch(true);
            return;
        }
        canvasManager.SoundSwitch(false); 
        EazySoundManager.GlobalVolume = 0;  
    }

    public void Quit()
    {
        info.Save();
        Application.Quit();
    }

    public void ClickAudio()
    {
        gameAudio= EazySoundManager.GetAudio(clickId);
        gameAudio.Play();
    }
}
