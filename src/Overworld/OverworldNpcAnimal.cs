/*
 * Gives an animal NPC a white outline highlight and random blinking. RendererGroup holds the body
 * renderers and creates or destroys tinted, offset copies of them; the component's own flag is set
 * by the highlight hooks and applied in Update, so the outline shows only while the body container
 * is active. Blinking swaps the torso "_Eyes" texture for 0.15 s at random intervals of 2 to 5 s.
 */
using UnityEngine;
using Mivoza;

namespace Overworld
{
    using System.Collections.Generic;
    
    public class OverworldNpcAnimal : OverworldNpc
    {
        [System.Serializable]
        public class RendererGroup
        {
            public GameObject container;
            public Renderer torso;
            public Renderer wingFront,
                wingBack;
            public Renderer footFront,
                footBack;
            
            private bool highlighting;

            /// <summary>
            /// Builds a new list on each access, in torso, wing, foot order.
            /// </summary>
            public List<Renderer> allRenderers => new List<Renderer>
            {
                torso,
                wingFront,
                wingBack,
                footFront,
                footBack
            };

            private List<Renderer> highlightRenderers = new List<Renderer>();

            /// <summary>
            /// The flag makes repeated calls with the same value do nothing, so Update can call it
            /// every frame without duplicating copies.
            /// </summary>
            public void SetHighlight(bool active)
            {
                if (highlighting == active) return;
                highlighting = active;
                if (highlighting)
                {
                    foreach (var renderer in allRenderers)
                    {
                        CreateHighlights(renderer);
                    }
                }
                else
                {
                    foreach (var renderer in highlightRenderers)
                    {
                        Object.Destroy(renderer.gameObject);
                    }
                    highlightRenderers.Clear();
                }
            }

            private void CreateHighlight(Renderer baseRenderer, Vector3 offset)
            {
                var clone = Object.Instantiate(baseRenderer.gameObject, baseRenderer.transform.parent, false).GetComponent<Renderer>();
                print(1);
                clone.material.SetVector("_Highlight_Offset", offset);
                clone.material.SetFloat("_Tint_Amount", 1f);
                clone.material.SetColor("_Tint_Color", Color.white);
                highlightRenderers.Add(clone);
            }

            /// <summary>
            /// Four copies per renderer, offset 0.03 up, right, down and left and -0.1 forward,
            /// tinted fully white; five renderers give twenty copies.
            /// </summary>
            private void CreateHighlights(Renderer baseRenderer)
            {
                var multiplier = 0.03f;
                var z = -0.1f;
                CreateHighlight(baseRenderer, Vector3.up * multiplier + Vector3.forward * z);
                CreateHighlight(baseRenderer, Vector3.right * multiplier + Vector3.forward * z);
                CreateHighlight(baseRenderer, Vector3.down * multiplier + Vector3.forward * z);
                CreateHighlight(baseRenderer, Vector3.left * multiplier + Vector3.forward * z);
            }
        }

        public RendererGroup rendererGroup;

        public Texture blinkingEyes;

        private Texture openEyes;

        /// <summary>
        /// Relies on child order: GetComponentsInChildren must return torso, back foot, front foot,
        /// back wing, front wing.
        /// </summary>
        public void GetRenderers()
        {
            rendererGroup.container = transform.GetChild(0).GetChild(0).gameObject;
            var renderers = rendererGroup.container.GetComponentsInChildren<Renderer>();
            rendererGroup.torso = renderers[0];
            rendererGroup.footBack = renderers[1];
            rendererGroup.footFront = renderers[2];
            rendererGroup.wingBack = renderers[3];
            rendererGroup.wingFront = renderers[4];
        }

        private float timeToNextBlink;

        private float timeSinceLastBlink;

        private bool highlighting;

        /// <summary>
        /// Only records the request; Update applies it to the renderer group.
        /// </summary>
        public void SetHighlight(bool active)
        {
            highlighting = active;
        }

        protected override void Start()
        {
            base.Start();
            openEyes = rendererGroup.torso.material.GetTexture("_Eyes");
            timeToNextBlink = Random.Range(2f, 5f);
            timeSinceLastBlink = 0;
        }

        public override void Update()
        {
            base.Update();

            // Highlight follows whether the container is active in the hierarchy, so a hidden body
            // drops its copies.
            if (highlighting)
            {
                rendererGroup.SetHighlight(rendererGroup.container.activeInHierarchy);
            }
            else
            {
                rendererGroup.SetHighlight(false);
            }

            // After the blink texture is shown, a 0.15 s wait restores the eyes read in Start, and
            // the next interval is rerolled.
            if (timeSinceLastBlink >= timeToNextBlink)
            {
                timeSinceLastBlink = 0;
                timeToNextBlink = Random.Range(2f, 5f);
                rendererGroup.torso.material.SetTexture("_Eyes", blinkingEyes);
                Co.Wait(0.15f).Then(() => rendererGroup.torso.material.SetTexture("_Eyes", openEyes));
            }

            timeSinceLastBlink += Time.deltaTime;
        }

        protected override void AddNpcHighlight()
        {
            print("AddNpcHighlight");

            // No highlight while a popup or dialogue is showing.
            if (PopupManager.popupShowing || OverworldNpcManager.instance.dialogueInProgress) return;

            SetHighlight(true);
        }

        protected override void RemoveNpcHighlight()
        {
            SetHighlight(false);
        }
    }
}
