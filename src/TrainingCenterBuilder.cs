/*
 * Sets up the training centre's grounds on load: it enables podiums for the saved number of extra
 * trainers and registers a ground grid. Each frame it keeps the running-trainer alert pinned over
 * the building.
 */
using UnityEngine;
using Mivoza;

public class TrainingCenterBuilder : AIGrid
{
    public GameObject gridObject;

    public TrainingPlatform[] platforms;

    public Vector3 alertOffset;

    private void Awake()
    {
        BuildCenter(SaveData.profile.theFlock.extraTrainerCount);

        AddGrid(new GameObject[] { gridObject }, 1, GridPosition.TerrainType.Ground, transform);

        CreateEverything(() => new(), () => new());
    }

    private void BuildCenter(int trainerCount)
    {
        // A platform is enabled while its index is at most trainerCount, so a count of 0 enables
        // the first platform and a count of 2 enables three.
        int treeIndex = 0;

        foreach (var platform in platforms)
        {
            platform.UpdatePodium(treeIndex <= trainerCount);
            treeIndex++;
        }
    }

    void LateUpdate()
    {
        if(!TheFlockManager.instance.runningTrainerAlert.activeInHierarchy)
        {
            return;
        }

        // Runs in LateUpdate, after the frame's Update calls. The alert pulses in scale between
        // 0.9 and 1.1 on real time and is hidden while the camera is in the Stairs state.
        TheFlockManager.instance.runningTrainerAlert.transform.localPosition = TheFlockManager.instance.runningTrainerAlert.GetComponentInParent<Canvas>().WorldToCanvasPosition(transform.position + alertOffset);
        TheFlockManager.instance.runningTrainerAlert.transform.SetScaleXYZ(1f + Mathf.Sin(Time.realtimeSinceStartup * 5f) * .1f);
        TheFlockManager.instance.runningTrainerAlert.GetComponent<UnityEngine.UI.Image>().enabled = FlockCamera.instance.state != FlockCamera.State.Stairs;
    }
}
