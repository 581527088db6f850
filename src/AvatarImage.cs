/*
 * Renders an avatar offscreen by instantiating the "Avatar Image Helper" prefab through
 * Addressables, applying an appearance to its child Avatar and rendering its child Camera into a
 * new RenderTexture. The head-shot and full-body snapshots wait four frames, then destroy the
 * helper, pass a Texture2D copy to the callback and release the render texture. The motion variant
 * instead hands out the live RenderTexture and Avatar and keeps the helper alive until an optional
 * stop condition holds. The graduation variant builds on the motion variant and reads the static
 * head bone it stores.
 */
using static Duck;
using UnityEngine;
using Mivoza;
using UnityEngine.AddressableAssets;
using System;

public class AvatarImage : MonoBehaviour
{
    /// <summary>
    /// Written by GetDuckFullBodyMotion and read in GetDuckGraduation's callback four frames later,
    /// so a second motion render started in between replaces the bone the hat attaches to.
    /// </summary>
    private static Transform headBone;
    
    public static void GetDuckHeadShot(Appearance appearance, Action<Texture> then, int size = 128, bool asleep = false, bool zoomOut = false, bool cache = true){
        Addressables.InstantiateAsync("Avatar Image Helper").Completed += (handle) => {
            GameObject obj = handle.Result;
            // Random.Range with ints excludes the maximum, so each axis lands in -1000 to 999 and
            // helpers created together are unlikely to overlap.
            obj.transform.position = new Vector3(UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000));

            Avatar avatar = obj.GetComponentInChildren<Avatar>();

            if(zoomOut){
                obj.GetComponentInChildren<Camera>().orthographicSize += 0.1f;
            }
            
            // Shoe id 12 is rendered as -1, and the change is made on the passed appearance before
            // it is applied.
            if(appearance.shoe.id == 12){
                appearance.shoe.id = -1;
            }

            avatar.SetAppearance(appearance);

            avatar.SetWaterLine(-999999);
            if(asleep){
                // Rendering waits for Asleep's callback, which calls Asleep again with a null
                // callback before disabling blinking and rendering.
                avatar.Asleep(0, () => {
                    avatar.Asleep(0, null);
                    avatar.blinkingEnabled = false;
                    RenderTexture rt = new RenderTexture(size, size, 16);
                    obj.GetComponentInChildren<Camera>().targetTexture = rt;
                    obj.GetComponentInChildren<Camera>().Render();
                    // The texture is copied with ToTexture2D before Release, so the callback gets
                    // a Texture2D that outlives the render texture.
                    Co.WaitForFrames(4).Then(() => {
                        Destroy(obj);
                        then?.Invoke(rt.ToTexture2D());
                        rt.Release();
                    });
                });
            } else {
                avatar.blinkingEnabled = false;
                RenderTexture rt = new RenderTexture(size, size, 16);
                obj.GetComponentInChildren<Camera>().targetTexture = rt;
                obj.GetComponentInChildren<Camera>().Render();
                Co.WaitForFrames(4).Then(() => {
                    Destroy(obj);
                    then?.Invoke(rt.ToTexture2D());
                    rt.Release();
                });
            }
        };
    }

    /// <summary>
    /// Same flow as the awake head shot, with the camera raised to local y 0.8 and orthographic
    /// size 0.8 to frame the whole body, defaulting to 512 pixels.
    /// </summary>
    public static void GetDuckFullBody(Appearance appearance, Action<Texture> then, int size = 512){
         Addressables.InstantiateAsync("Avatar Image Helper").Completed += (handle) => {
            GameObject obj = handle.Result;
            obj.transform.position = new Vector3(UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000));

            Avatar avatar = obj.GetComponentInChildren<Avatar>();

            Camera camera = obj.GetComponentInChildren<Camera>();
            camera.transform.SetLocalPosY(0.8f);
            camera.orthographicSize = 0.8f;
            
            if(appearance.shoe.id == 12){
                appearance.shoe.id = -1;
            }

            avatar.SetAppearance(appearance);
            avatar.SetWaterLine(-999999);
            
            avatar.blinkingEnabled = false;
            RenderTexture rt = new RenderTexture(size, size, 16);
            obj.GetComponentInChildren<Camera>().targetTexture = rt;
            obj.GetComponentInChildren<Camera>().Render();
            Co.WaitForFrames(4).Then(() => {
                Destroy(obj);
                then?.Invoke(rt.ToTexture2D());
                rt.Release();
            });

        };
    }

    /// <param name="appearance">Appearance to render</param>
    /// <param name="onGot">callback, texthure will be the product, avatar is in case you need it's data, ie. headbone for attaching accessories</param>
    /// <param name="size">Width and height of the render texture</param>
    /// <param name="stopCondition">Kills the game object and renderer textrue when the condition becomes true</param>
    public static void GetDuckFullBodyMotion(Appearance appearance, Action<RenderTexture, Avatar> onGot, int size = 512, Func<bool> stopCondition = null){
         // Blinking is set to true and later to false, so the avatar ends up not blinking.
         Addressables.InstantiateAsync("Avatar Image Helper").Completed += (handle) => {
            Debug.Log("instantiated avatar image helper");
            GameObject obj = handle.Result;
            obj.transform.position = new Vector3(UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000));

            Avatar avatar = obj.GetComponentInChildren<Avatar>();
            avatar.blinkingEnabled = true;

            Camera camera = obj.GetComponentInChildren<Camera>();
            camera.transform.SetLocalPosY(0.875f);
            camera.orthographicSize = 0.8f;
            
            if(appearance.shoe.id == 12){
                appearance.shoe.id = -1;
            }

            avatar.SetAppearance(appearance);
            avatar.SetWaterLine(-999999);
            
            avatar.blinkingEnabled = false;

            // Stored for GetDuckGraduation, which parents its hat to this bone.
            headBone = avatar.headBone;

            RenderTexture rt = new RenderTexture(size, size, 16);
            obj.GetComponentInChildren<Camera>().targetTexture = rt;
            obj.GetComponentInChildren<Camera>().Render();
            // The caller receives the live RenderTexture and Avatar; nothing here copies or
            // releases the texture at this point.
            Co.WaitForFrames(4).Then(() => {
                onGot?.Invoke(rt, avatar);
            });
            // Without a stop condition, this method never destroys the helper or releases the
            // render texture.
            if(stopCondition != null){
                Co.WaitUntil(stopCondition).Then(() => {
                    Destroy(obj);
                    rt.Release();
                });
            }
            
        };
    }

    public static void GetDuckGraduation(Appearance appearance, GameObject hat, Action<RenderTexture, Avatar> then){
        // Works on a copy, so the caller's appearance keeps its hat and hair; the hat is cleared
        // and hairId set to 0 before the supplied hat object is attached.
        Appearance userApp = appearance.Copy();
        userApp.hat.id = -1;
        userApp.hairId = 0;
        AvatarImage.GetDuckFullBodyMotion(userApp, (texture, avatar) => {
            // Placed at local (0, 1.2, 0.15) under the head bone with zero rotation and unit
            // scale, on the AvatarImage layer; the helper is destroyed once no popup is showing.
            hat.transform.parent = headBone;
            hat.transform.localPosition = new Vector3(0, 1.2f, 0.15f);
            hat.transform.localEulerAngles = Vector3.zero;
            hat.transform.SetScaleXYZ(1f);
            hat.layer = LayerMask.NameToLayer("AvatarImage");
            then.Invoke(texture, avatar);
        }, 512, () => !PopupManager.popupShowing);
    }
}
