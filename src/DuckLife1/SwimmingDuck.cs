/*
 * Swimming training duck. After the first tap, forward speed grows and horizontal position is
 * steered by the arrow keys or a touch drag. Vertical motion follows the state `where`: 2 springs
 * toward the surface, 1 rises to y = 4, 3 dives to y = -4, and 0 rests at the surface band.
 * Obstacles push the duck back, and falling behind x = -8 ends the run, after which coins and
 * swimming XP are tallied once.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class SwimmingDuck : MonoBehaviour
    {
        public float xspeed = 0.1f;
        public bool go;
        public float targrot = 10;
        public float targy = 0.6f;
        public int where = 2;
        public bool dead;
        public int coins;
        public GameObject instructions;
        public GameObject gameover;
        public KeepSwimmingScore scoretext;
        public GameObject speedText;
        public TextMesh distancetext;
        public TextMesh coinstext;
        public TextMesh totalcoinstext;
        public TextMesh xptext;
        public bool done;
        public bool ducklife2;
        public bool ducklife3;
        public Vector3 prevmousepos;
        public Vector3 mousepos;
        public Vector3 startmousepos;
        Vector2 velocity;

        public float speed => xspeed * Time.deltaTime * 60;

        void Update()
        {
            // Velocity is copied from the Rigidbody2D here and written back at the end of Update.
            // This way, changes the collision callbacks make to the body's velocity carry into the
            // next frame.
            velocity = GetComponent<Rigidbody2D>().velocity;

            if (!dead)
            {
                if (go)
                {
                    scoretext.gameObject.active = true;
                    if (speedText) speedText.Activate();
                    // Adds 0.00005 per 60 fps frame, about 0.003 per second.
                    xspeed += (0.00005f * Time.deltaTime * 60);
                    // Damps horizontal velocity by 15% per 60 fps frame; for example, 0.6 becomes
                    // 0.51.
                    velocity.x *= 1 - (0.15f * Time.deltaTime * 60);
                    transform.MoveX(velocity.x * Time.deltaTime * 60);

                    if (!G.desktop)
                    {
                        TouchMoveCode();
                    }
                    else
                    {
                        // Arrow keys push by 0.03 per frame, but only while the duck is inside x
                        // −6 to 6.
                        if (Input.GetKey(KeyCode.LeftArrow) && transform.position.x > -6)
                        {
                            velocity.x -= 0.03f * Time.deltaTime * 60;
                        }
                        if (Input.GetKey(KeyCode.RightArrow) && transform.position.x < 6)
                        {
                            velocity.x += 0.03f * Time.deltaTime * 60;
                        }
                    }

                    // Whatever the input, horizontal velocity stays within ±1.
                    if (velocity.x > 1) { velocity.x = 1; }
                    if (velocity.x < -1) { velocity.x = -1; }
                    if (where == 1)
                    {
                        targrot = 359;
                        targy = 4;
                    }
                    // A spring around y = 0.6. The duck accelerates up by 0.01 below that height
                    // and down by 0.009 above it, so it bobs until it lands in the surface band.
                    if (where == 2)
                    {
                        if (transform.position.y < 0.6f)
                        {
                            velocity.y += 0.01f * Time.deltaTime * 60;

                        }
                        else
                        {
                            velocity.y -= 0.009f * Time.deltaTime * 60;
                        }
                        transform.MoveY(velocity.y * Time.deltaTime * 60);
                    }
                    if (where == 3)
                    {
                        targrot = 260;
                        targy = -4;
                    }
                    // Rotation and height ease 1/8 of the remaining gap per 60 fps frame. Rising
                    // from 0.6 toward 4, the first step is 3.4 / 8 = 0.425. That step takes the
                    // duck out of the band in one frame, and it reaches 3.9 after about 27 frames.
                    if (where != 2)
                    {
                        transform.Rotate((targrot - transform.eulerAngles.z) / 8 * Time.deltaTime * 60);
                        transform.MoveY((targy - transform.position.y) / 8 * Time.deltaTime * 60);
                    }
                    // Reaching ±3.9 ends the jump or dive and hands the duck back to the spring in
                    // state 2.
                    if (transform.position.y > 3.9f)
                    {
                        where = 2;
                    }
                    if (transform.position.y < -3.9f)
                    {
                        where = 2;
                    }
                    // Inside the band, vertical speed is cleared and the duck rests, easing toward
                    // tilt 350 and y = 0.6. Up or down arrows here start a jump (1) or a dive (3).
                    if (transform.position.y > 0.45f && transform.position.y < 0.75f)
                    {
                        velocity.y = 0;
                        where = 0;
                        targrot = 350;
                        targy = 0.6f;
                        if (where != 4)
                        {
                            if (Input.GetKey(KeyCode.UpArrow))
                            {
                                where = 1;
                                velocity.y = 0;
                            }
                            if (Input.GetKey(KeyCode.DownArrow))
                            {
                                where = 3;
                                velocity.y = 0;
                            }
                        }
                    }
                    // Being pushed past x = -8 ends the run.
                    if (transform.position.x < -8)
                    {
                        dead = true;
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
                    {
                        instructions.SetActive(false);
                        go = true;
                        Haptics.Light();
                    }
                }
            }
            else
            {
                // The `done` guard makes the tally run only on the first dead frame. XP is the
                // rounded score / 40; for example, score 1000 gives 25. Swimming XP is capped at
                // 1500.
                if (done == false)
                {
                    Haptics.Heavy();
                    done = true;
                    gameover.SetActive(true);
                    scoretext.gameObject.SetActive(false);
                    if (speedText) speedText.Deactivate();

                    distancetext.text = Mathf.Round(scoretext.score) + "";
                    coinstext.text = coins + "";
                    xptext.text = Mathf.Round(scoretext.score / 40) + "";
                    Globals.coins += coins;
                    totalcoinstext.text = Globals.coins + "";
                    Globals.swimxp += Mathf.Round(scoretext.score / 40);
                    if (Globals.swimxp > 1500)
                    {
                        Globals.swimxp = 1500;
                    }
                }
            }

            GetComponent<Rigidbody2D>().velocity = velocity;
        }

        /// <summary>
        /// Hitting an obstacle sets horizontal velocity to −xspeed, pushing the duck back; `Update`
        /// picks this up at its next read.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D coll)
        {
            if (coll.gameObject.tag == "Obstacle")
            {
                var newvelocity = GetComponent<Rigidbody2D>().velocity;
                newvelocity.x = -xspeed;
                GetComponent<Rigidbody2D>().velocity = newvelocity;
            }
        }

        /// <summary>
        /// While the contact lasts, the duck is also nudged 0.1 left each time, so staying pinned
        /// drags it toward the x = -8 death line.
        /// </summary>
        private void OnCollisionStay2D(Collision2D coll)
        {
            if (coll.gameObject.tag == "Obstacle")
            {
                var newvelocity = GetComponent<Rigidbody2D>().velocity;
                newvelocity.x = -xspeed;
                GetComponent<Rigidbody2D>().velocity = newvelocity;
                transform.MoveX(-0.1f);
            }
        }

        /// <summary>
        /// Touch steering. While a finger is held, horizontal velocity follows the finger's
        /// movement. Vertical swipes are measured against an anchor, `startmousepos`, which lags
        /// behind the finger.
        /// </summary>
        void TouchMoveCode()
        {
            if (Input.GetMouseButtonDown(0))
            {
                mousepos = Input.mousePosition;
                mousepos.z = 1;
                mousepos = Camera.main.ScreenToWorldPoint(mousepos);
                startmousepos = mousepos;
            }
            // The block is skipped while `startmousepos` still holds its default zero.
            if (startmousepos.z != 0)
            {
                if (Input.GetMouseButton(0))
                {
                    prevmousepos = mousepos;
                    mousepos = Input.mousePosition;
                    mousepos.z = 1;
                    mousepos = Camera.main.ScreenToWorldPoint(mousepos);
                    // The sum reduces to setting velocity.x to the finger's horizontal movement
                    // this frame; a 0.3-unit drag gives 0.3, which is later clamped to ±1.
                    velocity.x += (mousepos.x - prevmousepos.x) - velocity.x;

                    // Within 1 unit of a screen edge, velocity toward that edge is cleared.
                    if (transform.position.x < CameraFinder.main.BottomLeft().x + 1)
                    {
                        if (velocity.x < 0) velocity.x = 0;
                    }

                    if (transform.position.x > CameraFinder.main.TopRight().x - 1)
                    {
                        if (velocity.x > 0) velocity.x = 0;
                    }
                }
                // The anchor moves 1/40 of the way to the finger each frame, so slow drags never
                // build a gap. Only a quick vertical move of more than 2 units from the anchor
                // counts as a swipe.
                startmousepos.y += (mousepos.y - startmousepos.y) / 40;
                if (transform.position.y > 0.45f && transform.position.y < 0.75f)
                {
                    if (where != 4)
                    {
                        if ((mousepos.y - startmousepos.y > 2))
                        {
                            where = 1;
                            velocity.y = 0;
                        }
                        if ((mousepos.y - startmousepos.y < -2))
                        {
                            where = 3;
                            velocity.y = 0;
                        }
                    }
                }
                else
                {
                    // Outside the surface band the anchor snaps to the finger, so a swipe made
                    // mid-jump does not carry over.
                    startmousepos = mousepos;
                }
            }
        }
    }
}
