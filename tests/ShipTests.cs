/*
 * Drives a booted game through scripted time and checks how a flown SpaceShip answers stick,
 * boost, knockback, damage and pause. Each test boots with Boot.Game and Ships.Fly, then
 * alternates input (Ships.Stick, CrossPlatformInputManager buttons, direct field writes) with Host
 * time steps, asserting on the ship's Rigidbody2D, facing, engine sound, flame particles and
 * health events. State carries from step to step, so each assertion relies on where the earlier
 * steps left the ship. Both tests end with NoErrors, so any error logged during the run fails
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

public class ShipTests : GameTest
{
    /// <summary>
    /// Compares by the length of the difference, so 0.01 against a unit direction accepts about
    /// half a degree of facing error, while the 0.5 default suits velocities in the hundreds.
    /// </summary>
    internal static bool Near(Vector2 a, Vector2 b, float within = 0.5f) => (a - b).magnitude < within;

    [Fact]
    public void TheStickTurnsAndThrustsTheShipAndBoostPushesItUpToItsTopSpeed()
    {
        Boot.Game();
        SpaceShip ship = Ships.Fly(Ships.LaserGun());
        Rigidbody2D rb = ship.GetComponent<Rigidbody2D>();
        AudioSource engine = AudioManager.instance.GetSoundSource("EngineP1");
        ParticleSystem flame = ship.transform.Find("GFX/Flame").GetComponent<ParticleSystem>();

        // Stick up faces the ship to world +x (the arena's view is turned a quarter).
        Ships.Stick(0, 1);
        Host.Seconds(0.2f);
        // After only 0.2 s the nose points along +x and speed exceeds 50, yet the engine is still
        // silent because its fade starts at a higher speed.
        Assert.True(Near(Vector2.right, ship.transform.up, 0.01f) && rb.velocity.x > 50 && engine.volume == 0);
        Host.Seconds(1);
        Assert.Equal(200, rb.velocity.magnitude, 2);
        Assert.Equal(0.5f, engine.volume, 3);   // faded in above 150

        // Thrust goes on for 0.1 s after release, then the ship slows and the engine fades out.
        Ships.Stick(0, 0);
        // 0.08 s falls inside the 0.1 s thrust tail, so the speed must still be exactly the top
        // speed.
        Host.Seconds(0.08f);
        Assert.Equal(200, rb.velocity.magnitude, 2);
        Host.Seconds(1.5f);
        Assert.True(rb.velocity.magnitude < 100 && engine.volume == 0);

        // Boost pushes along the nose, capped 25% higher under a speed power-up.
        ship.speedModifier = 2;
        CrossPlatformInputManager.SetButtonDown("BoostP1");
        Host.Seconds(0.5f);
        CrossPlatformInputManager.SetButtonUp("BoostP1");
        // 250 is the 200 top speed raised by 25%; a speed that simply doubled with the modifier
        // would give 400 and miss the 0.5 tolerance.
        Assert.True(Near(new Vector2(250, 0), rb.velocity));

        // A jump (a respawn) hides the flame; flying fast shows it again.
        ship.SetPositionAndRotation(new Vector3(0, 500), ship.transform.rotation);
        // One frame after the jump the flame is off; two more frames at speed turn it back on, and
        // clearedCount of 1 shows its particles were cleared exactly once.
        Host.Frames(1);
        Assert.False(flame.emission.enabled);
        Host.Frames(2);
        Assert.True(flame.emission.enabled && flame.clearedCount == 1);

        // Nothing turns while the game is paused.
        Time.timeScale = 0;
        Ships.Stick(1, 0);
        Host.Seconds(0.5f);
        Assert.True(Near(Vector2.right, ship.transform.up, 0.01f));
        Time.timeScale = 1;
        Host.Frames(3);
        // Once time runs again, three frames are enough for the held stick-right to turn the nose
        // from +x to -y, the same quarter-turned mapping as stick up giving +x.
        Assert.True(Near(Vector2.down, ship.transform.up, 0.01f));
        NoErrors();
    }

    [Fact]
    public void HitsCostHealthByTheModifierAndTheLastBlowsTheShipUpInSlowMotion()
    {
        Boot.Game();
        SpaceShip ship = Ships.Fly(Ships.LaserGun());
        Rigidbody2D rb = ship.GetComponent<Rigidbody2D>();
        // Health changes and the two destruction events are recorded in order so the later asserts
        // can check both values and sequence.
        var health = new List<float>();
        var events = new List<string>();
        ship.OnHealthChange += health.Add;
        ship.OnDestroyedPreSlowMotion += () => events.Add("pre");
        ship.OnDestroyedPostSlowMotion += () => events.Add("post");

        // Knockback stops the ship, pushes it and freezes the stick for 0.35 s.
        Ships.Stick(0, 1);
        Host.Seconds(1);
        ship.ApplyKnockback(5000, Vector3.left);
        Ships.Stick(0, -1);
        Host.Frames(2);
        // A 5000 push along -x leaves about -100 on x, so the 200 of forward speed was cancelled
        // rather than added to.
        Assert.True(Near(new Vector2(-100, 0), rb.velocity, 10));
        Host.Seconds(0.3f);
        // The stick was pulled back at once, but the nose still faces +x after 0.3 s and has
        // turned only by 0.4 s, bracketing the 0.35 s freeze.
        Assert.True(Near(Vector2.right, ship.transform.up));
        Host.Seconds(0.1f);
        Assert.True(Near(Vector2.left, ship.transform.up));
        // None while locked or under a damage modifier.
        Vector2 v = rb.velocity;
        ship.lockPosition = true;
        ship.ApplyKnockback(5000, Vector3.up);
        ship.lockPosition = false;
        ship.damageModifier = 0.5f;
        ship.ApplyKnockback(5000, Vector3.up);
        Assert.True(v == rb.velocity && !ship.stopMovement);

        ship.damageModifier = 1;
        ship.TakeDamage(15);
        Assert.True(Playing("ShipHit"));
        ship.damageModifier = 0;
        ship.TakeDamage(30);
        ship.damageModifier = 2;
        ship.TakeDamage(10);
        // Health starts at 60: 15 at modifier 1 leaves 45, reported as the ratio 0.75; at modifier
        // 0 the 30 is dropped and no event fires; at modifier 2 the 10 counts as 20, leaving 25,
        // reported as 25/60.
        Assert.Equal(new[] { 0.75f, 25f / 60 }, health);
        Assert.True(ship.isActive);

        // The fatal 20 doubles to 40, driving health to -15, and the reported ratio of -0.25 shows
        // it is not clamped at zero.
        ship.TakeDamage(20);
        float deathTime = Time.time;
        GameObject explosion = GameObject.Find("Explosion(Clone)");
        Assert.False(ship.isActive || ship.transform.Find("GFX").gameObject.activeSelf || ship.GetComponent<Collider2D>().enabled);
        Assert.Equal(-15f / 60, health[2], 4);
        Assert.Equal(GameManager.instance.GetColor(-0.01f), explosion.GetComponent<ParticleSystem>().main.startColor.colorMin);
        // Death sets timeScale to 0.2 and fires only the pre event at once; the post event waits
        // for the slow motion to end.
        Assert.True(Playing("Explosion") && Time.timeScale == 0.2f);
        Assert.Equal(new[] { "pre" }, events);
        Host.Seconds(1);
        Assert.Equal(0.6f, Time.timeScale, 1);
        // fixedDeltaTime follows the scale as 0.02 times it, so physics keeps the same number of
        // steps per game second while time is slowed.
        Assert.Equal(0.02f * Time.timeScale, Time.fixedDeltaTime, 5);
        Host.Seconds(1.05f);
        Assert.Equal(new[] { "pre", "post" }, events);
        Assert.Equal(1, Time.timeScale, 1);
        Assert.True(explosion != null && Host.Until(() => explosion == null));
        // The explosion removes itself about three seconds of game time after the death.
        Assert.Equal(3, Time.time - deathTime, 1);
        NoErrors();
    }
}
