/*
 * Empty subclass that makes the library's EasyDecal available under the Wrapper namespace.
 */
using UnityEngine;

namespace ch.sycoforge.Decal.Wrapper
{
    public class EasyDecal : ch.sycoforge.Decal.EasyDecal
    {

    }
}
