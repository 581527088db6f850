using Mivoza;

public partial class HUD
{
    /// <summary>
    /// Fades the blurred background out over 0.2s and turns it off, the reverse of AnimateBlurryBgIn.
    /// </summary>
    void AnimateBlurryBgOut()
    {
        Co.Animate(0.2f, f => bgBlur.alpha = 1 - f, Co.Ease.Linear)
            .Then(() => bgBlur.gameObject.Deactivate());
    }
}
