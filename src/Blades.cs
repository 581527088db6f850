/*
 * An Ammo subclass that only adds a reference to a screw object.
 */
using UnityEngine;
using Mivoza;

public class Blades : Ammo
{
    public GameObject screw;
}
