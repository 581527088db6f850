/*
 * Thin wrappers over SceneManager for naming, loading and reloading scenes. It also adds a helper
 * that builds an event system with a StandaloneInputModule only when FindObjectOfType finds none.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Mivoza {
  public class Game {
    public static string sceneName => SceneManager.GetActiveScene().name;

    public static void LoadScene(string sceneName) => SceneManager.LoadScene(sceneName);
    
    public static void LoadScene(int buildIndex) => SceneManager.LoadScene(buildIndex);

    public static void ReloadScene() => SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

    public static void CreateEventSystem() {
      if (Object.FindObjectOfType<EventSystem>()) return;
      GameObject gameObject = new GameObject("Event System");
      gameObject.AddComponent<EventSystem>();
      gameObject.AddComponent<StandaloneInputModule>();
    }
  }
}
