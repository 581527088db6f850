/*
 * Shared behaviour for the single open popup, tracked in the static instance. Subclasses set
 * worldPosition, seed and startPosition in Init. Update then places the container over the
 * projected world point or at startPosition, clamps it inside the canvas, closes on Cancel or when
 * checkForClose returns true, and adds a noise-driven shake. Close scales the container to zero,
 * destroys the object, then runs afterCloseAction.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class ContextMenuBase : MonoBehaviour
{
    public static ContextMenuBase instance;
    public RectTransform bg;
    public RectTransform container;
    public RectTransform inside;

    public Action afterCloseAction;
    public Func<bool> checkForClose;


    public bool shake = true;
    public bool followWorldPosition = true;

    protected Vector3 worldPosition;
    protected float seed;
    protected Co.Routine animation;
    private bool closing;
    private Canvas canvas;
    protected Vector2 startPosition;

    private void Awake()
    {
        canvas = GetComponent<Canvas>();
    }

    public virtual void Start()
    {
    }

    /// <summary>
    /// Empty defaults; each subclass overrides the overload its own Show calls.
    /// </summary>
    internal virtual void Init(Vector3 worldPosition, HouseFlockObject houseFlockObject)
    {
    }

    internal virtual void Init(Vector3 worldPosition, School school)
    {
    }

    internal virtual void Init(Vector3 worldPosition, TrophyUI trophyUI)
    {
    }

    internal virtual void Init(Vector3 worldPosition, string title, (string text, Action action)[] buttons, Action afterCloseAction = null)
    {
    }
    
    internal virtual void Init(Vector3 worldPosition, string title, (string text, Action action)[] buttons, Func<bool> checkForClose)
    {
    }

    protected virtual void Update()
    {
        // Polled every frame; returning true closes the current instance.
        if (checkForClose != null && checkForClose())
        {
            CloseMenu();
            return;
        }


        if (followWorldPosition)
        {
            container.anchoredPosition = (Vector2)GetLocalPosition();
        }
        else
        {
            container.anchoredPosition = startPosition;
        }

        // Keeps the whole background at least 30 units inside the canvas: with canvas width 1920
        // and bg width 400, x is held to -730..730.
        var safeZone = 30;
        var canvasRectTransform = canvas.GetComponent<RectTransform>();
        var rect = canvasRectTransform.rect;
        var xMax = rect.width / 2 - bg.sizeDelta.x / 2 - safeZone;
        var xMin = -rect.width / 2 + bg.sizeDelta.x / 2 + safeZone;
        var yMax = rect.height / 2 - bg.sizeDelta.y / 2 - safeZone;
        var yMin = -rect.height / 2 + bg.sizeDelta.y / 2 + safeZone;

        if (container.anchoredPosition.x > xMax)
            container.anchoredPosition = new Vector2(xMax, container.anchoredPosition.y);
        if (container.anchoredPosition.x < xMin)
            container.anchoredPosition = new Vector2(xMin, container.anchoredPosition.y);
        if (container.anchoredPosition.y > yMax)
            container.anchoredPosition = new Vector2(container.anchoredPosition.x, yMax);
        if (container.anchoredPosition.y < yMin)
            container.anchoredPosition = new Vector2(container.anchoredPosition.x, yMin);

        if (GameInputManager.GetKeyUp(GameInputManager.Control.Cancel))
        {
            Close();
        }

        // Shake is added after the clamp, so it can push the menu up to 5 units past it;
        // Time.unscaledTime keeps it moving when the time scale is zero.
        if (shake)
        {
            var targetPos = container.anchoredPosition;
            // Perlin noise in about 0–1 becomes a ±5 offset; different seed multiples for each
            // axis and for the ±2 degree tilt keep them from moving in step.
            var x = Mathf.PerlinNoise(Time.unscaledTime + seed, Time.unscaledTime + seed * 2).Lerp(targetPos.x - 5, targetPos.x + 5);
            var y = Mathf.PerlinNoise(Time.unscaledTime + seed * 3, Time.unscaledTime + seed * 4).Lerp(targetPos.y - 5, targetPos.y + 5);

            container.anchoredPosition = new Vector2(x, y);

            container.SetRotation(Mathf.PerlinNoise(Time.unscaledTime + seed * 5, Time.unscaledTime + seed * 6).Lerp(-2f, 2f));
        }
    }

    protected Vector3 GetLocalPosition()
    {
        return (Vector3)canvas.WorldToCanvasPosition(worldPosition);
    }

    public static bool showing => (bool)instance;

    public void Close()
    {
        // Cancel and a button click in the same frame start only one close.
        if (closing)
        {
            return;
        }

        closing = true;
        // Stops any animation a subclass stored so it does not fight the shrink.
        animation?.Stop();

        // afterCloseAction is chained after the Destroy call.
        Co.Animate(0.2f,
                f => container.transform.SetScaleXYZ(f.Lerp(1f, 0f)),
                Co.Ease.In)
            .Then(() => Destroy(gameObject))
            .Then(() => afterCloseAction?.Invoke())
            .Unscaled();
    }

    public static void CloseMenu()
    {
        if (instance)
        {
            instance.Close();
        }
    }
}
