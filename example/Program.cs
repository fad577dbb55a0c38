// Plays the arena as the game would, with the plug-in loaded as BepInEx would load it.
// Usage: dotnet run --project example -- [waves, default 15] [seed, default 1]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyberGrindRoulette;
using UnityEngine;
using UnityEngine.SceneManagement;

// Runs a scripted play-through of several arena waves with the plug-in loaded, seeding the
// engine's random generator so that a run can be repeated. Each wave restores V1, advances the
// grid and spawns enemies. It then steps up to 400 frames. Fixed frames trigger a parry, a hook
// throw, a slide and two thrown shots, while on a regular cycle V1 shoots, is hurt, heals and
// tries the next weapon slot. The loop's locals collect readings that are printed as one report
// per wave. After the last wave the main menu is loaded to show which plug-in state survives
// leaving the arena.
int waves = args.Length > 0 ? int.Parse(args[0]) : 15;
// A non-numeric argument makes int.Parse throw. Seeding also makes the random draws the same from
// one run to the next, so two runs with the same seed print the same report.
UnityEngine.Random.InitState(args.Length > 1 ? int.Parse(args[1]) : 1);

Host.LoadPlugin();
EndlessGrid grid = Host.LoadArena();
NewMovement v1 = NewMovement.Instance;
GunControl guns = GunControl.Instance;
// Cell [0][0] is the floor that every hand-made collision below reports as hit.
GameObject floor = grid.cubes[0][0].gameObject;
// Panel compares against this to print only on change; every real line starts with "  panel", so
// the first call always prints.
string lastPanel = "";

for (int wave = 1; wave <= waves; wave++)
{
    // Between waves V1 heals up, or respawns if it died.
    if (v1.dead) Console.WriteLine("V1 respawns");
    // V1 is restored by hand before NextWave, so each wave starts at 100 hp, with no hard damage
    // and at rest, whatever happened in the wave before.
    v1.dead = false;
    v1.hp = 100;
    v1.antiHp = 0f;
    v1.rb.velocity = Vector3.zero;
    Console.WriteLine($"=== wave {wave}");
    grid.NextWave();
    Host.Frame();
    Panel();

    List<EnemyIdentifier> enemies = Host.SpawnEnemies(grid, 8f);
    // shotMin starts at MaxValue so the first shot's multiplier always replaces it; rise keeps the
    // fastest upward speed seen after any frame.
    float shotMin = float.MaxValue, shotMax = 0f, rise = 0f, parryDamage = 0f;
    Vector3 hookPull = Vector3.zero;
    bool slid = false;
    int rocketHits = 0, orbHits = 0;
    // A sorted set lists each refused slot once and in order, however often it was refused.
    var refused = new SortedSet<int>();
    GameObject rocket = null, orb = null;
    // The black hole is looked up once at the start of the wave; only active ones are found, and
    // none gives null and a start distance of 0.
    BlackHoleProjectile hole = UnityEngine.Object.FindObjectsOfType<BlackHoleProjectile>().FirstOrDefault();
    float holeStart = hole != null ? Vector3.Distance(hole.transform.position, v1.transform.position) : 0f;

    // The wave ends after 400 frames, when V1 dies or when every spawned enemy is dead, whichever
    // comes first.
    for (int frame = 0; frame < 400 && !v1.dead && enemies.Any(e => !e.dead); frame++)
    {
        v1.gc.onGround = frame % 30 == 0;   // V1 lands every three seconds
        Host.Frame();
        rise = Mathf.Max(rise, v1.rb.velocity.y);
        switch (frame)
        {
            case 2:
                // The parry's effect is measured as the drop in total enemy health across the
                // call.
                float before = enemies.Sum(e => e.health);
                v1.GetComponent<Punch>().Parry();
                parryDamage = before - enemies.Sum(e => e.health);
                break;
            case 3:
                // Velocity is zeroed before the throw so that hookPull holds only what the hook
                // added, and zeroed again so that V1 does not keep that pull.
                v1.rb.velocity = Vector3.zero;
                v1.GetComponent<HookArm>().Throw();
                hookPull = v1.rb.velocity;
                v1.rb.velocity = Vector3.zero;
                break;
            case 4:
                v1.StartSlide();
                // Whether the slide started is read at once; sliding is then cleared so later
                // frames run as if V1 were not sliding.
                slid = v1.sliding;
                v1.sliding = false;
                break;
            case 5:
                // The rocket and the enemy projectile start with downward velocities and get no
                // collisions except the ones sent by hand below.
                rocket = new GameObject("Rocket");
                rocket.AddComponent<Grenade>().rocket = true;
                rocket.AddComponent<Rigidbody>().velocity = new Vector3(0f, -30f, 10f);
                orb = new GameObject("Enemy projectile");
                orb.AddComponent<Projectile>();
                orb.AddComponent<Rigidbody>().velocity = new Vector3(0f, -20f, -10f);
                break;
            case 160:
                Panel();
                break;
        }
        // The rocket and the projectile hit the floor every 0.2 s while they last.
        if (frame > 5 && frame % 2 == 0 && rocket != null && rocketHits < 6)
        {
            // Hits fall on frames 6, 8 … 16 at most; once an object is destroyed it compares equal
            // to null and its hits stop.
            rocketHits++;
            rocket.GetComponent<Grenade>().OnCollisionEnter(new Collision(floor, Vector3.up));
        }
        if (frame > 5 && frame % 2 == 0 && orb != null && orbHits < 6)
        {
            orbHits++;
            orb.GetComponent<Projectile>().OnCollisionEnter(new Collision(floor, Vector3.up));
        }
        // Every fourth frame, starting at frame 0, V1 shoots once and the returned multiplier
        // widens the min/max range.
        if (frame % 4 == 0)
        {
            // V1 takes the enemies in order and leaves the marked one for last.
            EnemyIdentifier target = enemies.FirstOrDefault(e => !e.dead && e != RouletteManager.PriorityEnemy) ?? enemies.FirstOrDefault(e => !e.dead);
            float damage = Host.Shoot(target);
            shotMin = Math.Min(shotMin, damage);
            shotMax = Math.Max(shotMax, damage);
        }
        // From frame 10 V1 takes 5 damage every 20 frames, and from frame 15 it heals 10 every 30,
        // so modifiers that change hurting or healing show in the hp report.
        if (frame % 20 == 10) v1.GetHurt(5, true, 1f, false, false, 0.35f, false);
        if (frame % 30 == 15) v1.GetHealth(10, false);
        if (frame % 30 == 29)
        {
            // Slots cycle 1 to 5: from slot 5, 5 % 5 + 1 gives 1, and from slot 2 it gives 3. A
            // slot is counted as refused when currentSlotIndex did not become it.
            int slot = guns.currentSlotIndex % 5 + 1;
            guns.SwitchWeapon(slot, null, false, false, false);
            if (guns.currentSlotIndex != slot) refused.Add(slot);
        }
    }

    Host.Frame();
    Panel();
    // The lowest cube's y falls below the rest once any cell has dropped.
    float lowest = grid.cubes.SelectMany(row => row).Min(c => c.transform.position.y);
    // An enemy counts as floating when its rigidbody is not kinematic and is moving upward.
    Console.WriteLine($"  enemies down {enemies.Count(e => e.dead)}/{enemies.Count}, floating {enemies.Count(e => !e.GetComponent<Rigidbody>().isKinematic && e.GetComponent<Rigidbody>().velocity.y > 0f)}; gun shot x{shotMin:F2}..x{shotMax:F2}; parry shockwave damage {parryDamage:F1}");
    Console.WriteLine($"  gravity {Physics.gravity.y}; hook pull {hookPull}; slide {(slid ? "started" : "blocked")}; V1 rise speed {rise:F0}");
    Console.WriteLine($"  rocket {Hits(rocket, rocketHits)}, enemy projectile {Hits(orb, orbHits)}; weapon slots refused: {(refused.Count == 0 ? "none" : string.Join(",", refused))}");
    Console.WriteLine($"  black hole {(hole == null ? "none" : $"{holeStart:F1} -> {Vector3.Distance(hole.transform.position, v1.transform.position):F1} from V1")}; fallen cells {RouletteManager.CollapsedCubeIds.Count}, lowest cube at y {lowest:F1}");
    Console.WriteLine($"  V1 {(v1.dead ? "DIED" : "lived")}: hp {v1.hp}, hard damage {v1.antiHp:F1}; panel {(RouletteManager.CornerHudCanvasObj != null && RouletteManager.CornerHudCanvasObj.activeSelf ? "shown" : "hidden")}");
}

// Loading the menu unloads the arena scene; the line after it shows which RouletteManager state
// and gravity outlast the arena.
SceneManager.LoadScene("Main Menu");
Console.WriteLine($"=== left the arena: waves in run {RouletteManager.WavesPlayedInRun}, modifiers {RouletteManager.ActiveModifiers.Count}, gravity {Physics.gravity.y}, panel {(RouletteManager.CornerHudCanvasObj == null ? "gone" : "kept")}");

// A shot that compares equal to null was destroyed, which the report counts as exploding on its
// last hit.
string Hits(GameObject shot, int hits) => shot == null ? $"exploded on hit {hits}" : $"still bouncing after {hits} hits";

// Prints the panel when it has changed since it was last printed.
void Panel()
{
    var panel = RouletteManager.CornerHudCanvasObj;
    // The colour and size rich-text tags are stripped and line breaks become slashes, so the panel
    // fits on one console line; a missing text object prints as empty.
    string text = RouletteManager.CornerHudText == null ? "" : Regex.Replace(RouletteManager.CornerHudText.text, "</?(color|size)[^>]*>", "").Replace("\n", " / ");
    string line = $"  panel{(panel != null && panel.activeSelf ? "" : " (hidden)")}: {text}";
    if (line != lastPanel) Console.WriteLine(line);
    // lastPanel is updated even when nothing was printed, so an unchanged line is never printed
    // twice in a row.
    lastPanel = line;
}
