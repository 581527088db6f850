using UnityEngine;

public class Referee : MonoBehaviour
{
}
