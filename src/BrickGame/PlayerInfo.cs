/*
 * Holds the player's language, gold and per-level records and moves them to and from PlayerPrefs
 * under keys made of a GameInfo name plus the level index. Load must run before the level array is
 * used, because LevelCostInit is what fills its nine slots.
 */
using UnityEngine;

namespace BrickGame
{
    public class LevelData
    {
        public int unLockCost = 0;
        public int bestScore = 0;
        public int maxRealLevel = 0;
        public int maxTimeCount = 0;
        public bool lockOn = true;

        /// <summary>
        /// Formats seconds as h:m:s without zero padding, e.g. 3725 → "1:2:5".
        /// </summary>
        public string MaxTimeClock()
        {
            int hour = maxTimeCount / 3600;
            int min = (maxTimeCount % 3600) / 60;
            int secs = maxTimeCount % 60;
            return hour + ":" + min + ":" + secs;
        }

    }

    [System.Serializable]
    public class PlayerInfo
    {

        public bool isChinese = true;
        public int gold = 0;

        public LevelData[] levelDatas = new LevelData[9];

        void LevelCostInit()
        {

            for (int i = 0; i < levelDatas.Length; i++)
            {
                levelDatas[i] = new LevelData();
                // A level counts as locked unless −1 was stored; a missing key reads as 0, so it
                // stays locked.
                levelDatas[i].lockOn = PlayerPrefs.GetInt(GameInfo.lockOn.ToString() + i.ToString()) != -1;
                if (i != 0)
                    levelDatas[i].unLockCost = 150 + 150 * i;
                else
                {
                    levelDatas[i].unLockCost = 0;
                    levelDatas[i].lockOn = false;
                }

            }
        }


        public void Load()
        {
            LevelCostInit();
            // Only a stored negative value selects English, so a missing key defaults to Chinese.
            if (PlayerPrefs.GetInt(GameInfo.isChinese.ToString()) < 0)
                isChinese = false;
            else
                isChinese = true;

            gold = PlayerPrefs.GetInt(GameInfo.gold.ToString());
            for (int i = 0; i < levelDatas.Length; i++)
            {
                levelDatas[i].bestScore = PlayerPrefs.GetInt(GameInfo.bestScore.ToString() + i.ToString());
                levelDatas[i].maxRealLevel = PlayerPrefs.GetInt(GameInfo.maxRealLevel.ToString() + i.ToString());
                levelDatas[i].maxTimeCount = PlayerPrefs.GetInt(GameInfo.maxTimeCount.ToString() + i.ToString());
            }
        }

        public void Save()
        {
            // Booleans are stored as 1 or −1 to match the sign checks in Load and LevelCostInit.
            int flag;
            if (isChinese)
                flag = 1;
            else
                flag = -1;
            PlayerPrefs.SetInt(GameInfo.isChinese.ToString(), flag);
            PlayerPrefs.SetInt(GameInfo.gold.ToString(), gold);
            for (int i = 0; i < levelDatas.Length; i++)
            {
                if (levelDatas[i].lockOn)
                    flag = 1;
                else
                    flag = -1;
                PlayerPrefs.SetInt(GameInfo.lockOn.ToString() + i.ToString(), flag);
                PlayerPrefs.SetInt(GameInfo.bestScore.ToString() + i.ToString(), levelDatas[i].bestScore);
                PlayerPrefs.SetInt(GameInfo.maxRealLevel.ToString() + i.ToString(), levelDatas[i].maxRealLevel);
                PlayerPrefs.SetInt(GameInfo.maxTimeCount.ToString() + i.ToString(), levelDatas[i].maxTimeCount);
            }
            PlayerPrefs.Save();
        }



    }
}
