/*
 * Builds single components on bare objects with Boot and Host.Build and checks their visuals frame
 * by frame: Blink, Fader, UITweener enable and disable tweens, SetGlobalColor, the MyTween and
 * Dynamicbody movers, transform and Rigidbody2D extensions, the ship health bar, camera shake by
 * distance and by trigger, and the ControlTest ship. The helpers build tween settings with linear
 * easing so values can be checked as exact fractions of a tween's time. Private fields are set
 * with Set and read with Get by name.
 */
using System;
using System.Linq;
using CnControls;
using EZCameraShake;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using TT = UITweener.TweenType;

public class VisualTests : GameTest
{
    /// <summary>
    /// Linear easing puts a tween at exactly t/time of the way at time t, which the expected values
    /// rely on.
    /// </summary>
    static UITweener.TweenSettings Tween(TT type, float x, float y, float time, float delay = 0)
        => new UITweener.TweenSettings { type = type, vec3 = new Vector3(x, y), time = time, delay = delay, easeType = iTween.EaseType.linear };

    static UITweener Tweener(bool active, params UITweener.TweenSettings[] settings)
    {
        // The panel can start inactive so its enable tweens only run when the test activates it.
        UITweener t = Boot.Obj("Panel", null, active, typeof(RectTransform)).AddComponent<UITweener>();
        t.settings = settings;
        return t;
    }

    static Fader Fader(Color color)
    {
        Image i = Boot.UIElement<Image>("Panel", null);
        i.color = color;
        // The Button lets the tests see that FadeOut turns clicks off and FadeIn turns them back
        // on.
        i.gameObject.AddComponent<Button>();
        return i.gameObject.AddComponent<Fader>();
    }

    /// <summary>
    /// Passes when actual lies within the inclusive range expected ± within.
    /// </summary>
    static void Near(float expected, float actual, float within = 1e-3f) => Assert.InRange(actual, expected - within, expected + within);

    [Fact]
    public void BlinkPulsesAlphaAndFaderFadesItsImage()
    {
        Boot.Game();
        Blink[] blinks = Host.Build(() => new[] { Boot.UIElement<Image>("Icon", null).gameObject, Boot.Obj("Item", null, true, typeof(SpriteRenderer)) }
            .Select(g => g.AddComponent<Blink>().Set("blinkSpeed", 4f).Set("minAlpha", 0.2f).Set("maxAlpha", 0.7f)).ToArray());
        Func<(float, float)> alphas = () => (blinks[0].GetComponent<Image>().color.a, blinks[1].GetComponent<SpriteRenderer>().color.a);
        float[] seen = Enumerable.Range(0, 60).Select(f =>
        {
            Host.Frames(1);
            // With blinkSpeed 4 the expected alpha is cos(0.5 + 2·time) clamped to the 0.2 to 0.7
            // range, the same for an Image and a SpriteRenderer; over 60 frames both limits must
            // be hit.
            float a = Mathf.Clamp(Mathf.Cos(.5f + 2 * Time.time), 0.2f, 0.7f);
            Assert.Equal((a, a), alphas());
            return a;
        }).ToArray();
        Assert.Equal((0.2f, 0.7f), (seen.Min(), seen.Max()));
        foreach (Blink b in blinks) b.enabled = false;
        // Disabling a Blink restores full alpha.
        Assert.Equal((1f, 1f), alphas());

        Color start = new Color(1, 0, 0, 0.8f);
        Fader fader = Host.Build(() => Fader(start));
        foreach (var (fadeIn, end) in new[] { (false, Color.clear), (true, start) })
        {
            if (fadeIn) fader.FadeIn(1); else fader.FadeOut(1);
            Assert.Equal(fadeIn, fader.GetComponent<Button>().enabled);
            Host.Seconds(0.5f);
            // Halfway through a 1 s fade the alpha is 0.4, half of the start 0.8, whichever way it
            // runs.
            Near(0.4f, fader.GetComponent<Image>().color.a, 0.03f);
            Host.Seconds(0.6f);
            Assert.Equal(end, fader.GetComponent<Image>().color);
        }
        NoErrors();
    }

    [Fact]
    public void UITweenerPlaysEnableTweensAndDisableRestoresThePanel()
    {
        Boot.Game();
        // Enable tweens: scale from 0 over 0.5 s, move from 100 lower after 0.5 s, and a punch
        // scale after 1 s.
        UITweener panel = Host.Build(() => Tweener(false, Tween(TT.ScaleFrom, 0, 0, 0.5f), Tween(TT.MoveFrom, 0, -100, 0.5f, 0.5f), Tween(TT.PunchScale, 1, 1, 0.5f, 1)));
        panel.disableSettings = new[] { Tween(TT.ScaleTo, 2, 2, 0.25f), Tween(TT.MoveTo, 0, 50, 0.25f, 0.1f) };
        Transform t = panel.transform;
        t.position = new Vector3(0, 20);
        panel.gameObject.SetActive(true);
        // On activation the panel jumps at once to scale 0 and y 20 - 100 = -80, so "from" tweens
        // apply their start values before any delay.
        Assert.Equal((Vector3.zero, -80f), (t.localScale, t.position.y));
        Host.Seconds(0.25f);
        Near(0.53f, t.localScale.x, 0.05f);
        Assert.Equal(-80, t.position.y);
        Host.Seconds(0.5f);
        Assert.Equal(Vector3.one, t.localScale);
        // The punch overshoots scale by 0.3 to 1 over the next 24 frames, then settles at one with
        // y back at 20 and no iTween left.
        Assert.InRange(Enumerable.Range(0, 24).Max(f => { Host.Frames(1); return Mathf.Abs(t.localScale.x - 1); }), 0.3f, 1);
        Assert.Equal((Vector3.one, 20f, 0), (t.localScale, t.position.y, iTween.Count(panel.gameObject)));

        panel.Disable(0.5f);
        Host.Seconds(0.4f);
        // Disable over 0.5 s runs the disable tweens, scaling to 2 and moving up 50 to y 70;
        // afterwards the panel is inactive with scale and position restored, and enabling again
        // restarts from scale 0.
        Assert.Equal((new Vector3(2, 2), 70f), (t.localScale, t.position.y));
        Host.Seconds(0.2f);
        Assert.Equal((false, Vector3.one, 20f), (panel.gameObject.activeSelf, t.localScale, t.position.y));
        panel.gameObject.SetActive(true);
        Assert.Equal(Vector3.zero, t.localScale);
        NoErrors();
    }

    [Fact]
    public void ABlinkWithoutTargetAFadeOfZeroAndADisableMidTween()
    {
        Boot.Game();
        Fader fader = null; UITweener arrow = null;
        Host.Build(() =>
        {
            Boot.Obj("Empty").AddComponent<Blink>();
            fader = Fader(Color.white);
            arrow = Tweener(true, Tween(TT.PingPong, 100, 0, 0.5f));
            arrow.disableSettings = new[] { Tween(TT.ScaleTo, 0, 0, 0.1f) };
        });
        // A Blink with neither an Image nor a SpriteRenderer logs the valid-target error.
        Assert.Contains("Error: Blink Does not have a valid target", Host.Logs);
        fader.FadeIn(1);
        Host.Seconds(0.3f);
        // A zero-length fade out interrupting a running fade in ends at clear, and FadeIn(0) sets
        // white at once.
        fader.FadeOut(0);
        Host.Seconds(1);
        Assert.Equal(Color.clear, fader.GetComponent<Image>().color);
        fader.FadeIn(0);
        Assert.Equal(Color.white, fader.GetComponent<Image>().color);

        Near(100 * (1 - Mathf.PingPong(Time.time / 0.5f, 1)), arrow.transform.position.x, 0.01f);
        // 0.2 s after Disable(0.3) the scale is still one with a single iTween left; by 0.4 s the
        // arrow is inactive at the origin.
        arrow.Disable(0.3f);
        Host.Seconds(0.2f);
        Assert.Equal((Vector3.one, 1), (arrow.transform.localScale, iTween.Count(arrow.gameObject)));
        Host.Seconds(0.2f);
        Assert.Equal((false, Vector3.zero), (arrow.gameObject.activeSelf, arrow.transform.position));
        NoErrors();
    }

    [Fact]
    public void SetGlobalColorPaintsItsTargetsAndFollowsTheGameColour()
    {
        Boot.Game();
        SetGlobalColor[] c = Host.Build(() => new[] { Boot.UIElement<Image>("Title", null).gameObject, Boot.Obj("Planet", null, true, typeof(SpriteRenderer)), Ships.AddEffect(new GameObject("Stars"), true) }
            .Select(g => g.AddComponent<SetGlobalColor>()).ToArray());
        // An alpha of 128 on this 0 to 255 scale must come out as exactly 0.5.
        c[0].alpha = c[1].alpha = 128;
        c[1].hueShift = 0.1f;
        ParticleSystem ps = c[2].GetComponent<ParticleSystem>();
        for (int i = 0; i < 3; i++)
        {
            Host.Frames(1);
            Color game = GameManager.instance.color, hue = GameManager.instance.GetColor(0.1f);
            Assert.Equal(new Color(game.r, game.g, game.b, 0.5f), c[0].GetComponent<Image>().color);
            Assert.Equal(new Color(hue.r, hue.g, hue.b, 0.5f), c[1].GetComponent<SpriteRenderer>().color);
            Assert.Equal((game, game), (ps.main.startColor.color, ps.trails.colorOverLifetime.color));
            while (GameManager.instance.color == game) Find<HomeUI>().RandomizeColor();
        }
        NoErrors();
    }

    [Fact]
    public void MoversSpinCircleAndPingPongAndExtensionsResetAndScale()
    {
        Boot.Game();
        MyTween spin = null, random = null; Dynamicbody orbit = null, gate = null; Transform label = null;
        Host.Build(() =>
        {
            spin = Boot.Obj("Spinner").AddComponent<MyTween>();
            // 90 degrees per second; the second MyTween picks its speed between 30 and 60, the
            // orbit circles (1,1) at radius 3 and 2 rad/s, and the gate ping-pongs between y -1
            // and 1 each second.
            spin.speed = 90;
            label = Boot.Obj("Label", spin.transform, true, typeof(IgnoreRotation)).transform;
            random = Boot.Obj("Target").AddComponent<MyTween>();
            random.minMaxSpeed = new Vector2(30, 60);
            orbit = Boot.Obj("Orbit").AddComponent<Dynamicbody>().Set("turnSpeed", 2f).Set("center", Vector2.one).Set("radius", 3f);
            gate = Boot.Obj("Gate").AddComponent<Dynamicbody>().Set("start", Vector2.down).Set("end", Vector2.up).Set("time", 1f);
            // motion's enum type is not named here, so its PingPong value is parsed from the
            // field's runtime type.
            gate.Set("motion", Enum.Parse(gate.Get("motion").GetType(), "PingPong"));
        });
        Host.Frames(1);
        foreach (float y in new[] { 1f, -1f })
        {
            Host.Seconds(1);
            Near(Mathf.Repeat(90 * Time.time, 360), spin.transform.eulerAngles.z, 0.01f);
            Near(Mathf.Repeat(random.speed * Time.time, 360), random.transform.eulerAngles.z, 0.01f);
            // IgnoreRotation holds the child label at 180 degrees whatever the spinner's angle.
            Near(180, label.eulerAngles.z, 0.01f);
            Assert.Equal(new Vector3(1 + 3 * Mathf.Cos(2 * Time.time), 1 + 3 * Mathf.Sin(2 * Time.time)), orbit.transform.position);
            // After one second the gate is at the top end and after two back at the bottom.
            Near(y, gate.transform.position.y, 0.07f);
        }
        Assert.InRange(random.speed, 30, 60);

        spin.transform.localScale = new Vector3(2, 4, 1);
        label.localPosition = label.localScale = Vector3.one * 3;
        label.ResetLocal();
        Assert.Equal((Vector3.zero, Quaternion.identity, Vector3.one), (label.localPosition, label.localRotation, label.localScale));
        // Under a parent scaled (2, 4), a global scale of one needs the local scale (0.5, 0.25,
        // 1).
        label.SetGlobalScale(Vector3.one);
        Rigidbody2D rb = label.gameObject.AddComponent<Rigidbody2D>();
        rb.velocity = Vector2.one;
        rb.angularVelocity = 90;
        rb.Clear();
        Assert.Equal((new Vector3(0.5f, 0.25f, 1), Vector2.zero, 0f), (label.localScale, rb.velocity, rb.angularVelocity));
        NoErrors();
    }

    [Fact]
    public void TheHealthBarColoursFillsAndBlinksWhenLowAndAHiddenBarStaysHidden()
    {
        Boot.Game();
        GameObject gun = Ships.LaserGun();
        // Builds a ship with its health bar, hidden on request, and spawns it at the origin.
        Func<bool, SpaceShip> make = hide => Ships.Spawn(Ships.Ship(gun, s => Visuals.Bars(s.transform, hide)), Vector3.zero);
        GameManager.instance.matchSettings.mode = MatchSettings.Mode.Classic;
        SpaceShip ship = make(false);
        Host.Frames(1);
        Transform bar = ship.transform.Find("ShipUI/Bar");
        Image health = bar.Find("Remaining Health").GetComponent<Image>();
        // Classic mode hides both ammo bars; full health is green with a full fill.
        Assert.Equal((false, false, Color.green, 1f), (bar.Find("Ammo").gameObject.activeSelf, bar.Find("Remaining Ammo").gameObject.activeSelf, health.color, health.fillAmount));
        ship.TakeDamage(30);
        // Half of 60 health is a fill of 0.5 and a colour halfway between red and green.
        Assert.Equal((new Color(0.5f, 0.5f, 0), 0.5f), (health.color, health.fillAmount));
        ship.TakeDamage(20);
        float[] alphas = Enumerable.Range(0, 30).Select(f => { Host.Frames(1); return health.color.a; }).ToArray();
        // At 10 of 60 the fill drops below 0.17 and the alpha blinks from below 0 to above 0.9.
        Assert.True(alphas.Min() < 0 && alphas.Max() > 0.9f && health.fillAmount < 0.17f);
        ship.Damage(45);
        Host.Seconds(1);
        // A second after Damage(45) the fill reads 0.75 and the colour sits three quarters of the
        // way from red to green.
        Assert.Equal((Color.Lerp(Color.red, Color.green, 0.75f), 0.75f), (health.color, health.fillAmount));

        GameManager.instance.matchSettings.mode = MatchSettings.Mode.Hardcore;
        ship = make(true);
        Host.Frames(1);
        ship.TakeDamage(50);
        Host.Seconds(1);
        bar = ship.transform.Find("ShipUI/Bar");
        // A hidden bar stays hidden after damage on Hardcore, while its ammo bar is active.
        Assert.Equal((false, true), (bar.gameObject.activeSelf, bar.Find("Ammo").gameObject.activeSelf));
        NoErrors();
    }

    [Fact]
    public void CameraShakesByDistanceAndWhileThePlayerIsInATrigger()
    {
        Boot.Game();
        CameraShaker cam = null; ShakeByDistance mine = null; Collider player = null;
        Host.Build(() =>
        {
            cam = Boot.Obj("Main Camera", null, true, typeof(Camera)).AddComponent<CameraShaker>();
            player = Boot.Obj("Ship", null, true, typeof(Collider)).GetComponent<Collider>();
            mine = Boot.Obj("Mine").AddComponent<ShakeByDistance>();
            mine.Player = player.gameObject;
        });
        player.tag = "Player";
        foreach (float x in new[] { 15f, 10, 4, 0, 20 })
        {
            mine.transform.position = new Vector3(x, 0);
            Host.Frames(5);
            // Shake scales as 1 - x/10 clamped to 0..1, so a mine 10 or more away leaves the
            // camera still and one at 0 shakes fully.
            Near(1 - Mathf.Clamp01(x / 10), ((CameraShakeInstance)mine.Get("_shakeInstance")).ScaleMagnitude);
            Assert.Equal(x >= 10, cam.transform.localPosition == Vector3.zero);
        }

        ShakeOnTrigger zone = Host.Build(() => Boot.Obj("Zone").AddComponent<ShakeOnTrigger>());
        Collider rock = Boot.Obj("Rock", null, true, typeof(Collider)).GetComponent<Collider>();
        // A non-player rock never shakes the camera; the player entering does, the shake lasts 1.5
        // s past exit but is gone 1.6 s later, and entering again restarts it.
        foreach (var (message, c, seconds, shaking) in new[] { ("OnTriggerEnter", rock, 1f, false), ("OnTriggerEnter", player, 1.1f, true),
            ("OnTriggerExit", player, 1.5f, true), (null, player, 1.6f, false), ("OnTriggerEnter", player, 1.1f, true) })
        {
            if (message != null) zone.SendMessage(message, c);
            Host.Seconds(seconds);
            Assert.Equal(shaking, cam.transform.localPosition != Vector3.zero);
        }
        NoErrors();
    }

    [Fact]
    public void TheStickTurnsTheTestShipAndAttackBoostsIt()
    {
        Boot.Game();
        ControlTest ship = Host.Build(() => Boot.Obj("Ship", null, true, typeof(Rigidbody2D)).AddComponent<ControlTest>()
            .Set("maxRotSpeed", 3f).Set("rotSpeed", 10f).Set("idleSpeed", 5f).Set("boostSpeed", 20f));
        Rigidbody2D rb = ship.GetComponent<Rigidbody2D>();
        Host.Frames(1);
        // Each row gives the stick value, the expected turn per physics step and the thrust: 0.2
        // times rotSpeed 10 is 2 degrees, -1 gives -10 capped at -3 by maxRotSpeed, and AttackP1
        // swaps idleSpeed 5 for boostSpeed 20.
        foreach (var (axis, turn, thrust) in new[] { (0.2f, 2f, 5f), (-1f, -3f, 5f), (0f, 0f, 5f), (0f, 0f, 20f) })
        {
            CnInputManager.SetAxis("Vertical", axis);
            if (thrust > 5) CrossPlatformInputManager.SetButtonDown("AttackP1");
            float angle = ship.transform.eulerAngles.z, fixedTime = Time.fixedTime;
            Vector2 velocity = rb.velocity;
            Host.Seconds(0.5f);
            // Counts the fixed steps actually run in the half second, so turn and speed gain are
            // checked per physics step.
            int steps = Mathf.RoundToInt((Time.fixedTime - fixedTime) / Time.fixedDeltaTime);
            Near(0, Mathf.DeltaAngle(angle + turn * steps, ship.transform.eulerAngles.z), 0.01f);
            Assert.Contains("Axis : " + axis, GUILayout.labels);
            // Without turning, velocity grows each step by the facing times thrust times
            // fixedDeltaTime.
            if (axis == 0) Near(0, ((Vector2)ship.transform.up * thrust * Time.fixedDeltaTime * steps - rb.velocity + velocity).magnitude);
        }
        NoErrors();
    }
}
