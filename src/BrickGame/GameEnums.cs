namespace BrickGame
{
    /// <summary>
    /// The states of GameManager's state machine.
    /// </summary>
    public enum GameState
    {
        start,
        standby,
        move,
        back,
        shot,
        gridUpdate,
        pause,
        over
    }

    /// <summary>
    /// Their names are the tags that the scene gives bricks and walls.
    /// </summary>
    public enum TagGroup
    {
        brick,
        wall
    }

    public enum BrickState
    {
        standby,
        selected,
        move
    }

    /// <summary>
    /// The brick colours, one per brick prefab and pool, in the order of the pools.
    /// </summary>
    public enum BrickType
    {
        red,
        yellow,
        blue,
        green,
        purple
    }

    /// <summary>
    /// level / 3 picks the mode, and BrickSet draws from one more colour per mode.
    /// </summary>
    public enum GameMode
    {
        easy,
        normal,
        hard
    }

    /// <summary>
    /// The PlayerPrefs keys; the per-level ones get the level index appended.
    /// </summary>
    public enum GameInfo
    {
        isChinese,
        gold,
        lockOn,
        bestScore,
        maxRealLevel,
        maxTimeCount
    }
}
