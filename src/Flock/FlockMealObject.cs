/*
 * Places a sprite for a meal beside a duck AI, turns it to face the camera every frame, and loads
 * the meal's icon through a callback, with mealIconLoading true until that callback assigns the
 * sprite.
 */
using UnityEngine;
using Mivoza;

namespace Flock
{
    public class FlockMealObject : MonoBehaviour
    {
        public bool mealIconLoading = false;

        private void Update()
        {
            // The sprite's forward is the negated camera forward, so it faces the camera.
            transform.forward = -CameraFinder.main.transform.forward;
        }

        public void PopulateFromMeal(Meal meal, DuckAI duckAI)
        {
            // The icon's side follows the avatar's x scale: a duck at the origin with positive
            // scale gives (0.5, -0.8, 0), and with negative scale gives (-0.5, -0.8, 0).
            transform.position = duckAI.GetTransform().position + Vector3.down * 0.8f + ((duckAI.avatar.transform.localScale.x > 0) ? Vector3.right : Vector3.left) * 0.5f;

            mealIconLoading = true;
            meal.GetIcon(delegate (Sprite sprite)
            {
                GetComponent<SpriteRenderer>().sprite = sprite;
                mealIconLoading = false;
            });
        }
    }
}
