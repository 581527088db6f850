/*
 * Plays a shrinking cookie-shaped mask over the screen, then triggers a scene load or another
 * action. The ToScene overloads record the target scene in Transition.targetScene before calling
 * ToAction, which uses it to decide whether to show a loading tutorial. ToAction refuses to start
 * while Transition.transitioning is set, and sets that flag itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mivoza {
  public class CookieTransition {
    public enum Cookie {
      Race,
      Train,
      Tournament,
      Museum,
    }
    
    public static void ToScene(string sceneName, Cookie cookie, Transition.Type transitionOut) {
      Transition.targetScene = sceneName;
      Sprite cookieSprite = GetCookieSprite(cookie);
      // The mask centres on the middle of the viewport.
      ToAction(() => Game.LoadScene(sceneName), Vector2.one / 2f, cookieSprite, transitionOut);
    }
  
    public static void ToScene(string sceneName, Vector3 worldPosition) => ToScene(sceneName, worldPosition, Cookie.Race, Transition.defaultType);

    public static void ToScene(string sceneName, Vector3 worldPosition, Cookie cookie, Transition.Type transitionOut) {
      Transition.targetScene = sceneName;
      Sprite cookieSprite = GetCookieSprite(cookie);
      // The mask centres on where worldPosition appears on screen.
      Vector2 viewportPosition = CameraFinder.main.WorldToViewportPoint(worldPosition);
      ToAction(() => Game.LoadScene(sceneName), viewportPosition, cookieSprite, transitionOut);
    }

    public static Sprite GetCookieSprite(Cookie cookie) {
      switch (cookie) {
        case Cookie.Race: return ResourcesCache.LoadSprite("Running");
        case Cookie.Train: return ResourcesCache.LoadSprite("Training");
        case Cookie.Tournament: return ResourcesCache.LoadSprite("Tournament");
        case Cookie.Museum: return ResourcesCache.LoadSprite("Museum");
        
        default:
          throw new System.ArgumentOutOfRangeException(nameof(cookie), cookie, null);
      }
    }

    public static void ToAction(System.Action action, Vector2 viewportPosition, Sprite cookie, Transition.Type transitionOut) {
      if (Transition.transitioning) return;
      Transition.transitioning = true;
      
      GameObject transitionCanvas = ResourcesCache.Instantiate("Cookie Transition");
      // DontDestroyOnLoad keeps the canvas alive if a scene load happens while it is still on
      // screen.
      Object.DontDestroyOnLoad(transitionCanvas);
      Image image = transitionCanvas.GetComponentInChildren<Image>();
      image.material.SetFloat("_Size", 1f);
      // The shader centre is relative to the middle of the viewport; for example, viewport (0.75,
      // 0.5) becomes (0.25, 0).
      image.material.SetVector("_Centre", viewportPosition - Vector2.one * 0.5f);
      image.sprite = cookie;

      bool showTutorial = LoadingTutorial.ShouldShowTutorial(Transition.targetScene);
      Debug.Log($"Show tutorial? {showTutorial}");
      
      // _Size goes from 1 to 0 over one second. Afterwards, the tutorial branch waits for the
      // tutorial's callback and then calls Transition.Out without invoking action. The other
      // branch calls Transition.Out and then action.
      Co.Animate(1f, f => { image.material.SetFloat("_Size", 1f - f); }, Co.Ease.Out).Then(() => {
        Object.Destroy(transitionCanvas);

        if (showTutorial) {
          LoadingTutorial.Show(Transition.targetScene, () => {
            showTutorial = false;
          });
          Co.WaitUntil(() => !showTutorial).Then(() => {
            Transition.Out(transitionOut);
          });
        } else {
          Transition.Out(transitionOut);
          action?.Invoke();
        }
      });
      // Runs as soon as the animation is scheduled, not when it ends.
      SaveData.Save();
    }
  }
}
