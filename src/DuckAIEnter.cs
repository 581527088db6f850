using UnityEngine;

/// <summary>
/// The inside of an enterable building: shown when the building is entered, and a duck that comes
/// in walks on the inside grid until it leaves.
/// </summary>
public class DuckAIEnter : MonoBehaviour
{
    public AIGrid grid;
    public Transform spawnPoint;

    /// <summary>
    /// Like MoveIndoors, only a visible duck is brought inside.
    /// </summary>
    public void OnEnter(DuckAI duckAI)
    {
        gameObject.SetActive(true);
        if (!duckAI || !duckAI.isDuckVisible)
        {
            return;
        }

        duckAI.currentGrid = grid;
        duckAI.movement.isOffMainGrid = true;
        duckAI.movement.AlignToNewGrid(spawnPoint.position);
    }
}
