// Stand-in for UnityEngine's ParticleSystem and its modules (plain: keeps what is set; the module structs write through to the system).
namespace UnityEngine
{
    public enum ParticleSystemCollisionType { Planes }

    public partial class ParticleSystem : Component
    {
        MinMaxGradient startColorValue, colorOverLifetimeValue;
        MinMaxCurve startSpeedValue, startLifetimeValue, rateOverTimeValue, rateOverDistanceValue;
        float durationValue = 5f, shapeRadius = 1f, sizeMultiplierValue = 1f;
        Vector3 shapeScale = Vector3.one;
        bool collisionEnabled, sizeOverLifetimeEnabled;
        ParticleSystemCollisionType collisionType;

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        /// <summary>
        /// Kept apart from main.startLifetime here, so setting one leaves the other unchanged; in
        /// Unity this older property reads and writes the main module's start lifetime.
        /// </summary>
        public float startLifetime { get; set; } = 5f;
        public void Play() => isPlaying = true;
        /// <summary>
        /// withChildren is ignored, and only the playing flag changes; nothing is simulated.
        /// </summary>
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Emits nothing in this stub, while Unity spawns count particles at once.
        /// </summary>
        public void Emit(int count) { }
        public void Clear() { }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public partial struct MinMaxCurve
        {
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public partial struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }

        public partial struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColorValue; set => ps.startColorValue = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeedValue; set => ps.startSpeedValue = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetimeValue; set => ps.startLifetimeValue = value; }
            public float duration { get => ps.durationValue; set => ps.durationValue = value; }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTimeValue; set => ps.rateOverTimeValue = value; }
            public MinMaxCurve rateOverDistance { get => ps.rateOverDistanceValue; set => ps.rateOverDistanceValue = value; }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
        }

        public partial struct CollisionModule
        {
            readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.collisionEnabled; set => ps.collisionEnabled = value; }
            public ParticleSystemCollisionType type { get => ps.collisionType; set => ps.collisionType = value; }
            /// <summary>
            /// Ignored here; Unity adds the transform as a collision plane of the module.
            /// </summary>
            public void AddPlane(Transform transform) { }
        }

        public partial struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.sizeOverLifetimeEnabled; set => ps.sizeOverLifetimeEnabled = value; }
            public float sizeMultiplier { get => ps.sizeMultiplierValue; set => ps.sizeMultiplierValue = value; }
        }

        public partial struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get => ps.colorOverLifetimeValue; set => ps.colorOverLifetimeValue = value; }
        }
    }
}
