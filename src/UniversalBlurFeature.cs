using UnityEngine.Rendering.Universal;

/// <summary>
/// The URP renderer feature that blurs the screen behind popups and the HUD; more iterations
/// give a stronger blur.
/// </summary>
public class UniversalBlurFeature : ScriptableRendererFeature
{
    public int iterations = 4;
}
