/*
 * Scene component holding two assignable audio clips, with no behaviour of its own.
 */
using UnityEngine;

public class OutroStorage : MonoBehaviour
{
    public AudioClip singlePoint;
    public AudioClip newPartUnlocked;
}
