/*
 * Short-lived trigger projectile that damages the monster it touches and removes itself on any
 * contact not tagged "Player", or when its lifetime runs out.
 */
using UnityEngine;

/// <summary>
/// Compact 2D projectile that damages monsters it touches.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
public sealed class MonsterProjectile2D : MonoBehaviour
{
    private float damage = 1f;
    private float remainingLifetime = 2f;

    /// <summary>
    /// Both values are clamped to 0.1, so a zero or negative lifetime still lasts one tenth of a
    /// second.
    /// </summary>
    public void Configure(float projectileDamage, float lifetime)
    {
        damage = Mathf.Max(0.1f, projectileDamage);
        remainingLifetime = Mathf.Max(0.1f, lifetime);
    }

    private void Update()
    {
        remainingLifetime -= Time.deltaTime;
        if (remainingLifetime <= 0f) Destroy(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Player-tagged colliders are passed through without destroying the projectile.
        if (other == null || other.CompareTag("Player")) return;

        MonsterAI2D monster = other.GetComponentInParent<MonsterAI2D>();
        if (monster != null) monster.TakeDamage(damage);
        Destroy(gameObject);
    }
}
