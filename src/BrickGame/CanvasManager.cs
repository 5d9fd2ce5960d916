/*
 * Holds the scene's canvases and text fields and fills them from a PlayerInfo. Init writes zeroed
 * counters, applies the language and level data, then hides every canvas, so the caller must
 * enable whichever canvas comes next. Language switching runs through LanguageInfo entries that
 * each carry both strings for one text. The level-select buttons are enabled, greyed and labelled
 * from each level's lock state and records.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrickGame
{
    [System.Serializable]
    public class LanguageInfo
    {
        public Text infoText;
        public string chinese;
        public string english;
        /// <summary>
        /// A missing text reference is skipped rather than written.
        /// </summary>
        public void LanguageSet(bool isChinese)
        {
            if (infoText == null)
                return;
            if (isChinese)
                infoText.text = chinese;
            else
                infoText.text = english;
        }
    }

    public class CanvasManager : MonoBehaviour
    {

        public Canvas pauseCanvas;
        public Canvas gameCanvas;
        public Canvas gameOverCanvas;
        public Canvas startCanvas;
        public Canvas aboutCanvas;
        public Canvas settingCanvas;
        public Canvas ruleTipCanvas;
        public Canvas levelSelectCanvas;
        public Canvas scoreCanvas;

        [SerializeField]
        private Sprite soundOn;
        [SerializeField]
        private Sprite soundOff;
        [Serializable]
        public struct LevelButton
        {
            public Button button;
            public Text unlockCost;
        }
        [Serializable]
        public struct LevelInfoUI
        {
            public LevelButton levelButton;
            public Text maxLevel;
            public Text bestScore;
            public Text maxTime;
        }



        /// <summary>
        /// Every button here gets the same on or off sprite from SoundSwitch.
        /// </summary>
        public Button[] sound;
        public LanguageInfo[] languageInfos;
        public Text languageButton;
        [SerializeField]
        private LevelInfoUI[] LevelInfoUIs;
        public Text totalTime;
        public Text goal;
        public Text nextWave;
        public Text waveCount;
        public Text finalResult;
        public Text finalTime;
        public Text finalGoal;
        public Text realLevel;
        public Text[] gold;
        public Text awardGold;

        public void Init(PlayerInfo info)
        {
            finalGoal.text = "0";
            finalTime.text = "0:0:0";
            goal.text = "0";
            totalTime.text = "0:0:0";
            nextWave.text = "0";
            realLevel.text = "0";
            LanguageSet(info.isChinese);
            LevelInfoUpDate(info);
            AllCanvasClose();
        }

        public void AllCanvasClose()
        {
            scoreCanvas.enabled = false;
            settingCanvas.enabled = false;
            ruleTipCanvas.enabled = false;
            gameCanvas.enabled = false;
            levelSelectCanvas.enabled = false;
            pauseCanvas.enabled = false;
            gameOverCanvas.enabled = false;
            startCanvas.enabled = false;
            aboutCanvas.enabled = false;
        }

        public void SoundSwitch(bool isOn)
        {
            Sprite sprite;
            if (isOn)
            {
                sprite = soundOn;
            }
            else
            {
                sprite = soundOff;
            }
            for (int i = 0; i < sound.Length; i++)
            {
                sound[i].image.sprite = sprite;
            }

        }

        public void LevelInfoUpDate(PlayerInfo playerInfo)
        {
            for (int i = 0; i < gold.Length; i++)
            {
                gold[i].text = playerInfo.gold.ToString();
            }
            for (int i = 0; i < LevelInfoUIs.Length; i++)
            {
                LevelInfoUIs[i].maxLevel.text = playerInfo.levelDatas[i].maxRealLevel.ToString();
                LevelInfoUIs[i].bestScore.text = playerInfo.levelDatas[i].bestScore.ToString();
                LevelInfoUIs[i].maxTime.text = playerInfo.levelDatas[i].MaxTimeClock();
                if (playerInfo.levelDatas[i].lockOn)
                {
                    // A locked level that is not the first of its group of three is enabled only
                    // once the level before it reached real level 9. For the first of a group, the
                    // button state is left as it is. Example: i=4 locked with
                    // levelDatas[3].maxRealLevel 9 → enabled, showing its cost.
                    if (i % 3 != 0)
                    {
                        if (playerInfo.levelDatas[i - 1].maxRealLevel < 9)
                        {
                            LevelInfoUIs[i].levelButton.button.image.color = new Color(0.5f, 0.5f, 0.5f, 0.3f);
                            LevelInfoUIs[i].levelButton.button.interactable = false;
                        }
                        else
                        {
                            LevelInfoUIs[i].levelButton.button.interactable = true;
                            LevelInfoUIs[i].levelButton.button.image.color = new Color(1f, 1f, 1f, 1);
                        }
                    }

                    LevelInfoUIs[i].levelButton.unlockCost.text = "$  " + playerInfo.levelDatas[i].unLockCost.ToString();
                }
                else
                {
                    // Unlocked levels show their highest reached level instead of a price.
                    LevelInfoUIs[i].levelButton.unlockCost.text = "L  " + playerInfo.levelDatas[i].maxRealLevel.ToString();
                }
            }
        }
        public void LanguageSet(bool isChinese)
        {
            // The button is labelled with the language it would switch to.
            if (isChinese)
                languageButton.text = "English";
            else
                languageButton.text = "中文";

            for (int i = 0; i < languageInfos.Length; i++)
            {
                languageInfos[i].LanguageSet(isChinese);
            }
        }

    }
}
