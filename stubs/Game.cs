// Stand-in for the game's own classes (its arena, player, enemies, guns and HUD), which can't be
// had here. Only what the plug-in and the example call or patch, each done plainly. A method that
// the plug-in patches is NoInlining, so the runtime can't inline it past the patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The game's enemy kinds. Only the numbers that the plug-in casts are known, no names.</summary>
public enum EnemyType { }

public class EndlessGrid : MonoBehaviour
{
    public static EndlessGrid Instance;
    public int currentWave;
    public int enemyAmount;
    public EndlessCube[][] cubes;
    // The cubes drawn as one mesh, while their own renderers stay off.
    private GameObject combinedGridStaticObject;

    private void Awake()
    {
        Instance = this;
        combinedGridStaticObject = new GameObject("CombinedGridStatic");
        combinedGridStaticObject.transform.SetParent(transform, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NextWave() => currentWave++;
}

public class EndlessCube : MonoBehaviour { }

public class EnemyIdentifier : MonoBehaviour
{
    public EnemyType enemyType;
    public float health = 10f;
    public bool dead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeliverDamage(GameObject target, Vector3 force, Vector3 hitPoint, float multiplier, GameObject sourceWeapon)
    {
        if (dead) return;
        health -= multiplier;
        if (health <= 0f) dead = true;
    }
}

public class GroundCheck
{
    public bool onGround;
}

public class NewMovement : MonoBehaviour
{
    public static NewMovement Instance;
    public int hp = 100;
    /// <summary>Hard damage: health that healing can't bring back.</summary>
    public float antiHp;
    public bool dead;
    public bool sliding;
    public bool slamming;
    public Rigidbody rb;
    public GroundCheck gc = new GroundCheck();

    private void Awake()
    {
        Instance = this;
        rb = gameObject.AddComponent<Rigidbody>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetHurt(int damage, bool invincible, float scoreLossMultiplier, bool explosion, bool instablack, float hardDamageMultiplier, bool ignoreInvincibility)
    {
        if (dead) return;
        hp -= damage;
        antiHp += damage * hardDamageMultiplier;
        if (hp <= 0)
        {
            hp = 0;
            dead = true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetHealth(int health, bool silent)
    {
        if (!dead) hp = Math.Max(hp, Math.Min(hp + health, 100 - (int)antiHp));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSlide() => sliding = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSlam() => slamming = true;
}

public class Punch : MonoBehaviour
{
    // The game's own parry effects are not modelled.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Parry() { }
}

public class HookArm : MonoBehaviour
{
    // The whiplash's flight is not modelled.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Throw() { }
}

public class GunControl : MonoBehaviour
{
    public static GunControl Instance;
    public List<List<GameObject>> slots = new List<List<GameObject>>();
    /// <summary>Numbered 1 to 5.</summary>
    public int currentSlotIndex = 1;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchWeapon(int targetSlot, List<GameObject> targetVariations, bool lastUsed, bool scrolled, bool useRetainedVariation) =>
        currentSlotIndex = targetSlot;
}

public class HudMessageReceiver : MonoBehaviour
{
    public static HudMessageReceiver Instance;
    public string lastMessage;

    private void Awake() => Instance = this;

    public void SendHudMessage(string message, string input, string message2, int delay, bool silent, bool silentSound, bool important)
    {
        lastMessage = message;
        Console.WriteLine("  HUD: " + message.Replace("\n", "\n       "));
    }
}

public class BlackHoleProjectile : MonoBehaviour
{
    public float speed = 5f;
    private bool activated;

    public void Activate()
    {
        activated = true;
        gameObject.SetActive(true);
    }

    // Once activated it chases the player at its speed.
    private void Update()
    {
        NewMovement player = NewMovement.Instance;
        if (activated && player != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.deltaTime);
        }
    }
}

public class Grenade : MonoBehaviour
{
    public bool rocket;

    // Explodes: the rocket is gone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision) => Destroy(gameObject);
}

public class Projectile : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision) => Destroy(gameObject);
}
