/*
 * Owns the board: on Start it builds a ring of walls, and BrickSet shifts one side's bricks inward
 * before spawning a fresh row at that side's edge from an object pool. Every live brick sits in
 * brickList, and each removal path takes bricks out of the list, marks them farAway and returns
 * them to the pool. Selection, group clearing with scoring, energy-based column clearing, overflow
 * detection and GridSnap realignment all work on that list or through physics queries over the
 * cells. Reset picks the game mode and empties the board before a new level.
 */
using System.Collections.Generic;
using UnityEngine;
using Hellmade.Sound;
using MarchingBytes;
using BrickGame;

namespace BrickGame
{
    public class PlayerInput
    {
        public bool click;
        public Vector2 position;

        public PlayerInput()
        {
            click = false;
            // Starting at the sentinel cell keeps an unset input from pointing at any grid cell.
            position = Brick.farAway;
        }
    }

    public class BrickGrid : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] brickPrefabs;
        [SerializeField]
        private GameObject wall;
        [SerializeField]
        private int width;
        [SerializeField]
        private int height;

        [SerializeField]
        private AudioClip fricativeAudio;
        [SerializeField]
        private AudioClip successAudio;
        [SerializeField]
        private AudioClip breakAudio;

        [SerializeField]
        private AudioClip energyBreakAudio;
        private int energyBreakId;

        private int fricativeId;
        private int successId;
        private int breakId;
        private Audio gameAudio;
        /// <summary>
        /// Supplies brick objects by pool name; taken from this GameObject in Start, so BrickSet
        /// and Reset depend on Start having run.
        /// </summary>
        private EasyObjectPool pool;

        private List<GameObject> brickList = new List<GameObject>();

        [HideInInspector]
        public GameMode gameMode;

        private void AudioClipInit()
        {
            energyBreakId = EazySoundManager.PrepareSound(energyBreakAudio);
            fricativeId = EazySoundManager.PrepareSound(fricativeAudio);
            successId = EazySoundManager.PrepareSound(successAudio);
            breakId = EazySoundManager.PrepareSound(breakAudio);
            gameAudio = EazySoundManager.GetAudio(fricativeId);
        }

        /// <summary>
        /// Existing same-side bricks are pushed one cell inward first, so the new row at the edge
        /// (y = height−1 for upSide, 0 otherwise) lands in free cells.
        /// </summary>
        public void BrickSet(bool upSide, float moveOdds, float lockOdds)
        {
            gameAudio = EazySoundManager.GetAudio(fricativeId);
            gameAudio.Play();
            for (int i = 0; i < brickList.Count; i++)
            {
                var brick = brickList[i].GetComponent<Brick>();
                if (brick.upSide == upSide)
                    brick.PositionDrive();
            }
            int y;
            if (upSide)
                y = height - 1;
            else
                y = 0;
            for (int x = 0; x < width; x++)
            {
                // Random.Range with int bounds excludes the maximum, so mode 0 draws from all but
                // the last two pool entries and mode 2 draws from every entry.
                var poolName = pool.poolInfo[Random.Range(0, pool.poolInfo.Length - 2 + (int)gameMode)].poolName;
                var position = new Vector3(x * Brick.brickSize, y * Brick.brickSize);
                GameObject gameObject = pool.GetObjectFromPool(poolName, position, Quaternion.identity);
                if (gameObject == null)
                    gameObject = Instantiate(brickPrefabs[Random.Range(0, brickPrefabs.Length - 1)], position, Quaternion.identity);
                Brick brick = gameObject.GetComponent<Brick>();
                brick.upSide = upSide;
                // New bricks start with zero energy; move is true with probability 1 − moveOdds
                // and mask with probability lockOdds.
                brick.Init(0, Random.value > moveOdds, Random.value < lockOdds);
                brickList.Add(gameObject);
            }
        }

        /// <summary>
        /// Every three levels share a game mode: level 7 → 7/3 = 2. A result outside 0–2 falls back
        /// to mode 0.
        /// </summary>
        public void Reset(int level)
        {
            int gameModeId = level / 3;
            if (gameModeId < 0 || gameModeId > 2)
            {
                gameModeId = 0;
            }
            gameMode = (GameMode)gameModeId;
            foreach (var brick in brickList)
            {
                pool.ReturnObjectToPool(brick);
            }
            brickList.Clear();

        }

        /// <summary>
        /// Needs at least 10 energy and spends 10 of it. It then scans the brick's column and the
        /// two beside it along direction for height cells, removing bricks and taking in their
        /// energy. Each column has a budget of 6. Unmasking a brick costs 1 and a different type
        /// costs 1, and a brick is removed only while the budget is still positive. Returns 2 plus
        /// the number of bricks removed.
        /// </summary>
        int SkillRemove(GameObject skillBrick)
        {

            int count = 0;
            var brick = skillBrick.GetComponent<Brick>();
            if (brick.energy < 10)
                return 0;
            // The skill brick's own collider is off during the scan so the rays do not hit or
            // remove it.
            brick.collider2.enabled = false;
            Vector2 point = brick.gridPosition;
            Vector2 direction = new Vector2(0, -1);
            if (brick.upSide)
                direction = new Vector2(0, 1);
            brick.move = true;
            brick.energy -= 10;
            count += 2;
            for (int j = -1; j <= 1; j++)
            {
                point.x = brick.gridPosition.x + j * Brick.brickSize;
                RaycastHit2D[] hits = Physics2D.RaycastAll(point, direction, height * Brick.brickSize);
                for (int budget = 6, i = 0; i < hits.Length && budget > 0; i++)
                {
                    if (hits[i].collider.CompareTag(TagGroup.brick.ToString()))
                    {
                        var colliderBrick = hits[i].collider.gameObject;
                        var refBrick = colliderBrick.GetComponent<Brick>();
                        if (refBrick.mask)
                        {
                            budget--;
                            refBrick.mask = false;
                            refBrick.MaskDisplay();
                        }
                        if (refBrick.brickType != brick.brickType)
                        {
                            budget--;
                        }
                        if (budget > 0)
                        {
                            count++;
                            brick.energy += refBrick.energy;
                            brickList.Remove(colliderBrick);
                            refBrick.gridPosition = Brick.farAway;
                            pool.ReturnObjectToPool(colliderBrick);

                        }

                    }

                }
            }
            brick.MoveDisplay();
            brick.SkillEnergy();
            if (count > 0)
                EazySoundManager.GetAudio(energyBreakId).Play();
            brick.collider2.enabled = true;
            return count;
        }

        /// <summary>
        /// Flood-fills same-type unmasked neighbours as Brick.BrickRemove does, then clears the
        /// group if it is large enough. Score is 0.15n² + 0.6n truncated, e.g. n=4 → 4.8 → 4, n=10
        /// → 21.
        /// </summary>
        public int BrickRemove(GameObject brick, BrickType type, int minCountForRemove)
        {
            int score = 0;
            if (brick.GetComponent<Brick>().mask)
                return score;

            List<GameObject> bricksList = new List<GameObject>();
            bricksList.Add(brick);
            for (int i = 0; i < bricksList.Count; i++)
            {
                foreach (var brick2 in bricksList[i].GetComponent<Brick>().SameBricks(type))
                {

                    if (!bricksList.Contains(brick2))
                        bricksList.Add(brick2);

                }
            }
            if (bricksList.Count >= minCountForRemove)
            {
                score = (int)(0.15f * bricksList.Count * bricksList.Count + 0.6f * bricksList.Count);
                gameAudio = EazySoundManager.GetAudio(successAudio);
                gameAudio.Play();
                for (int i = 0; i < bricksList.Count; i++)
                {
                    // Neighbours are unlocked before this brick is parked at farAway and pooled.
                    bricksList[i].GetComponent<Brick>().AroundSealOff();
                    bricksList[i].GetComponent<Brick>().gridPosition = Brick.farAway;
                    pool.ReturnObjectToPool(bricksList[i]);
                    brickList.Remove(bricksList[i]);
                }
            }
            return score;
        }
        /// <summary>
        /// Casts an unbounded ray upward from the bottom of each column. More hits than height
        /// counts as an overfilled column, whichever side the bricks belong to.
        /// </summary>
        public bool IsOver()
        {
            bool isover = false;
            for (int j = 0; j < width; j++)
            {
                var hits = Physics2D.RaycastAll(new Vector2(j * Brick.brickSize, 0), new Vector2(0, 1));
                if (hits.Length > height)
                    isover = true;
            }
            return isover;
        }

        /// <summary>
        /// Refreshes each brick's energy, spark and mask display, then settles it against its own
        /// wall.
        /// </summary>
        public void GridSnap()
        {
            foreach (var brickObject in brickList)
            {
                var brick = brickObject.GetComponent<Brick>();
                brick.SkillEnergy();
                brick.MoveDisplay();
                brick.MaskDisplay();
                brick.PositionFix();
            }
        }

        /// <summary>
        /// Places walls on the ring one cell outside the board, corners included. Width 6 and
        /// height 10 give 8·12 − 6·10 = 36 walls.
        /// </summary>
        private void WallSet()
        {
            for (int i = -1; i <= width; i++)
            {
                for (int j = -1; j <= height; j++)
                {
                    if (i == -1 | i == width | j == -1 | j == height)
                    {
                        var position = new Vector3(i, j, 0) * Brick.brickSize;
                        Instantiate(wall, position, Quaternion.identity);

                    }

                }
            }
        }


        /// <summary>
        /// Only a movable brick in standby can be picked; marking it selected keeps PositionDrive
        /// and PositionFix from moving its body while it is held.
        /// </summary>
        public GameObject BrickSelected(Vector2 position)
        {
            Collider2D target = Physics2D.OverlapPoint(position);
            GameObject gameObject = null;
            if (target)
            {
                if (target.CompareTag(TagGroup.brick.ToString()))
                {
                    var brick = target.gameObject.GetComponent<Brick>();
                    if (brick.move && brick.state == BrickState.standby)
                    {
                        gameObject = target.gameObject;
                        brick.state = BrickState.selected;
                    }
                }
            }
            return gameObject;
        }

        private void Start()
        {
            pool = GetComponent<EasyObjectPool>();
            WallSet();
            AudioClipInit();
        }

    }
}
