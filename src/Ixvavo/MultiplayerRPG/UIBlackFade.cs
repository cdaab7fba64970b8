/*
 * Fades the image's alpha between 0 and 1, but only while the state is FadingIn or FadingOut.
 * FadeIn and FadeOut just set the state; Update then moves the stored alpha each frame and
 * switches to the matching Done state once the end value is reached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Fades the black image in (to black) or out (to clear) over fadeDuration seconds.
    /// </summary>
    public class UIBlackFade : MonoBehaviour
    {
        public enum FadeState
        {
            None,
            FadingIn,
            FadeInDone,
            FadingOut,
            FadeOutDone,
        }

        public Image blackImage;
        public float fadeDuration = 0.5f;
        public FadeState CurrentFadeState { get; protected set; }

        protected float alpha;

        public void FadeIn()
        {
            CurrentFadeState = FadeState.FadingIn;
        }

        public void FadeOut()
        {
            CurrentFadeState = FadeState.FadingOut;
        }

        protected virtual void Update()
        {
            if (CurrentFadeState != FadeState.FadingIn && CurrentFadeState != FadeState.FadingOut)
                return;
            var fadingIn = CurrentFadeState == FadeState.FadingIn;
            // Unscaled time keeps the fade running while the game is paused. With 0.5 s at 0.02 s
            // a frame, step is 0.04, so a fade takes about 25 frames; a duration of 0 or less
            // finishes in one frame.
            var step = fadeDuration > 0 ? Time.unscaledDeltaTime / fadeDuration : 1f;
            alpha = Mathf.Clamp01(alpha + (fadingIn ? step : -step));
            if (blackImage != null)
            {
                var color = blackImage.color;
                color.a = alpha;
                blackImage.color = color;
            }
            // Clamp01 lands alpha exactly on 0 or 1, so this exact comparison does catch the end
            // of the fade.
            if (alpha == (fadingIn ? 1f : 0f))
                CurrentFadeState = fadingIn ? FadeState.FadeInDone : FadeState.FadeOutDone;
        }
    }
}
