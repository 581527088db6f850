using Mivoza;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

//a FlockInteractable is an object which the player can interact with directly by clicking on it.
public class FlockInteractable : BaseFlockObject
{
    public virtual void Click()
    {

    }

    public virtual void DirectDuckClick() //clicking on a FlockInteractable not as a building, but as a resolution to a thought.
    {

    }

    public virtual void MouseEnter()
    {

    }

    public virtual void MouseExit()
    {

    }

    /// <summary>
    /// Subclasses are expected to override this; the base version logs an error and falls back to
    /// the "DecorationThoughts" info.
    /// </summary>
    protected override FlockObjectInfo GetInfo()
    {
        Debug.LogError("This should never get called from here!! I am " + gameObject.name);
        return GetInfo("DecorationThoughts");
    }
}
