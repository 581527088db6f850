/*
 * Gives static access to one active camera, plus mouse and screen-space helpers built on it. Every
 * property and helper reads the camera through main. On each access, main revalidates the cached
 * camera and falls back to Camera.main when the cached one is destroyed or inactive. For a
 * perspective camera the mouse is projected onto a z plane, while an orthographic camera defers to
 * an extension method on the camera.
 */
using UnityEngine;
using System.Linq;

namespace Mivoza {
  public class CameraFinder : MonoBehaviour {
    /// <summary>
    /// Holds the camera set by either UpdateMainCamera overload; it is replaced by Camera.main once
    /// it is destroyed or its object goes inactive.
    /// </summary>
    static Camera currentCamera;
    
    public static Camera main => GetCamera();
    public static Vector3 worldMousePosition => GetWorldMousePosition();
    public static Vector3 viewportMousePosition => main.ScreenToViewportPoint(Input.mousePosition);
    public static Vector3 position {
      get => main.transform.position;
      set => main.transform.position = value;
    }
    public static Vector3 localPosition {
      get => main.transform.localPosition;
      set => main.transform.localPosition = value;
    }
    public static Vector3 eulerAngles {
      get => main.transform.eulerAngles;
      set => main.transform.eulerAngles = value;
    }
    public static Vector3 localEulerAngles {
      get => main.transform.localEulerAngles;
      set => main.transform.localEulerAngles = value;
    }

    /// <summary>
    /// z is the world depth of the plane the mouse ray is projected onto, and it is used only for
    /// perspective cameras.
    /// </summary>
    public static Vector3 GetWorldMousePosition(float z = 10f) {
      if (main.orthographic) return main.GetWorldMousePosition();
      return GetWorldPositionOnPlane(Input.mousePosition, z);
    }

    /// <summary>
    /// The plane faces +z and passes through z. Raycast supplies the distance along the mouse ray,
    /// and GetPoint turns that distance into a world point.
    /// </summary>
    static Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z) {
      Ray ray = main.ScreenPointToRay(screenPosition);
      Plane plane = new Plane(Vector3.forward, new Vector3(0, 0, z));
      plane.Raycast(ray, out float distance);
      return ray.GetPoint(distance);
    }

    public static bool PointIsOnScreen(Vector3 point) => point.x > main.Left() && point.x < main.Right() && point.y > main.Bottom() && point.y < main.Top();
    public static bool PointIsOnScreenPerspective(Vector3 point) {
      Vector3 viewportPos = main.WorldToViewportPoint(point);
      return viewportPos.x > 0f && viewportPos.x < 1f && viewportPos.y > 0f && viewportPos.y < 1f;
    }
  
    /// <summary>
    /// Returns 0 inside the view, but PointIsOnScreen uses strict comparisons, so a point exactly
    /// on an edge falls through. If only x lies outside, the gap to the nearer side is returned;
    /// for example, a right edge at 5 and x 8 give 3. The same applies to y. Otherwise the result
    /// is the distance to the nearest of the four corners.
    /// </summary>
    public static float DistanceFromCameraEdge2d(Vector2 worldPosition) {
      if (PointIsOnScreen(worldPosition)) return 0f;
      if (worldPosition.y.IsBetween(main.Bottom(), main.Top())) {
        return worldPosition.x > main.transform.position.x ? worldPosition.x - main.Right() : main.Left() - worldPosition.x;
      }

      if (worldPosition.x.IsBetween(main.Left(), main.Right())) {
        return worldPosition.y > main.transform.position.y ? worldPosition.y - main.Top() : main.Bottom() - worldPosition.y;
      }
      
      return Vector2.Distance(
        new Vector3[] {
            main.TopRight(),
            main.BottomLeft(),
            main.TopLeft(),
            main.BottomRight(),
          }
          .OrderBy(x => Vector2.Distance(x, worldPosition))
          .First(),
        worldPosition
      );
    }

    public static void UpdateMainCamera() => currentCamera = Camera.main;

    public static void UpdateMainCamera(Camera camera) => currentCamera = camera;

    /// <summary>
    /// A destroyed Unity camera also compares equal to null, so a deleted camera is replaced on the
    /// next read.
    /// </summary>
    static Camera GetCamera() {
      if (currentCamera == null || !currentCamera.gameObject.activeInHierarchy) {
        UpdateMainCamera();
      }
      return currentCamera;
    }

    public static Vector3 DirectionToCamera(Vector3 worldPosition) => (main.transform.position - worldPosition).normalized;
  }
}
