// Headless stand-in for the Unity engine (see README): legacy particles (ParticleEmitter, ParticleAnimator, ParticleRenderer, ParticleRenderMode); particles are only counted.
namespace UnityEngine
{
    public enum ParticleRenderMode
    {
        Billboard = 0,
        SortedBillboard = 2,
        Stretch = 3,
        HorizontalBillboard = 4,
        VerticalBillboard = 5,
    }

    public class ParticleEmitter : Component
    {
        bool m_Emit = true;
        bool m_Enabled = true;
        float m_StopTime = float.NegativeInfinity;

        public bool emit
        {
            get => m_Emit;
            set { if (m_Emit && m_Enabled && !value) m_StopTime = Time.time; m_Emit = value; }
        }

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Emit && m_Enabled && !value) m_StopTime = Time.time; m_Enabled = value; }
        }

        public float minEnergy { get; set; } = 3f;
        public float maxEnergy { get; set; } = 3f;
        public float minEmission { get; set; } = 50f;
        public float maxEmission { get; set; } = 50f;

        // While emitting: emission rate x average energy; after emission stops, the count falls to
        // zero over maxEnergy seconds.
        public int particleCount
        {
            // Unity counts the particles it actually simulates, while this stub computes a figure
            // from the settings: with the defaults, 50 per second times 3 seconds of energy gives
            // 150 while emitting.
            get
            {
                float rate = (minEmission + maxEmission) * 0.5f;
                float life = (minEnergy + maxEnergy) * 0.5f;
                float full = rate * life;
                if (full <= 0f) return 0;
                if (m_Emit && m_Enabled) return (int)System.Math.Ceiling(full);
                float since = Time.time - m_StopTime;
                if (maxEnergy <= 0f || since >= maxEnergy) return 0;
                return (int)System.Math.Ceiling(full * (1f - since / maxEnergy));
            }
        }
    }

    public sealed class ParticleAnimator : Component
    {
        public Color[] colorAnimation { get; set; } =
        {
            new Color(1, 1, 1, 1), new Color(1, 1, 1, 1), new Color(1, 1, 1, 1), new Color(1, 1, 1, 1), new Color(1, 1, 1, 1),
        };
    }

    public sealed class ParticleRenderer : Renderer
    {
    }
}
