/*
 * Sets the Animator's "Animation" integer to the serialized value at Start.
 */
using UnityEngine;

public class Simple_SetAnimation : MonoBehaviour
{
    [SerializeField] int animation;

    void Start()
    {
        GetComponent<Animator>().SetInteger("Animation", animation);
    }
}
