// Stand-in of the host game: fish, the fishing float, thrown projectiles and skill types.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Axes,
        Clubs,
        Spears,
        Bows,
        Fishing
    }
}

public class Fish : MonoBehaviour
{
    public EffectList m_jumpEffects = new EffectList();
    public List<BaitSetting> m_baits = new List<BaitSetting>();

    [Serializable]
    public class BaitSetting
    {
        public ItemDrop m_bait;
        public float m_chance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }
}

public class FishingFloat : MonoBehaviour
{
    // Stamina used while a fish is hooked, and per pull.
    public float m_hookedStaminaPerSec = 10f;
    public float m_hookedStaminaPerSecMaxSkill = 4f;
    public float m_pullStaminaUse = 8f;

    // Casting itself is not played here; the plug-in patches this call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, ItemDrop.ItemData item)
    {
    }
}

// A thrown weapon: flies under gravity and, on reaching the seabed, drops the thrown item there.
public class Projectile : MonoBehaviour
{
    public float m_gravity = 9.81f;
    public bool m_respawnItemOnHit = true;

    private Vector3 m_vel;
    private ItemDrop.ItemData m_spawnItem;
    private bool m_didHit;
    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, ItemDrop.ItemData item)
    {
        m_vel = velocity;
        m_spawnItem = item;
        m_nview = GetComponent<ZNetView>();
    }

    private void FixedUpdate()
    {
        if (m_didHit || (m_nview != null && !m_nview.IsValid()))
        {
            return;
        }
        float dt = Time.fixedDeltaTime;
        m_vel = m_vel + Vector3.down * (m_gravity * dt);
        Vector3 position = transform.position + m_vel * dt;
        if (m_vel.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(m_vel);
        }
        float ground = WorldGenerator.GroundHeight;
        if (position.y > ground)
        {
            transform.position = position;
            return;
        }

        position.y = ground;
        transform.position = position;
        m_didHit = true;
        if (m_respawnItemOnHit && m_spawnItem != null)
        {
            ItemDrop.DropItem(m_spawnItem, 1, position, transform.rotation);
        }
        if (m_nview != null)
        {
            m_nview.Destroy();
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
