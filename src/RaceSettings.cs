using System;
using UnityEngine;

public class RaceSettings : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
    }
}
