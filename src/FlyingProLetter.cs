/*
 * A collectible letter that turns to face the camera and bobs. On a Player trigger it hands its
 * letter to FlyingPro.CollectLetter and destroys itself.
 */
using UnityEngine;
using Mivoza;

public class FlyingProLetter : MonoBehaviour
{
    public TrainingGame.DUCKLetter letter { get; private set; }
    public SpriteRenderer letterImage;

    private void Update()
    {
        // Forward points from the camera to the letter, so the sprite faces the camera.
        transform.forward = -(CameraFinder.main.transform.position - transform.position).normalized;
        letterImage.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 3) * 0.25f);
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            var flyingPro = TrainingGame.GetInstance<FlyingPro>();
            flyingPro.CollectLetter(letter);
            Destroy(gameObject);
        }
    }

    public void Initialise()
    {
        var letterToSpawn = TrainingGame.GetInstance<FlyingPro>().GetLetterToSpawn();
        // No letter is available below level 3, or when all four are collected or already on the
        // track, so the object removes itself.
        if (letterToSpawn == null) 
        {
            Destroy(gameObject);
            return;
        }
        letter = (TrainingGame.DUCKLetter) letterToSpawn;
        letterImage.sprite = letter switch
        {
            TrainingGame.DUCKLetter.D => FlyingProUI.instance.D,
            TrainingGame.DUCKLetter.U => FlyingProUI.instance.U,
            TrainingGame.DUCKLetter.C => FlyingProUI.instance.C,
            _ => FlyingProUI.instance.K
        };
    }
}
