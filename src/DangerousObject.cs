/// <summary>
/// After the usual bounce handling, a touch from the player kills the duck and sets excludeLayers
/// to every layer, so this body stops colliding with anything.
/// </summary>
public class DangerousObject : BouncyObject
{
    protected virtual float duckKillDelay => 0.2f;
    public override void OnCollisionEnter(UnityEngine.Collision collision)
    {
        base.OnCollisionEnter(collision);
        if (!collision.gameObject.CompareTag("Player")) return;

        rigidbody.excludeLayers = ~default(UnityEngine.LayerMask);
        SwimmingBeginner.instance.DuckKilled(collision.GetContact(0).point);
    }


}
