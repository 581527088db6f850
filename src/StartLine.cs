using UnityEngine;

public class StartLine : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last StartLine to awake wins; reading it before any Awake has run
    /// yields null.
    /// </summary>
    public static StartLine instance;
    public ParticleSystem[] confettis;
    public AudioClip sound;
    private void Awake()
    {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    public void ShootConfetti()
    {
        // Plays every assigned confetti system; an unassigned array or a null entry throws here
        // before sound and rumble run.
        foreach (var item in confettis)
        {
            item.Play();
        }
        Mivoza.SFX.PlayClip(sound, false);
        RumbleManager.Fast();
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
