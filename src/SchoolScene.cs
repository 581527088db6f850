using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The school scene's singleton: its class slots and the dark cover drawn behind a slot while its
/// duck chooser is open.
/// </summary>
public class SchoolScene : MonoBehaviour
{
    public static SchoolScene instance;

    public List<SchoolCapsule> schoolCapsules;
    public Image darkCover;

    void Awake()
    {
        instance = this;
    }
}
