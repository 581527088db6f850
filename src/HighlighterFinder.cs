/*
 * Empty marker component. HighlighterManager.FindRenderers gathers the Renderer on every object
 * that carries one.
 */
using UnityEngine;

public class HighlighterFinder : MonoBehaviour
{

}
