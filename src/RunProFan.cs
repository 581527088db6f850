using UnityEngine;

/// <summary>
/// A fan panel of the pro running tube; its blades spin faster with the difficulty.
/// </summary>
public class RunProFan : MonoBehaviour
{
    public float spinSpeed;

    public void Init(float difficulty)
    {
        spinSpeed = Mathf.Lerp(180, 720, difficulty);
    }

    void Update()
    {
        transform.Rotate(0, spinSpeed * Time.deltaTime, 0);
    }
}
