/*
 * Each time this object's particle system hits another object, it gets that hit's collision events
 * and calls Extinguish on each hit collider that has an ExtinguishableFire.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollision : MonoBehaviour
{
    /// <summary>
    /// Reused on every call. GetCollisionEvents fills it and returns the count, so only that many
    /// entries are read.
    /// </summary>
    List<ParticleCollisionEvent> m_CollisionEvents = new List<ParticleCollisionEvent>();
    ParticleSystem m_ParticleSystem;

    void Start()
    {
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }

    void OnParticleCollision(GameObject other)
    {
        int numCollisionEvents = ParticlePhysicsExtensions.GetCollisionEvents(m_ParticleSystem, other, m_CollisionEvents);

        for (int i = 0; i < numCollisionEvents; i++)
        {
            ExtinguishableFire extinguishable = m_CollisionEvents[i].colliderComponent.GetComponent<ExtinguishableFire>();
            if (extinguishable != null)
            {
                extinguishable.Extinguish();
            }
        }
    }
}
