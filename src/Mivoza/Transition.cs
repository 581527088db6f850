/*
 * Plays full-screen shader transitions on a temporary overlay canvas. ToAction builds the canvas
 * and image, animates the material's value and blur in, and runs the midpoint action (for ToScene,
 * saving then loading the scene). It then waits, animates out, fires the finish callback and
 * destroys the canvas. All state is static and shared, so the latest transition owns canvas, image
 * and transitionSettings, and transitioning makes overlapping ToAction calls return early.
 * SetTransitionType writes to the image that ToAction or Out creates, so it only works after one
 * of them has built it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Mivoza {
    public class Transition : MonoBehaviour {
        private static readonly int _TransitionTex = Shader.PropertyToID("_TransitionTex");
        private static readonly int _Colour = Shader.PropertyToID("_Colour");
        private static readonly int _Value = Shader.PropertyToID("_Value");
        private static readonly int _Blur = Shader.PropertyToID("_Blur");

        private static Color _colour;
        public static Color colour {
            get => _colour;
            // Skips unchanged colours and pushes a new one into a live canvas's image material at
            // once; otherwise SetTransitionType applies it on the next transition.
            set {
                if (value == _colour) 
                    return;
                _colour = value;
                if (canvas) 
                    canvas.GetComponentInChildren<Image>().material.SetColor(_Colour, _colour);
            } 
        }		
        
        /// <summary>
        /// Divides every animation duration and is copied once per transition, so a change
        /// mid-transition only affects the next one; with speed 2, a 1-second animation lasts 0.5
        /// seconds.
        /// </summary>
        public static float speed = 1;
        /// <summary>
        /// Set for the whole of a non-cut ToAction transition; ToAction ignores calls while it is
        /// true.
        /// </summary>
        public static bool transitioning;
        /// <summary>
        /// Both delegates are one-shot: they are invoked once and then set to null, so subscribers
        /// must be added again for each transition.
        /// </summary>
        public static Action OnTransitionFinish;
        public static Action OnTransitionMidpoint;

        public enum Type {
            cut,
            wipeLeft,
            wipeRight,
            wipeUp,
            wipeDown,
            blink,
            smoke,
            curtains,
            diamond,
            hair,
            bigBlur,
            bricks,
            shuttersHorizontal,
            shuttersVertical,
            spotlight,
            squaresLeft,
            squaresRight,
            cogZoom,
            cogRollRight,
            cogRollLeft
        }

        public static Type defaultType = Type.curtains;

        private static TransitionSettings[] _tSettings;
        /// <summary>
        /// Loads every TransitionSettings asset under the Resources folder on first access and
        /// caches the array.
        /// </summary>
        public static TransitionSettings[] tSettings {
            get {
                if (_tSettings == null) 
                    _tSettings = Resources.LoadAll<TransitionSettings>("TransitionSettings");
                return _tSettings;
            }
        }

        private static Material _material;
        public static Material material {
            get {
                if (_material == null) 
                    _material = Resources.Load<Material>("Transition");
                return _material;
            }
        }

        /// <summary>
        /// Null until a transition builds a canvas; after Destroy, Unity's overloaded equality
        /// makes the colour setter's check fail.
        /// </summary>
        public static Canvas canvas;
        public static Vector2 spotlightUvPosition;
        public static TransitionSettings transitionSettings;
        private static Image image;
        private static Vector2 offset;
        public static string targetScene;
        /// <summary>
        /// Picks the first settings asset of the requested type, so First throws if none matches.
        /// It then applies that asset's texture, in-animation scale and offset, and the current
        /// colour to the existing image.
        /// </summary>
        public static void SetTransitionType(Type type) {
            transitionSettings = tSettings.First(x => x.type == type);
            image.material.SetTexture(_TransitionTex, transitionSettings.texture);
            image.material.SetTextureScale(_TransitionTex, transitionSettings.animationIn.scale);
            image.material.SetColor(_Colour, colour);
            offset = transitionSettings.animationIn.offset;
            if (transitionSettings.type == Type.spotlight) offset += spotlightUvPosition;
            image.material.SetTextureOffset(_TransitionTex, offset);
        }

        public static Vector3 spotlightWorldPosition {
            set {
                // Halves the point's offset from the camera, divides it by the negated camera
                // width and adds 0.25 per axis. With a width of 10 and a point 4 units right of
                // the camera, x = 2 / -10 + 0.25 = 0.05. The zero case yields the same (0.25,
                // 0.25) without dividing, and the cast drops z.
                var mouseDifference = (value - CameraFinder.main.transform.position) * 0.5f;
                var half = -CameraFinder.main.Width();
                if(mouseDifference.magnitude == 0) 
                    spotlightUvPosition = new Vector2(0.25f, 0.25f);
                else 
                    spotlightUvPosition = (Vector2) (mouseDifference / half + new Vector3(0.25f, 0.25f));
            }
        }

        /// <summary>
        /// Seconds to hold full cover after the midpoint action and ten further frames, before the
        /// out animation starts.
        /// </summary>
        public static float midpointDuration;
        public static void ToScene(string sceneName) {
            ToScene(sceneName, defaultType);
        }
        public static void ToScene(string sceneName, Type type) {
            // Set before ToAction runs so that the tutorial check there sees the destination
            // scene.
            targetScene = sceneName;
            ToAction(() => {
                SaveData.Save();
                SceneManager.LoadScene(sceneName);
            }, type);
        }
        public static void ToAction(Action action) {
            ToAction(action, defaultType);
        }
        /// <summary>
        /// The action is added to the midpoint delegate rather than replacing it, so callbacks
        /// subscribed earlier run alongside it.
        /// </summary>
        public static void ToAction(Action action, Type type) {
            if(transitioning) return;
            OnTransitionMidpoint += action;
            // A cut has no animation: the midpoint runs synchronously, transitioning is never set,
            // and the finish callback fires one frame later.
            if(type == Type.cut) {
                OnTransitionMidpoint?.Invoke();
                OnTransitionMidpoint = null;
                if(OnTransitionFinish != null)
                    Co.WaitOneFrame().Then(() => {
                        OnTransitionFinish.Invoke();
                        OnTransitionFinish = null;
                    });
            } else {
                transitioning = true;
            
                canvas = new GameObject("Transition").AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // The high sorting order draws the overlay above lower-ordered canvases.
                // DontDestroyOnLoad keeps it alive through the scene load at the midpoint.
                canvas.sortingOrder = 999;
                canvas.gameObject.AddComponent<CanvasScaler>();
                canvas.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
                // Scales against a 1920×1080 reference, matching width in landscape and height in
                // portrait.
                canvas.GetComponent<CanvasScaler>().matchWidthOrHeight = Screen.width > Screen.height ? 0 : 1;
                canvas.gameObject.AddComponent<GraphicRaycaster>();
                DontDestroyOnLoad(canvas.gameObject);
            
                image = new GameObject("Image").AddComponent<Image>();
                image.transform.SetParent(canvas.transform, false);
                image.rectTransform.localPosition = Vector3.zero;
                // A 1920-unit square exceeds the 1080 reference side, so it spans the screen
                // whichever side the scaler matches.
                image.rectTransform.sizeDelta = new Vector2(1920, 1920);
                image.material = material;
            
                SetTransitionType(type);
                
                var s = speed;
            
                // Start values are written now because the animation begins a frame later.
                image.material.SetFloat(_Value, transitionSettings.animationIn.startValue);
                image.material.SetFloat(_Blur, transitionSettings.animationIn.startBlur);
            
                var showTutorial = LoadingTutorial.ShouldShowTutorial(targetScene);
                // Clearing drops every midpoint subscriber, including this call's action, so the
                // midpoint step later finds null and does nothing.
                if(showTutorial) OnTransitionMidpoint = null;
            
                Co.WaitOneFrame().Animate(transitionSettings.animationIn.duration / s, f => {
                    // The curve reshapes linear progress before both lerps: if it maps f = 0.5 to
                    // 0.8 and value runs from 0 to 1, value is 0.8 halfway through.
                    var curvedF = transitionSettings.animationIn.curve.Evaluate(f);
                    var value = Mathf.Lerp(transitionSettings.animationIn.startValue, transitionSettings.animationIn.endValue, curvedF);
                    var blur = Mathf.Lerp(transitionSettings.animationIn.startBlur, transitionSettings.animationIn.endBlur, curvedF);
                    image.material.SetFloat(_Value, value);
                    image.material.SetFloat(_Blur, blur);
                }, Co.Ease.Linear).Then(() => {
                    // The tutorial's completion callback clears the captured flag, which releases
                    // the WaitUntil that follows.
                    if(showTutorial)
                        LoadingTutorial.Show(targetScene, () => {
                            showTutorial = false;
                        });
                }).WaitUntil(() => !showTutorial).Then(() => {
                    if(OnTransitionMidpoint == null) return;
                    OnTransitionMidpoint.Invoke();
                    OnTransitionMidpoint = null;
                }).WaitForFrames(10).Wait(midpointDuration).Then(() => {
                    // Switches to the out animation's offset and scale before it plays, adding the
                    // spotlight shift for that type.
                    offset = transitionSettings.animationOut.offset;
                    if (transitionSettings.type == Type.spotlight) offset += spotlightUvPosition;
                    image.material.SetTextureOffset(_TransitionTex, offset);
                    if (transitionSettings.type == Type.spotlight)
                        Co.WaitOneFrame().Then(() => {
                            offset = transitionSettings.animationOut.offset;
                            offset += spotlightUvPosition;
                            image.material.SetTextureOffset(_TransitionTex, offset);
                        });
                    image.material.SetTextureScale(_TransitionTex, transitionSettings.animationOut.scale);
                }).Animate(transitionSettings.animationOut.duration / s, f => {
                    var curvedF = transitionSettings.animationOut.curve.Evaluate(f);
                    var value = Mathf.Lerp(transitionSettings.animationOut.startValue, transitionSettings.animationOut.endValue, curvedF);
                    var blur = Mathf.Lerp(transitionSettings.animationOut.startBlur, transitionSettings.animationOut.endBlur, curvedF);
                    image.material.SetFloat(_Value, value);
                    image.material.SetFloat(_Blur, blur);
                }, Co.Ease.Linear).Then(() => {
                    // The flag is cleared before the finish callback runs, so the callback can
                    // start a new transition.
                    transitioning = false;
                    if(OnTransitionFinish != null) {
                        OnTransitionFinish.Invoke();
                        OnTransitionFinish = null;
                    }
                    Destroy(canvas.gameObject);
                }).Unscaled();
            }
            
        }
        
        /// <summary>
        /// Plays only the out half on a fresh canvas. A cut returns without invoking
        /// OnTransitionFinish. This method never sets transitioning but clears it at the end.
        /// </summary>
        public static void Out(Type type) {
            if(type == Type.cut) return;
            
            canvas = new GameObject("Transition").AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 999;
            canvas.gameObject.AddComponent<CanvasScaler>();
            canvas.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            canvas.GetComponent<CanvasScaler>().matchWidthOrHeight = Screen.width > Screen.height ? 0 : 1;
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            DontDestroyOnLoad(canvas.gameObject);
            
            image = new GameObject("Image").AddComponent<Image>();
            image.transform.SetParent(canvas.transform, false);
            image.rectTransform.localPosition = Vector3.zero;
            image.rectTransform.sizeDelta = new Vector2(1920, 1920);
            image.material = material;
            
            SetTransitionType(type);

            var s = speed;
            
            // Value and blur are held at the out animation's start values for ten frames before
            // animating.
            image.material.SetFloat(_Value, transitionSettings.animationOut.startValue);
            image.material.SetFloat(_Blur, transitionSettings.animationOut.startBlur);
            
            Co.WaitForFrames(10).Animate(transitionSettings.animationOut.duration / s, f => {
                var curvedF = transitionSettings.animationOut.curve.Evaluate(f);
                var value = Mathf.Lerp(transitionSettings.animationOut.startValue, transitionSettings.animationOut.endValue, curvedF);
                var blur = Mathf.Lerp(transitionSettings.animationOut.startBlur, transitionSettings.animationOut.endBlur, curvedF);
                image.material.SetFloat(_Value, value);
                image.material.SetFloat(_Blur, blur);
            }, Co.Ease.Linear).Then(() => {
                transitioning = false;
                if(OnTransitionFinish != null) {
                    OnTransitionFinish.Invoke();
                    OnTransitionFinish = null;
                }
                Destroy(canvas.gameObject);
            }).Unscaled();
        }
    }
}
