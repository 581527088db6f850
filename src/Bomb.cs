/*
 * Ammo whose hit also hides the mesh renderer found on it or its children.
 */
using UnityEngine;

public class Bomb : Ammo
{
    public override void Hit()
    {
        base.Hit();
        
        GetComponentInChildren<MeshRenderer>().enabled = false;
    }
}
