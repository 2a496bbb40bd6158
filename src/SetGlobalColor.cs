/*
 * Tints the UI graphic, sprite renderer or particle colour component on the same object with
 * GameManager's global colour, optionally hue-shifted and given a fixed alpha. UpdateColor runs at
 * Start. Update runs it again whenever the cached colour differs from the global colour with its
 * alpha replaced by the alpha field.
 */
using UnityEngine;
using UnityEngine.UI;
public class SetGlobalColor : MonoBehaviour {

    

    Color color;

    /// <summary>
    /// Divided by 256 when applied, so 128 gives an alpha of 0.5; 0 keeps the source colour's
    /// alpha.
    /// </summary>
    public float alpha = 0;
    public float hueShift = 0;


    void Start()
    {
        // apply the selected color
        UpdateColor();
    }

    void Update()
    {
        Color c = GameManager.instance.color;
        c.a = alpha;

        if(color != c)
        {
            UpdateColor();
        }
    }

    public void UpdateColor()
    {
        color = GameManager.instance.color;

        if (hueShift > 0)
        {
            float h, s, b;
            Color.RGBToHSV(color, out h, out s, out b);
            // The hue wraps around, so a shift that pushes h above 1 starts again at red.
            h = Mathf.Repeat(h + hueShift, 1f);
            // Example: h 0.9 with a hueShift of 0.2 gives 0.1 before converting back to RGB.
            color = Color.HSVToRGB(h, s, b);
        }

        if (alpha > 0)
        {
            color.a = alpha / 256f;
        }

        var uiObject = GetComponent<MaskableGraphic>();
        var sprite = GetComponent<SpriteRenderer>();
        var particleSystemColor = GetComponent<SetParticleSystemColor>();

        // Each of the three components that is present gets the colour, and any missing one is
        // skipped.
        if (uiObject != null)
        {
            uiObject.color = color;
        }

        if (sprite != null)
        {
            sprite.color = color;
        }

        if (particleSystemColor != null)
        {
            particleSystemColor.SetColor(color);
        }
    }

    /// <summary>
    /// Applies a fixed entry of GameColors instead of the global colour, using the same alpha rule
    /// but no hue shift. Unity also calls a method named Reset in the editor when the component is
    /// added or reset.
    /// </summary>
    public void Reset()
    {
        // reset the color
        color = Colors.GameColors[3];
        if (alpha > 0)
        {
            color.a = alpha / 256f;
        }

        var uiObject = GetComponent<MaskableGraphic>();
        var sprite = GetComponent<SpriteRenderer>();
        var particleSystemColor = GetComponent<SetParticleSystemColor>();

        if (uiObject != null)
        {
            uiObject.color = color;
        }

        if (sprite != null)
        {
            sprite.color = color;
        }

        if (particleSystemColor != null)
        {
            particleSystemColor.SetColor(color);
        }
    }
}
