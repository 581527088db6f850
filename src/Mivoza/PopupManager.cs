/*
 * Shows popups one at a time from two queues, using a single persistent manager object. Update
 * takes the next popup whenever no popup container exists, and the normal queue always drains
 * before the low-priority one. ShowPopup builds an overlay canvas with a blur layer and a dark
 * layer, lets the popup instantiate its prefab into it, then animates the window in. Close fades
 * the layers, animates the window out, and destroys the container, which frees Update to show the
 * next popup. When more normal-priority popups wait, the close hands over directly and the
 * background stays up between them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Co = Mivoza.Co;
using UnityEngine.UI;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine.Events;
using Lofelt.NiceVibrations;
using UnityEngine.Rendering.Universal;

namespace Mivoza
{
    public class PopupManager : MonoBehaviour
    {
        /// <summary>
        /// Popups here always go before anything in lowPriorityQueue. Low-priority popups only show
        /// when this queue is empty.
        /// </summary>
        public Queue<Popup> popupQueue = new Queue<Popup>();
        public Queue<Popup> lowPriorityQueue = new Queue<Popup>();
        /// <summary>
        /// Non-null while a popup is showing or still closing. Update treats it as the busy flag,
        /// and it is cleared only when the container is destroyed at the end of a close.
        /// </summary>
        public GameObject popupContainer;
        /// <summary>
        /// Root object of the current popup's prefab, assigned by Popup.Show.
        /// </summary>
        public GameObject window;
        public static PopupManager instance;
        int specialOfferAmount;
        bool portrait = false;
        /// <summary>
        /// When true, closing skips the background fade and only waits 0.5 s before destroying the
        /// container.
        /// </summary>
        bool nonIntrusive;
        private bool opening;
        /// <summary>
        /// Set at close time when normal-priority popups are still queued. The close then shows the
        /// next popup itself, and ShowPopup puts the background up at full strength instead of
        /// fading it in again.
        /// </summary>
        private bool justClosed = false;
        /// <summary>
        /// Blocks a second close while one is animating.
        /// </summary>
        bool closing;
        bool dontAnimate;
        private Popup currentPopup;

        /// <summary>
        /// Runs once automatically at startup, so instance exists without any scene setup.
        /// DontDestroyOnLoad keeps the manager and its queues across scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Initialise()
        {
            instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
            DontDestroyOnLoad(instance.gameObject);
        }

        /// <summary>
        /// Matches by runtime type, so subclasses of T count too. The popup currently on screen is
        /// not checked; QueueContainsOrShowing covers that.
        /// </summary>
        public static bool QueueContains<T>()
        {
            if (instance.popupQueue.ToList().Exists(item => item is T))
                return true;
            return instance.lowPriorityQueue.ToList().Exists(item => item is T);
        }

        public static bool QueueContainsOrShowing<T>()
        {
            return QueueContains<T>() || instance.currentPopup is T;
        }

        public static bool popupShowing => PopupShowing();

        static bool PopupShowing()
        {
            // Unity's object truth test treats a destroyed window as absent, so this turns false
            // once the container and its child window are destroyed. It is also false before
            // instance exists.
            return instance && (instance.popupQueue.Count > 0 || instance.lowPriorityQueue.Count > 0 || instance.window);
        }

        public static int QueueCount<T>()
        {
            return instance.popupQueue.Count(item => item is T) + instance.lowPriorityQueue.Count(item => item is T);
        }

        public static void AddToQueue(Popup popup)
        {
            instance.popupQueue.Enqueue(popup);
        }

        /// <summary>
        /// Builds a new queue with the popup first and the old items after it in their order. For
        /// example, [A, B] plus C becomes [C, A, B].
        /// </summary>
        public static void AddToFrontOfQueue(Popup popup)
        {
            var previousQueue = new Queue<Popup>();
            previousQueue.Enqueue(popup);
            foreach (var item in instance.popupQueue)
                previousQueue.Enqueue(item);
            instance.popupQueue = previousQueue;
        }

        public static void AddToLowPriorityQueue(Popup popup)
        {
            instance.lowPriorityQueue.Enqueue(popup);
        }

        /// <summary>
        /// Skips when any T is queued in either queue, even if the given popup is not itself a T. A
        /// T that is currently showing does not block it.
        /// </summary>
        public static void AddToQueueNoDuplicates<T>(Popup popup)
        {
            if (!QueueContains<T>())
                instance.popupQueue.Enqueue(popup);
        }

        /// <summary>
        /// No container means nothing is showing or closing. A popup queued during a close
        /// therefore waits until the container is destroyed.
        /// </summary>
        void Update()
        {
            if (!popupContainer)
            {
                if (popupQueue.Count > 0)
                    ShowPopup(popupQueue.Dequeue());
                else if (lowPriorityQueue.Count > 0)
                    ShowPopup(lowPriorityQueue.Dequeue());
            }
        }

        void ShowPopup(Popup popup)
        {
            popupContainer = new GameObject("Popup Container");

            var canvas = popupContainer.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sort order comes from the popup and defaults to 10, which decides how this overlay
            // stacks against other overlay canvases.
            canvas.sortingOrder = popup.canvasSortOrder;

            var canvasScaler = popupContainer.AddComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = new Vector2(1920, 1080);
            // Tall phones scale by width (0), while all other shapes scale by height (1), against
            // a 1920x1080 reference.
            canvasScaler.matchWidthOrHeight = Aspect.isPhonePortrait ? 0 : 1;

            var raycaster = popupContainer.AddComponent<GraphicRaycaster>();

            // Must run after the canvas exists, because Show parents the prefab under
            // popupContainer and sets window, which the code below uses.
            popup.Show();

            opening = true;

            // Blur is created before Dark BG so it draws behind it. ClosePopup relies on this
            // order by reading the container's Images [0] and [1].
            var blurObject = new GameObject("Blur");
            blurObject.transform.SetParent(popupContainer.transform, false);
            blurObject.layer = LayerMask.NameToLayer("UI");
            var blurRect = blurObject.AddComponent<RectTransform>();
            blurRect.sizeDelta = popupContainer.GetComponent<RectTransform>().sizeDelta;
            blurRect.anchorMin = new Vector2(0, 0);
            blurRect.anchorMax = new Vector2(1, 1);
            var blur = blurObject.AddComponent<Image>();
            blur.color = Color.clear;

            var darkBgObject = new GameObject("Dark BG");
            darkBgObject.transform.SetParent(popupContainer.transform, false);
            var darkBgRect = darkBgObject.AddComponent<RectTransform>();
            darkBgRect.sizeDelta = popupContainer.GetComponent<RectTransform>().sizeDelta;
            darkBgRect.anchorMin = new Vector2(0, 0);
            darkBgRect.anchorMax = new Vector2(1, 1);
            var darkBg = darkBgObject.AddComponent<Image>();
            darkBg.color = Color.clear;

            // The window was added as the first child by Show. Moving it last draws it above both
            // layers and keeps blur and dark background as the first two Images.
            window.transform.SetAsLastSibling();

            // A fresh show fades the layers in. The dark layer ends at alpha 0.75 with
            // darkBackground and 0.6 without, and the blur ends at 1. With noBackground both
            // layers stay clear.
            if (!justClosed)
            {
                if (popup.noBackground)
                    darkBg.SetAlpha(0);
                else
                {
                    blur.material = ResourcesCache.LoadMaterial("UniversalBlurForUI");
                    blur.color = Color.white.WithAlpha(0);
                    (OutlineHelper.instance.urpRenderer.rendererFeatures.First(x => x is UniversalBlurFeature) as UniversalBlurFeature).iterations = 4;
                    Co.Animate(0.5f, delegate (float f)
                    {
                        darkBg.SetAlpha(f * (popup.darkBackground ? 0.75f : 0.6f));
                        blur.SetAlpha(f);
                        OutlineHelper.instance.urpRenderer.SetDirty();
                    }, Co.Ease.InOut).Then(delegate
                    {
                        opening = false;
                    }).Unscaled();
                }
            }
            else
            {
                // Chaining from a just-closed popup sets the final alphas at once, matching the
                // layers the previous popup left up.
                if (!popup.noBackground)
                {
                    blur.material = ResourcesCache.LoadMaterial("UniversalBlurForUI");
                    blur.color = Color.white.WithAlpha(0);
                    (OutlineHelper.instance.urpRenderer.rendererFeatures.First(x => x is UniversalBlurFeature) as UniversalBlurFeature).iterations = 4;
                    blur.SetAlpha(1);
                    darkBg.SetAlpha(popup.darkBackground ? 0.75f : 0.6f);
                }
            }

            if (popup.closeOnBackgroundClick)
            {
                // The button sits on the dark layer, so only clicks that miss the window reach it.
                // They pass fromBackgroundClick = true, which later fires onBackgroundClose.
                darkBg.gameObject.AddComponent<Button>().onClick.AddListener(delegate
                {
                    Close(true);
                });
            }

            if (popup.animationType == AnimationType.none)
                window.gameObject.transform.SetScaleXY(1);
            else if (popup.animationType == AnimationType.scale)
            {
                var easingCurve = new AnimationCurve().EaseOutElastic();
                window.gameObject.transform.localScale = Vector3.zero;
                // X uses the first 80% of progress and Y starts at 10%, so the window widens
                // before it grows tall. At f = 0.5, valueX is 0.625 and valueY is about 0.444.
                Co.Animate(0.5f, delegate (float f)
                {
                    var valueX = Mathf.InverseLerp(0f, 0.8f, f);
                    var valueY = Mathf.InverseLerp(0.1f, 1f, f);
                    window.gameObject.transform.localScale = new Vector3(easingCurve.Evaluate(valueX), easingCurve.Evaluate(valueY));
                }, Co.Ease.Linear).Unscaled();
            }
            else if (popup.animationType == AnimationType.slideVertical)
            {
                // Starts 1080 units below rest, which is the reference height. LerpUnclamped keeps
                // any f outside 0..1 instead of clamping it.
                window.transform.SetLocalPosY(-1080f);
                Co.Animate(0.5f, delegate (float f)
                {
                    window.gameObject.transform.SetLocalPosY(f.LerpUnclamped(-1080, 0));
                }, Co.Ease.OutElastic).Unscaled();
            }
            else if (popup.animationType == AnimationType.fade)
            {
                // Each text, Image and RawImage is reset to alpha 0 and then raised back to its
                // own starting alpha, so partly transparent parts keep their look.
                window.transform.SetScaleXY(1);
                var textMeshes = window.GetComponentsInChildren<TextMeshProUGUI>();
                for (int i = 0; i < textMeshes.Length; i++)
                {
                    var textMesh = textMeshes[i];
                    var startAlpha = textMesh.color.a;
                    textMesh.SetAlpha(0);
                    Co.Animate(0.5f, delegate (float f)
                    {
                        textMesh.SetAlpha(f.Lerp(0, startAlpha));
                    }, Co.Ease.Linear).Unscaled();
                }
                var images = window.GetComponentsInChildren<Image>();
                for (int i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    var startAlpha = image.color.a;
                    image.SetAlpha(0);
                    Co.Animate(0.5f, delegate (float f)
                    {
                        image.SetAlpha(f.Lerp(0, startAlpha));
                    }, Co.Ease.Linear).Unscaled();
                }

                var rawImages = window.GetComponentsInChildren<RawImage>();
                for (int i = 0; i < rawImages.Length; i++)
                {
                    var rawImage = rawImages[i];
                    var startAlpha = rawImage.color.a;
                    rawImage.SetAlpha(0);
                    Co.Animate(0.5f, delegate (float f)
                    {
                        rawImage.SetAlpha(f.Lerp(0, startAlpha));
                    }, Co.Ease.Linear).Unscaled();
                }
            }

            // Set last, because the close logic and QueueContainsOrShowing read it as the popup
            // now on screen.
            currentPopup = popup;
        }

        public static void Close(bool fromBackgroundClick = false)
        {
            instance.ClosePopup(fromBackgroundClick);
        }

        public bool IsClosing()
        {
            return closing;
        }

        void ClosePopup(bool fromBackgroundClick = false)
        {
            // Logged and ignored when nothing is showing, a close is already running, or no popup
            // is recorded, so a repeated click cannot run the teardown twice.
            if (!popupContainer || closing || currentPopup == null)
            {
                Debug.LogError($"Tried to close an already closing popup container {popupContainer} Closing {closing}");
                return;
            }

            closing = true;
            HapticPatterns.PlayPreset(HapticPatterns.PresetType.SoftImpact);

            // Only the normal-priority queue triggers a direct hand-over. A low-priority popup
            // waits for Update after the container is destroyed.
            justClosed = popupQueue.Count > 0;
            if (nonIntrusive)
            {
                Co.Wait(0.5f).Then(delegate
                {
                    closing = false;
                    Destroy(popupContainer);
                    if (fromBackgroundClick)
                        currentPopup.onBackgroundClose?.Invoke();
                    currentPopup = null;
                });
            }
            else
            {
                // Index 0 is the blur and index 1 is the dark layer, following the child order set
                // up in ShowPopup.
                Image blur = popupContainer.GetComponentsInChildren<Image>()[0];
                Image darkBg = popupContainer.GetComponentsInChildren<Image>()[1];

                Co.Animate(0.5f, delegate (float f)
                {
                    // Evaluated on every step. The background fades out when the popup has one and
                    // either no hand-over follows or the next queued popup is a Countdown;
                    // otherwise it stays up for the next popup.
                    bool updateIntensitiy = !currentPopup.noBackground && !justClosed;

                    if (!currentPopup.noBackground)
                    {
                        if (popupQueue.Count == 0 || popupQueue.Peek() is Countdown)
                            updateIntensitiy = true;
                    }

                    if (updateIntensitiy)
                    {
                        // Guards against the layers having been destroyed during the fade.
                        if (darkBg)
                            darkBg.SetAlpha((1f - f) * (currentPopup.darkBackground ? 0.75f : 0.6f));
                        if (blur)
                            blur.SetAlpha(1f - f);
                        OutlineHelper.instance.urpRenderer.SetDirty();
                    }
                }, Co.Ease.Linear).Unscaled().Then(delegate
                {
                    // Destroying the container frees Update. When a hand-over is pending, the next
                    // popup is shown here straight away while justClosed is still true.
                    closing = false;
                    Destroy(popupContainer);
                    if (fromBackgroundClick)
                        currentPopup.onBackgroundClose?.Invoke();
                    currentPopup = null;
                    if (justClosed)
                        ShowPopup(popupQueue.Dequeue());
                });
            }

            // Captured before any close animation changes it, so both the shrink and the fade
            // restore start from the window's current scale.
            float scale = window.gameObject.transform.localScale.x;

            if (currentPopup.animationType == AnimationType.scale || currentPopup.animationType == AnimationType.spin)
            {
                // Shrinks in 0.3 s, so the window is gone before the 0.5 s background fade ends.
                Co.Animate(0.3f, delegate (float f)
                {
                    window.gameObject.transform.SetScaleXY(f.Lerp(scale, 0));
                }, Co.Ease.In).Unscaled();
            }

            if (currentPopup.animationType == AnimationType.slideVertical)
            {
                Co.Animate(0.3f, delegate (float f)
                {
                    window.gameObject.transform.SetLocalPosY(f.Lerp(0, -1080));
                }, Co.Ease.In).Unscaled();
            }
            else if (currentPopup.animationType == AnimationType.fade)
            {
                // Each element fades from its current alpha to 0 over 0.5 s.
                window.transform.SetScaleXY(scale);

                var textMeshes = window.GetComponentsInChildren<TextMeshProUGUI>();
                for (int i = 0; i < textMeshes.Length; i++)
                {
                    var textMesh = textMeshes[i];
                    var startAlpha = textMesh.color.a;
                    Co.Animate(0.5f, delegate (float f)
                    {
                        textMesh.SetAlpha(f.Lerp(startAlpha, 0));
                    }, Co.Ease.Linear).Unscaled();
                }
                var images = window.GetComponentsInChildren<Image>();
                for (int i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    var startAlpha = image.color.a;
                    Co.Animate(0.5f, delegate (float f)
                    {
                        image.SetAlpha(f.Lerp(startAlpha, 0));
                    }, Co.Ease.Linear).Unscaled();
                }

                var rawImages = window.GetComponentsInChildren<RawImage>();
                for (int i = 0; i < rawImages.Length; i++)
                {
                    var rawImage = rawImages[i];
                    var startAlpha = rawImage.color.a;
                    Co.Animate(0.5f, delegate (float f)
                    {
                        rawImage.SetAlpha(f.Lerp(startAlpha, 0));
                    }, Co.Ease.Linear).Unscaled();
                }
            }
        }

        /// <summary>
        /// spin only has a close animation, a shrink. ShowPopup has no branch for it, so the window
        /// opens at the prefab's own scale.
        /// </summary>
        public enum AnimationType
        {
            scale,
            slideVertical,
            none,
            spin,
            fade
        }

        /// <summary>
        /// Base for concrete popups. Its fields are read by ShowPopup and ClosePopup to pick sort
        /// order, background and animations, and Show supplies the window.
        /// </summary>
        public abstract class Popup
        {
            public AnimationType animationType;
            public bool closeOnBackgroundClick;
            public bool noBackground;
            public bool darkBackground;
            public string prefabName;
            public int canvasSortOrder = 10;
            public GameObject window;
            public Action onBackgroundClose;

            /// <summary>
            /// With no prefabName, the concrete class name is used, so the prefab loaded through
            /// ResourcesCache shares the subclass's name. It needs instance.popupContainer to exist
            /// already, which ShowPopup ensures.
            /// </summary>
            public virtual void Show()
            {
                if (prefabName == null)
                    prefabName = GetType().Name;
                instance.window = ResourcesCache.Instantiate(prefabName);
                instance.window.transform.SetParent(instance.popupContainer.transform, false);
                instance.window.transform.localPosition = Vector2.zero;
                window = instance.window;
            }

            public void AddToQueue() => PopupManager.AddToQueue(this);
        }
    }
}
