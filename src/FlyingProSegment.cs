/*
 * A track segment built on a Curve whose endpoints join it to its neighbours. On start it keeps
 * its letter three times in five, and it either turns snowy at level 4 or removes its particle
 * system. Once the duck's x passes the end point, it reports its length to FlyingPro.PassSegment.
 * On destruction it returns a letter still on the track to the spawn pool.
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

public class FlyingProSegment : MonoBehaviour
{
    public Curve curve;
    public FlyingProLetter letter;

    public Vector3 startConnectionPoint => curve.Evaluate(0);
    public Vector3 endConnectionPoint => curve.Evaluate(1);
    /// <summary>
    /// Straight-line distance between the endpoints, not arc length; PassSegment turns it into XP.
    /// </summary>
    public float length => Vector3.Distance(startConnectionPoint, endConnectionPoint);
    private bool passed;

    private void Start()
    {
        if (letter)
        {
            // Random.Range over ints excludes 5, so 0 to 2 out of 0 to 4 keeps the letter 3 times
            // in 5.
            if (Random.Range(0, 5) <= 2) letter.Initialise();
            else Destroy(letter.gameObject);
        }

        if (TrainingGame.instance.gameLevel == 4)
        {
            AlpineMode(gameObject);
        }
        else
        {
            Destroy(GetComponentInChildren<ParticleSystem>().gameObject);
        }
    }

    private void Update()
    {
        if (passed) return;
        // Reported once, guarded by passed.
        if (TrainingGame.GetInstance<FlyingPro>().duckTransform.position.x > endConnectionPoint.x)
        {
            passed = true;
            TrainingGame.GetInstance<FlyingPro>().PassSegment(length);
        }
    }

    private void OnDestroy()
    {
        // A collected letter is already destroyed, so only one still on the track is returned.
        if (letter)
        {
            TrainingGame.GetInstance<FlyingPro>().DespawnLetter(letter.letter);
        }
    }

    public void Connect(Vector3 connectionPoint)
    {
        // Moves the segment so its start point lands on connectionPoint, then 0.5 units left so it
        // overlaps the previous segment.
        transform.position = connectionPoint + (transform.position - startConnectionPoint) - Vector3.right * 0.5f;
    }

    public float GetDistanceFromGround()
    {
        // Distance from the duck to the nearest point on this segment's curve; it drives extra
        // gravity and camera framing.
        var closestPoint = curve.GetClosestPoint(TrainingGame.GetInstance<FlyingPro>().duckTransform.position);
        return Vector3.Distance(TrainingGame.GetInstance<FlyingPro>().duckTransform.position, closestPoint);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(startConnectionPoint, 1);
        Gizmos.DrawSphere(endConnectionPoint, 1);

        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(Vector3.zero, new Vector3(Mathf.Cos(10 * Mathf.Deg2Rad), -Mathf.Sin(10 * Mathf.Deg2Rad)) * 100);
    }

    public static void AlpineMode(GameObject gameObject)
    {
        Debug.Log("Alpine mode!");
        gameObject.GetComponentsInChildren<MeshRenderer>().ForEach(meshRenderer =>
        {
            if (
                meshRenderer.gameObject.CompareTag("Obstacle") || 
                meshRenderer.gameObject.CompareTag("Terrain")
            )
            {
                // Renderer.materials returns a copy, so the array is edited and then assigned
                // back.
                var materials = meshRenderer.materials; 
                // Terrain and curve-bearing obstacles get the snowy terrain material; other
                // obstacles get the snowy object material.
                if (meshRenderer.gameObject.GetComponent<Curve>() || meshRenderer.gameObject.CompareTag("Terrain"))
                {
                    materials[0] = TrainingGame.GetInstance<FlyingPro>().snowyTerrainMaterial;
                } 
                else
                {
                    materials[0] = TrainingGame.GetInstance<FlyingPro>().snowyObjectMaterial;
                }
    
                meshRenderer.materials = materials;
            }
        });
    }
    
    private void SetCoinMagnetRadii(float radius)
    {
        GetComponentsInChildren<Coin>().ForEach(coin =>
        {
            coin.magnetRadius = radius;
        });
    }

    private void InitialiseSnowParticles()
    {
        var snowParticles = GetComponentInChildren<ParticleSystem>();
        // Snow is centred over the segment's span with a radius of half its width, 50 units above
        // the highest bezier end point.
        var x = (endConnectionPoint.x + startConnectionPoint.x) / 2;
        var shape = snowParticles.shape;
        shape.radius = (endConnectionPoint.x - startConnectionPoint.x) / 2;
        Debug.Log($"shape radius set to {(endConnectionPoint.x - startConnectionPoint.x) / 2}");
        var y = curve.curveContainer.bezierCurves
            .Select(bc => bc.endPosition)
            .OrderByDescending(pos => pos.y)
            .First()
            .y;
        snowParticles.transform.position = new Vector3(x, y + 50, -10);
    }
}
