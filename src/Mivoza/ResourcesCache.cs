/*
 * Memoises Resources.Load per asset type. Each loader keeps its own path-keyed dictionary, so the
 * same path can be cached separately as a texture and as a sprite. The first call for a path
 * stores whatever Resources.Load returns, and every later call returns that entry without loading
 * again. The Instantiate overloads clone the cached prefab instead of loading it anew.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mivoza {
  public class ResourcesCache {
    static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
    static Dictionary<string, TextAsset> textAssets = new Dictionary<string, TextAsset>();
    static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    static Dictionary<string, Material> materials = new Dictionary<string, Material>();
    static Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();
    static Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();
    
    public static Texture2D LoadTexture(string path) {
      if (textures.ContainsKey(path)) return textures[path];
      // A null result for a missing asset is stored as well, so that path is not retried and keeps
      // returning null; a null path makes ContainsKey throw.
      textures.Add(path, Resources.Load<Texture2D>(path));
      return textures[path];
    }
    
    public static TextAsset LoadTextAsset(string path) {
      if (textAssets.ContainsKey(path)) return textAssets[path];
      textAssets.Add(path, Resources.Load<TextAsset>(path));
      return textAssets[path];
    }
    
    public static Sprite LoadSprite(string path) {
      if (sprites.ContainsKey(path)) return sprites[path];
      sprites.Add(path, Resources.Load<Sprite>(path));
      return sprites[path];
    }
    
    public static Material LoadMaterial(string path) {
      if (materials.ContainsKey(path)) return materials[path];
      materials.Add(path, Resources.Load<Material>(path));
      return materials[path];
    }
    
    public static AudioClip LoadAudioClip(string path) {
      if (audioClips.ContainsKey(path)) return audioClips[path];
      audioClips.Add(path, Resources.Load<AudioClip>(path));
      return audioClips[path];
    }
    
    public static GameObject LoadGameObject(string path) {
      if (gameObjects.ContainsKey(path)) return gameObjects[path];
      gameObjects.Add(path, Resources.Load<GameObject>(path));
      return gameObjects[path];
    }

    public static GameObject Instantiate(string path) {
      return Object.Instantiate(LoadGameObject(path));
    }
    
    /// <summary>
    /// With worldPositionStays false, the clone keeps its prefab's local transform under parent
    /// rather than its world pose.
    /// </summary>
    public static GameObject Instantiate(string path, Transform parent, bool worldPositionStays = false) {
      return Object.Instantiate(LoadGameObject(path), parent, worldPositionStays);
    }
  }
}
