/*
 * Runs the duck in the running training. Each frame the duck drifts left by `speed`. It hops
 * forward for 24 frames when it passes x = -4.4, and a held input drives the jump animation. Once
 * `dead` is set (the tennis ball sets it), the inner sprite spins off the bottom of the screen and
 * `GameOver` then tallies distance, coins and running XP into `Globals`.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class RunningDuck : MonoBehaviour
    {
        public int hopping;
        public Animator anim;
        public int coins;
        public bool dead;
        public float yspeed;
        public GameObject gameover;
        public KeepRunningScore scoretext;
        public TextMesh distancetext;
        public TextMesh coinstext;
        public TextMesh totalcoinstext;
        public TextMesh xptext;
        public bool done;
        public bool go;
        public GameObject instructions;
        public bool ducklife2;
        public bool ducklife3;
        public SpriteRenderer eye;
        public SpriteRenderer iris;
        public Sprite winceEye;
        public float xspeed = 0.03f;

        void Start()
        {
            // Starting speed rises with running XP. For example, runxp 1500 gives 0.03 +
            // 1500/40000 = 0.0675.
            xspeed = 0.03f + Globals.runxp / 40000;
        }

        /// <summary>
        /// Scales the per-frame step to a 60 fps baseline. At 30 fps deltaTime is about 0.033, so
        /// each step is about twice as long and the speed per second stays the same.
        /// </summary>
        public float speed => xspeed * Time.deltaTime * 60;

        // Update is called once per frame
        void Update()
        {
            if (!dead)
            {
                transform.MoveX(-speed);
                if (go)
                {
                    // Adds 0.00001 per 60 fps frame, so the run gets about 0.0006 faster each
                    // second.
                    xspeed += (0.00001f) * Time.deltaTime * 60;
                    anim.SetBool("jumppushed", actionDown);
                }
                else if (actionDown)
                {
                    // The first press only starts the run; later presses reach the animator
                    // through the `go` branch.
                    go = true;
                    scoretext.gameObject.active = true;
                    instructions.SetActive(false);
                    Haptics.Light();
                }

                // `hopping` counts the frames of forward push that remain after a hop. The count
                // pauses while BigJump plays, because the BigJump branch below moves the duck
                // itself.
                if (hopping > 0)
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).nameHash != Animator.StringToHash("Base Layer.BigJump"))
                    {
                        // Moves right by at least 0.06 per 60 fps frame, or by `speed` if that is
                        // larger, so the leftward drift is cancelled and the duck gains ground.
                        transform.MoveX(speed < 0.06f * Time.deltaTime * 60 ? 0.06f * Time.deltaTime * 60 : speed);
                        hopping--;
                    }
                }

                if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.BigJump"))
                {
                    // A big jump cancels any hop frames still pending.
                    hopping = 0;
                    transform.MoveX(speed < 0.06f * Time.deltaTime * 60 ? 0.06f * Time.deltaTime * 60 : speed);
                }

                // The duck has drifted past the left threshold. At speed 0.03, a 24-frame hop
                // gives a net gain of 24 × (0.06 − 0.03) = 0.72 units.
                if (transform.position.x < -4.4f && hopping == 0)
                {
                    hopping = 24;
                    anim.SetTrigger("hop");
                }
            }
            else
            {
                // This branch runs every frame while dead, so the guard makes sure the fall
                // animation and heavy haptic start only once.
                if(!playingDeathAnimation)
                {
                    var innerDuck = transform.GetChild(0);
                    var startPos = innerDuck.position;
                    var startRot = innerDuck.eulerAngles.z;
                        
                    // Over 0.5 s, eased in, the child rotates 300 degrees and drops to 3 units
                    // below the camera's bottom; `GameOver` is called once the animation ends.
                    Co.Animate(.5f, f =>
                    {
                        innerDuck.transform.SetRotation(f.Lerp(startRot, startRot + 300));
                        innerDuck.transform.position = f.Lerp(startPos, 
                            new Vector3(startPos.x, CameraFinder.main.Bottom() - 3));
            
                    }, Co.Ease.In).Then(GameOver);
                    Haptics.Heavy();
                }
                playingDeathAnimation = true;
                anim.enabled = false;
                eye.sprite = winceEye;
                iris.enabled = false;
            }
        }

        /// <summary>
        /// A held mouse button or a held space key both count as the action.
        /// </summary>
        static bool actionDown => Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space);

        bool playingDeathAnimation = false;

        /// <summary>
        /// Called once, when the death animation ends. XP is the rounded score / 20; for example,
        /// score 500 gives 25. The run's coins are added to the global total, and running XP is
        /// capped at 1500.
        /// </summary>
        void GameOver()
        {
            done = true;
            gameover.SetActive(true);
            scoretext.gameObject.SetActive(false);
            distancetext.text = Mathf.Round(scoretext.score) + "";
            coinstext.text = coins + "";
            xptext.text = Mathf.Round(scoretext.score / 20) + "";
            Globals.coins += coins;
            totalcoinstext.text = Globals.coins + "";
            Globals.runxp += Mathf.Round(scoretext.score / 20);
            if (Globals.runxp > 1500)
            {
                Globals.runxp = 1500;
            }
        }
    }
}
