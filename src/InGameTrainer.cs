/*
 * A trainer character with a speech bubble, used across training scenes and the flock. The skill
 * field chooses its behaviour. Start sets the text to a fixed line, a running-level line or a
 * rotating quote. Update decides whether the bubble shows and eases its scale and alpha.
 * LateUpdate pins the bubble above the head in canvas space, and Say shows a line for a set time.
 */
using UnityEngine;
using Mivoza;
using TMPro;
using static Duck;
using RunningBeginnerTraining;

public class InGameTrainer : MonoBehaviour
{
    public Skill skill;
    public Transform head;
    public RectTransform bubbleContainer;
    public TextMeshProUGUI bubbleText;
    public Animator animator;
    protected bool showingBubble;
    public Vector3 bubbleOffset = new Vector3(0, 0.75f);
    protected float f;
    protected float velocity;
    public bool readyToMove;
    public GameObject objectToHide;

    /// <summary>
    /// Read only by the Energy branch of Update.
    /// </summary>
    public bool canShowBubble = true;

    /// <summary>
    /// Compared against squared distance, so 50 means a radius of about 7.07.
    /// </summary>
    public float swimmingTalkRange = 50f;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened trainer.
    /// </summary>
    public static InGameTrainer instance;

    private void Awake()
    {
        instance = this;
    }

    public virtual void Start()
    {
        Debug.Log("idle");
        animator.Play("IdleBob");

        if (skill == Skill.Energy)
        {
            bubbleText.text = "I wonder if you can make it up these muddy stairs";
        }

        if (skill == Skill.Running)
        {
            // Running level 0 gets the first line and levels 1 and 2 the next two. Level 3 gets
            // the stairs line, and level 4 or higher gets a rotating quote.
            if (SaveData.profile.mainDuck.stats.running.level < 1)
            {
                bubbleText.text = "Run as far as you can without falling!";
            }
            else if (SaveData.profile.mainDuck.stats.running.level < 2)
            {
                bubbleText.text = "Let's try to get to level 3!";
            }
            else if (SaveData.profile.mainDuck.stats.running.level < 3)
            {
                bubbleText.text = "You're almost at level 3!";
            }
            else if (SaveData.profile.mainDuck.stats.running.level < 4)
            {
                bubbleText.text = "I bet you could run up the stairs in the flock now!";
            }
            else
            {
                bubbleText.text = MotivationalQuote();
            }
        }


        if (skill == Skill.Swimming)
        {
            bubbleText.text = WackyQuote();

        }
        if(skill == Skill.Flying)
        {
            bubbleText.text = SarcyQuote();
        }

        if(skill == Skill.Climbing)
        {
            bubbleText.text = CrazyQuote();
            animator.Play("ClimbIdle");

        }
        if(skill == Skill.Balancing)
        {
            bubbleText.text = CattyQuote();

            // A Balancing trainer shows its bubble for the first 3 seconds only.
            showingBubble = true;

            Co.Wait(3).Then(() =>
            {
                showingBubble = false;
            });
        }

        // Start pads the text bounds by 30. Update then pads by 50 on every frame.
        bubbleContainer.sizeDelta = bubbleText.textBounds.size + new Vector3(30f, 30f);
    }

    public virtual void Update()
    {

        if (skill == Skill.Energy)
        {
            // Casts the mouse ray out to the trainer's distance from the camera. The bubble shows
            // when that point is within about 2.24 units (squared 5) and the camera is Free.
            var distance = Vector3.Distance(CameraFinder.main.transform.position, transform.position);
            var mouseOverDuckPos = CameraFinder.main.ScreenPointToRay(Input.mousePosition).GetPoint(distance);
            showingBubble = (mouseOverDuckPos - transform.position).sqrMagnitude < 5 && FlockCamera.instance.state == FlockCamera.State.Free;

            // Any of these checks can hide the bubble, whatever the hover result.
            if(PopupManager.popupShowing)
            {
                showingBubble = false;
            }

            if(ContextMenu.isShowing)
            {
                showingBubble = false;
            }

            if(!canShowBubble)
            {
                showingBubble = false;
            }

            if(objectToHide)
            {
                objectToHide.SetActive(!showingBubble);
            }
        }

        if (skill == Skill.Running)
        {
            var pos = DuckControl.instance.rigidbody.position;
            // The bubble shows while the running duck is within about 2.24 units.
            showingBubble = (pos - transform.position).sqrMagnitude < 5;

            // readyToMove is set once the trainer is more than 5 units behind the camera in z. It
            // is never cleared here.
            if (transform.position.z < CameraFinder.main.transform.position.z - 5)
            {
                readyToMove = true;
            }
        }

        if (skill == Skill.Swimming)
        {
            var pos = SwimmingBeginnerTraining.DuckControl.instance.rigidbody.position;
            showingBubble = (pos - transform.position).sqrMagnitude < swimmingTalkRange;

            if (transform.position.z < CameraFinder.main.transform.position.z - 5)
            {
                readyToMove = true;
            }
        }

        // ONLY FOR FLYING - IF THE MOVING DUCK GOES OFF SCREEN FAST, TIPS WILL SPIN UNNATURALLY
        if (skill == Skill.Flying && !CameraFinder.PointIsOnScreenPerspective(transform.position))
        {
            // Child 1 is mirrored with the sign of the x offset so it faces the flying duck.
            transform.GetChild(1).SetScaleX(-Mathf.Sign(FlyingBeginner.FlyingBeginnerMovement.instance.duckAvatar.transform.position.x - transform.position.x));
        }

        if (skill == Skill.Climbing)
        {
            var pos = ClimbingBeginner.ClimbingBeginnerDuck.instance.body.position;
            // Climbing compares only height, and the bubble shows within 3 units vertically.
            showingBubble = (pos.y - transform.position.y).Abs() < 3;
        }


        // Eases f toward 1 or 0 over about 0.1 seconds. f drives both the bubble's scale and its
        // alpha.
        f = Mathf.SmoothDamp(f, showingBubble ? 1 : 0, ref velocity, 0.1f);
        bubbleContainer.SetScaleXYZ(f);
        bubbleContainer.GetComponent<CanvasGroup>().alpha = f;
        bubbleContainer.sizeDelta = bubbleText.textBounds.size + new Vector3(50f, 50f);
    }

    public void ShowBubble()
    {
        showingBubble = true;
    }
    public void Say(string dialogue, float duration)
    {
        // Ignored while a bubble is showing. An earlier timer can still hide the bubble before
        // this call's duration ends.
        if (showingBubble)
        {
            return;
        }

        bubbleText.text = dialogue;

        showingBubble = true;

        Co.Wait(duration).Then(() =>
        {
            showingBubble = false;
        });
    }

    protected virtual void LateUpdate()
    {
        bubbleContainer.transform.localPosition = (Vector3)bubbleContainer.GetComponentInParent<Canvas>().WorldToCanvasPosition(head.position + bubbleOffset);
    }

    /// <summary>
    /// Static, so all five quote methods and every trainer share one counter. Each call increments
    /// it before indexing, so with quoteId at 0 the first WackyQuote returns "Let's see how far you
    /// can get!".
    /// </summary>
    static int quoteId;

    string WackyQuote()
    {
        quoteId++;

        var quotes = new string[] { "Keep swimming little duck!", "Let's see how far you can get!", "Fancy a cup of tea when you're done?", "Here's a tip: don't blow yourself up!", "Splish splash splosh!", "Ooh... that was a close shave!", "Hope the cold water isn't putting you off!", "Have you seen my boat?", "Give it some gusto!" };
        return quotes[quoteId % quotes.Length];
    }

    string MotivationalQuote()
    {
        quoteId++;

        var quotes = new string[] { "Let's go!", "Health is wealth!", "Easy!", "You've got this!", "Light work!", "This is nothing to you!", "You can do this in your sleep!", "Cash those cheques!", "Get that money!", "Slow money is better than no money" };
        return quotes[quoteId % quotes.Length];
    }

    string SarcyQuote()
    {
        quoteId++;

        var quotes = new string[] { "Is that all you've got?", "Try not to wipe out this time!", "Not bad for a duck!", "Is that all those tiny wings can do?", "Let's try something harder!", "That's the easy cave complete!", "I could do this in my sleep!", "Don't hit your head!", "Time for the next challenge!", "The next one will be harder!" };
        return quotes[quoteId % quotes.Length];
    }

    string CrazyQuote()
    {
        quoteId++;

        var quotes = new string[] { "It's time to climb!", "Quit hanging around, buddy!", "Go bananas!", "Let's see that grip in action!", "This is so much fun!", "These grips are good, trust me!", "Swing with your wing!", "Don't go flying through any windows!", "How tall IS this building?!", "Whew... it's so hot!" };
        return quotes[quoteId % quotes.Length];
    }

    string CattyQuote()
    {
        quoteId++;

        var quotes = new string[] { "Overcome your imbalances!", "Be at one with the balance", "Let's build that tower!", "Keep pouncing on your goals!", "You've only just scratched the surface!", "Don't be a scaredy-cat, keep going!", "Paws for a second, but never stop!" };
        return quotes[quoteId % quotes.Length];
    }

}
