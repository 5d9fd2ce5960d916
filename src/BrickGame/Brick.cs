/*
 * Each brick tracks a logical grid cell (gridPosition) apart from where its Rigidbody2D actually
 * is, and uses physics queries against its neighbours to decide where it should sit. upSide says
 * which wall a brick stacks against. PositionDrive and PositionFix push it toward that wall, while
 * OpposingPoint and Shot fire it across to the other side and flip upSide. SameBricks, BrickRemove
 * and AroundSealOff look at the four orthogonal neighbours to find matching groups and to unlock
 * bricks around a removal. Init must run first, because every other method relies on the
 * components it caches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Hellmade.Sound;

namespace BrickGame
{

    public class Brick : MonoBehaviour
    {
        /// <summary>
        /// Sentinel cell used as "nowhere": removed bricks get this gridPosition, and PlayerInput
        /// starts at it.
        /// </summary>
        public static Vector2 farAway = new Vector2(999, 999);
        /// <summary>
        /// Cell edge length that every offset and raycast distance is scaled by.
        /// </summary>
        public static float brickSize = 1.0f;
        /// <summary>
        /// Speed in world units per second used by SmoothMovement; multiplied by Time.deltaTime
        /// each frame.
        /// </summary>
        private uint moveVelocity = 300;
        private Rigidbody2D rb2D;
        private Text skill;
        private SpriteRenderer spriteRenderer;
        [SerializeField]
        private GameObject spark;
        [SerializeField]
        private GameObject maskObject;
        [HideInInspector]
        public Vector3 gridPosition;
        [HideInInspector]
        public Collider2D collider2;
        [HideInInspector]
        public Coroutine moveAction;
        [HideInInspector]
        public int energy;
        public BrickType brickType;
        [HideInInspector]
        public BrickState state;
        [HideInInspector]
        public bool move;
        [HideInInspector]
        public bool mask;
        [HideInInspector]
        public bool upSide = true;

        /// <summary>
        /// Shifts the brick one cell away from its own wall to make room for a new row spawned at
        /// that wall. A selected brick keeps its body where the player holds it and only changes
        /// its logical cell.
        /// </summary>
        public void PositionDrive()
        {
            var target = (Vector2)gridPosition;
            if (upSide)
                target.y -= Brick.brickSize;
            else
                target.y += Brick.brickSize;
            if (((Vector2)gridPosition - target).sqrMagnitude > Mathf.Epsilon)
            {
                if (moveAction != null)
                    StopCoroutine(moveAction);
                // Move jumps the body to target in one physics step instead of animating it.
                if (state != BrickState.selected)
                    Move(target);
                gridPosition = target;

            }
        }
        //checks to see if it has been covered by another brick
        public bool PositionFix()
        {

            var hited = false;
            Vector2 offset;
            if (upSide)
                offset = new Vector2(0, 1);
            else
                offset = new Vector2(0, -1);

            // The own collider is switched off during the cast so the brick cannot hit itself,
            // then switched back on.
            collider2.enabled = false;
            var hits = Physics2D.RaycastAll((Vector2)gridPosition + offset * brickSize, offset, 20 * brickSize);
            collider2.enabled = true;
            var brickCount = 0;
            var wallPosition = new Vector3();
            if (hits.Length != 0)
            {
                foreach (var hit in hits)
                {
                    if (hit.collider.CompareTag(TagGroup.brick.ToString()))
                    {
                        var brick = hit.collider.gameObject.GetComponent<Brick>();
                        // Only bricks of the same side that lie further along the cast direction
                        // count toward the stack height.
                        if (brick.upSide == upSide && offset.y * (brick.gridPosition.y - gridPosition.y) > 0)
                            brickCount++;
                    }
                    else if (hit.collider.CompareTag(TagGroup.wall.ToString()))
                    {
                        wallPosition = hit.collider.transform.position;
                    }
                }
                // wallPosition stays the zero vector when no wall tag was hit, and that is how "no
                // wall" is detected here.
                if (wallPosition != new Vector3())
                {
                    hited = true;
                    var target = (Vector2)wallPosition;
                    target -= offset * brickSize * (brickCount + 1);
                    if (((Vector2)gridPosition - target).sqrMagnitude > Mathf.Epsilon)
                    {
                        if (moveAction != null)
                            StopCoroutine(moveAction);
                        if (state != BrickState.selected)
                            moveAction = StartCoroutine(SmoothMovement(target));
                        gridPosition = target;

                    }
                }
            }
            return hited;
        }

        //Detection is stuck by this brick
        public bool HitTest(bool isUp)
        {
            Vector2 direction;
            bool hited = false;
            if (isUp)
                direction = new Vector2(0, brickSize);
            else
                direction = new Vector2(0, -brickSize);

            if (Physics2D.OverlapPoint((Vector2)transform.position + direction))
            {
                hited = true;
            }
            return hited;

        }

        //mask switch
        public void MaskDisplay()
        {
            maskObject.SetActive(mask);
        }

        /// <summary>
        /// A movable brick shows its spark at full colour; an immovable one is greyed to 80% and
        /// made 70% opaque.
        /// </summary>
        public void MoveDisplay()
        {
            spark.SetActive(move);
            if (move)
                spriteRenderer.color = new Color(1, 1, 1, 1);
            else
                spriteRenderer.color = new Color(0.8f, 0.8f, 0.8f, 0.7f);
        }

        // update spark energy
        public void SkillEnergy()
        {
            // Zero energy shows blank text instead of "0".
            if (energy == 0)
            {
                skill.text = "";
                return;
            }
            skill.text = energy.ToString();
        }

        /// <summary>
        /// Casts from the snapped position toward the opposite side and returns the cell the brick
        /// would land in. It skips bricks of its own side. At the first opposite-side brick it
        /// lands just before it, unless the cell beyond that brick (checked with HitTest) is
        /// occupied. At a wall it lands just before it, unless that cell is occupied or is not
        /// further along than the current cell. If none of these give a landing cell, it returns
        /// gridPosition unchanged.
        /// </summary>
        public Vector2 OpposingPoint()
        {
            Vector2 target = gridPosition;
            Vector2 direction = new Vector2(0, 1);
            if (upSide)
                direction = new Vector2(0, -1);

            collider2.enabled = false;
            RaycastHit2D[] hits = Physics2D.RaycastAll(SnapPosition(), direction);
            collider2.enabled = true;
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.CompareTag(TagGroup.brick.ToString()))
                {
                    var brick = hits[i].collider.gameObject.GetComponent<Brick>();
                    if (brick.upSide == upSide)
                    {
                        continue;
                    }
                    if (brick.HitTest(upSide))
                    {
                        break;
                    }
                    // Stepping back one direction unit gives the cell adjacent to the hit brick on
                    // the shooter's side.
                    target = (Vector2)hits[i].collider.transform.position - direction;
                    break;
                }
                else if (hits[i].collider.CompareTag(TagGroup.wall.ToString()))
                {
                    Vector2 point = hits[i].collider.transform.position;
                    point -= direction;
                    //if overlapped by other brick
                    if (Physics2D.OverlapPoint(point) || (point.y - target.y) * direction.y <= 0)
                        break;
                    target = point;
                    break;
                }
            }
            return target;
        }


        /// <summary>
        /// Aligns a drifting body to grid columns and rows by borrowing x from the first collider
        /// straight above and y from the first collider to the right. An axis keeps its body value
        /// when its ray hits nothing.
        /// </summary>
        public Vector2 SnapPosition()
        {

            Vector2 target = rb2D.position;
            collider2.enabled = false;
            var hit = Physics2D.Raycast(transform.position, new Vector2(0, 1));
            if (hit)
                target.x = hit.collider.transform.position.x;
            var hit2 = Physics2D.Raycast(transform.position, new Vector2(1, 0));
            if (hit2)
            {
                target.y = hit2.collider.transform.position.y;
            }

            collider2.enabled = true;
            return target;
        }

        /// <summary>
        /// Steps the body toward end by at most moveVelocity·deltaTime each frame and stops once
        /// the transform reaches end.
        /// </summary>
        public IEnumerator SmoothMovement(Vector3 end)
        {
            float remainingDistance = (transform.position - end).magnitude;
            while (remainingDistance > float.Epsilon)
            {
                Vector2 newPosition = Vector3.MoveTowards(rb2D.position, end, moveVelocity * Time.deltaTime);
                rb2D.MovePosition(newPosition);
                remainingDistance = (transform.position - end).magnitude;
                yield return null;
            }
        }

        public void Move(Vector2 destination)
        {
            if (destination != rb2D.position)
                rb2D.MovePosition(destination);
        }

        /// <summary>
        /// Fires the brick across. If the landing cell is more than one cell away, the brick flips
        /// side, becomes unmovable and enters the move state. Example: 3 cells away gives
        /// sqrMagnitude 9 &gt; 1, so it flips; an adjacent cell gives 1, so it does not.
        /// </summary>
        public bool Shot()
        {
            Vector2 target = OpposingPoint();

            bool flip = false;
            if ((target - (Vector2)gridPosition).sqrMagnitude > brickSize)
            {
                move = false;
                state = BrickState.move;
                MoveDisplay();
                upSide = !upSide;
                gridPosition = target;
                flip = true;
            }
            // The coroutine runs even without a flip; target is then usually gridPosition, which
            // returns a dragged brick to its cell.
            if (moveAction != null)
                StopCoroutine(moveAction);
            moveAction = StartCoroutine(SmoothMovement(target));
            return flip;

        }

        // get the same brickType brick list from this location
        public List<GameObject> SameBricks(BrickType type)
        {
            List<GameObject> bricksList = new List<GameObject>();

            Vector2[] direction = {
                new Vector2(1, 0),
                new Vector2(0, -1),
                new Vector2(-1, 0),
                new Vector2(0, 1),
            };
            for (int i = 0; i < direction.Length; i++)
            {
                var collider2d = Physics2D.OverlapPoint((Vector2)transform.position + direction[i] * brickSize);
                if (collider2d)
                {
                    if (collider2d.CompareTag(TagGroup.brick.ToString()))
                    {
                        var brick = collider2d.gameObject.GetComponent<Brick>();
                        if (brick.brickType == type && !brick.mask)
                            bricksList.Add(collider2d.gameObject);
                    }
                }

            }
            return bricksList;

        }
        //聚合搜索
        public List<GameObject> BrickRemove(BrickType type, int minCountForRemove)
        {
            List<GameObject> pickBricks = new List<GameObject>();
            if (mask)
                return pickBricks;

            List<GameObject> bricksList = new List<GameObject>();
            bricksList.Add(gameObject);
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
                pickBricks = bricksList;
            }
            return pickBricks;

        }

        // update mask and move of around bricks;
        public void AroundSealOff()
        {
            Vector2[] direction = {
                new Vector2(1, 0),
                new Vector2(0, -1),
                new Vector2(-1, 0),
                new Vector2(0, 1),
            };
            for (int i = 0; i < direction.Length; i++)
            {
                var collider2d = Physics2D.OverlapPoint((Vector2)transform.position + direction[i] * brickSize);
                if (collider2d)
                {
                    if (collider2d.CompareTag(TagGroup.brick.ToString()))
                    {
                        var brick = collider2d.gameObject.GetComponent<Brick>();
                        if (brick.mask)
                        {
                            brick.mask = false;
                            brick.MaskDisplay();
                        }
                        else if (!brick.move)
                        {
                            brick.move = true;
                            brick.MoveDisplay();
                        }

                    }
                }

            }

        }

        /// <summary>
        /// Resets every per-use field, so a pooled brick can be reused. Spark and mask objects are
        /// reparented under this brick before their visibility is set.
        /// </summary>
        public void Init(int energy, bool move, bool mask)
        {
            rb2D = GetComponent<Rigidbody2D>();
            collider2 = GetComponent<Collider2D>();
            gridPosition = collider2.transform.position;
            spriteRenderer = GetComponent<SpriteRenderer>();
            spark.transform.SetParent(transform);
            maskObject.transform.SetParent(transform);
            skill = GetComponentInChildren<Text>();
            state = BrickState.standby;
            this.energy = energy;
            this.mask = mask;
            this.move = move;
            SkillEnergy();
            MoveDisplay();
            MaskDisplay();
        }

    }
}
