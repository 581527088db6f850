/*
 * Draws a white outline around a trainer figure by cloning each of its five body renderers four
 * times. Each copy is shifted through the _Highlight_Offset material property and tinted fully
 * white. The MonoBehaviour only stores the wanted state; its Update applies it every frame and
 * drops the outline while the container is inactive in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainerHighlights : MonoBehaviour
{
    [System.Serializable]
    public class RendererGroup
    {
        public GameObject container;
        public Renderer torso;
        public Renderer wingFront, wingBack;
        public Renderer footFront, footBack;

        /// <summary>
        /// Builds a fresh list on every access.
        /// </summary>
        public List<Renderer> allRenderers => new(){torso, wingFront, wingBack, footFront, footBack};

        List<Renderer> highlightRenderers = new();

        bool highlighting;

        public void SetHighlight(bool active)
        {
            // Repeated calls with the same value do nothing, so Update can call this every frame
            // without piling up clones.
            if(highlighting == active) return;
            
            highlighting = active;

            if(highlighting)
            {
                foreach(var renderer in allRenderers)
                {
                    CreateHighlights(renderer);
                }
            }
            else 
            {
                foreach(var renderer in highlightRenderers)
                {
                    Destroy(renderer.gameObject);
                }

                highlightRenderers.Clear();
            }
        }

        void CreateHighlight(Renderer baseRenderer, Vector3 offset)
        {
            // The clone sits under the same parent. Reading .material gives the copy its own
            // material instance, so the base renderer's material is left as it was.
            var highlightedRend = GameObject.Instantiate(baseRenderer.gameObject, baseRenderer.transform.parent, false).GetComponent<Renderer>();
            highlightedRend.material.SetVector("_Highlight_Offset", offset);
            highlightedRend.material.SetFloat("_Tint_Amount", 1f);
            highlightedRend.material.SetColor("_Tint_Color", Color.white);
            highlightRenderers.Add(highlightedRend);
        }

        void CreateHighlights(Renderer baseRenderer)
        {
            // Four clones per renderer, 20 in all, each offset 0.03 up, right, down or left and
            // -0.1 forward.
            float amount = 0.03f;
            float forward = -0.1f;

            CreateHighlight(baseRenderer, Vector3.up * amount + Vector3.forward * forward);
            CreateHighlight(baseRenderer, Vector3.right * amount + Vector3.forward * forward);
            CreateHighlight(baseRenderer, Vector3.down * amount + Vector3.forward * forward);
            CreateHighlight(baseRenderer, Vector3.left * amount + Vector3.forward * forward);
        }
    }

    public RendererGroup rendererGroup;

    bool highlighting;

    public void SetHighlight(bool active)
    {
        highlighting = active;
    }

    public void Update()
    {
        if(highlighting)
        {
            // Deactivating the container destroys the clones; they are rebuilt once it is active
            // again.
            rendererGroup.SetHighlight(rendererGroup.container.activeInHierarchy);
        }
        else 
        {
            rendererGroup.SetHighlight(false);
        }
    }
}
