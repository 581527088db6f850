/*
 * Builds a bridge between two points as a named group under bridgesObject: a beam stretched to the
 * span, a row of randomly chosen planks along it and wood blockers at its ends. Each blocker has a
 * 50% chance of a coin above it. SpawnBridge is the entry point, and its helpers run in a fixed
 * order because the planks need the direction the beam faces.
 */
using UnityEngine;
using Mivoza;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;

public class BridgeManager : MonoBehaviour
{
    public GameObject beamPrefab;

    public GameObject bridgesObject;

    public GameObject woodBlockerPrefab;

    public GameObject[] plankPrefabs;

    public Vector3 plankStartingOffset;

    public Vector3 woodBlockerOffset;

    private const float beamScaleMapping = 0.0634f;

    private const float beamBaseScale = 0.28f;

    private const float plankSpawnMapping = 4.3f;

    private const float plankSpacing = 0.23f;

    private const int plankSkipCount = 0;

    /// <summary>
    /// Static, so the Bridge{n} names keep counting across every BridgeManager instance.
    /// </summary>
    private static int bridgeCount = 0;

    public void SpawnBridge(Vector3 startPosition, Vector3 endPosition, bool firstBridge)
    {
        bridgeCount++;
        float length = Vector3.Distance(startPosition, endPosition);
        Quaternion rotation = Quaternion.LookRotation(endPosition - startPosition);
        Transform spawnTransform = CreateSpawnTransform();
        // Only the first bridge gets a start blocker, but every bridge adds one at its end, so a
        // chain of bridges gets one blocker per joint.
        if (firstBridge)
        {
            SpawnWoodBlocker(startPosition, spawnTransform);
        }

        Vector3 forwardDirection = SpawnStart(startPosition, length, spawnTransform, rotation);
        SpawnPlanks(startPosition, length, spawnTransform, forwardDirection, rotation);
        SpawnWoodBlocker(endPosition, spawnTransform);
    }

    private Transform CreateSpawnTransform()
    {
        return new GameObject($"Bridge{bridgeCount}")
        {
            transform =
            {
                parent = bridgesObject.transform
            }
        }.transform;
    }

    private Vector3 SpawnStart(Vector3 startPosition, float size, Transform spawnTransform, Quaternion rotation)
    {
        GameObject gameObject = Instantiate(beamPrefab, startPosition, rotation, spawnTransform);
        // Beam Z scale grows with the span: a 10-unit bridge gives 0.0634 × 10 = 0.634.
        gameObject.transform.localScale = new Vector3(beamBaseScale, beamBaseScale, beamScaleMapping * size);
        return gameObject.transform.forward;
    }

    private void SpawnPlanks(Vector3 startPosition, float size, Transform spawnTransform, Vector3 forwardDirection, Quaternion rotation)
    {
        Vector3 a = startPosition + plankStartingOffset;
        // A 10-unit span gives round(43) = 43 planks spaced 0.23 apart, so the last plank sits
        // 9.66 past the offset start.
        int plankCount = Mathf.RoundToInt(size * plankSpawnMapping);
        for (int i = 0; i < plankCount; i++)
        {
            if (i >= plankSkipCount)
            {
                Vector3 position = a + forwardDirection * (plankSpacing * i);
                Instantiate(plankPrefabs.Random(), position, rotation * UnityEngine.Quaternion.Euler(new Vector3(0f, 90f, 0f)), spawnTransform);
            }
        }
    }

    private void SpawnWoodBlocker(Vector3 position, Transform spawnTransform)
    {
        if (RandomExtended.RandomBool())
        {
            CoinManager.instance.SpawnCoin(position + Vector3.up * 0.5f);
        }

        Instantiate(woodBlockerPrefab, position + woodBlockerOffset, Unity.Mathematics.quaternion.identity, spawnTransform);
    }
}
