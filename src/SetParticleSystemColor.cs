/*
 * Recolours a set of particle systems: each configuration entry chooses whether its system's start
 * colour, its trail colour over lifetime, or both are overwritten, with either one colour or a
 * two-colour range.
 */
using System;
using UnityEngine;

public class SetParticleSystemColor : MonoBehaviour
{
    [SerializeField] SystemConfiguration[] configurations;

    /// <summary>
    /// Serializable so each entry can be edited in the inspector.
    /// </summary>
    [Serializable]
    struct SystemConfiguration
    {
        public ParticleSystem ps;
        public bool setMainStartColor;
        public bool setTrailColor;
    }

    public void SetColor(Color color)
    {
        for (int i = 0; i < configurations.Length; i++)
        {
            if (configurations[i].setMainStartColor)
            {
                // Particle system modules are struct views onto the system, so assigning through
                // this local copy changes the system itself.
                ParticleSystem.MainModule main = configurations[i].ps.main;
                main.startColor = color;
            }
            if (configurations[i].setTrailColor)
            {
                ParticleSystem.TrailModule trails = configurations[i].ps.trails;
                trails.colorOverLifetime = new ParticleSystem.MinMaxGradient( color);
            }
        }
    }

    public void SetColor(Color c1, Color c2)
    {
        for (int i = 0; i < configurations.Length; i++)
        {
            if (configurations[i].setMainStartColor)
            {
                ParticleSystem.MainModule main = configurations[i].ps.main;
                // The two-colour MinMaxGradient picks between c1 and c2 at random instead of
                // blending over time.
                main.startColor = new ParticleSystem.MinMaxGradient(c1,c2);
            }
            if (configurations[i].setTrailColor)
            {
                ParticleSystem.TrailModule trails = configurations[i].ps.trails;
                trails.colorOverLifetime = new ParticleSystem.MinMaxGradient(c1, c2);
            }
        }
    }
}
