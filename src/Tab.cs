/*
 * Base for menu tabs; DuckMenu calls UpdateMenu when a tab opens.
 */
using UnityEngine;

public class Tab : MonoBehaviour {
    public virtual void UpdateMenu(Duck duck, DuckMenu duckMenu) {}
}
