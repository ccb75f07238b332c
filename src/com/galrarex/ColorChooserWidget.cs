/*
 * Links an HSV picker to the scene's colours. Each picked colour is remembered and applied to the
 * renderer's material, every listed camera's background and every listed UI image. Toggling shows
 * or hides the picker and reapplies the remembered colour to the material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class ColorChooserWidget : MonoBehaviour
    {
        public List<Camera> cameras;
        public List<Image> UIElements;
        public Renderer matrenderer;
        public HSVPicker picker;
        public Color basecolor;
        private Color newColor;
        private bool widgetEnabled = false;

        void Start()
        {
            // Both colours start at grey 0.7, and basecolor is overwritten here, so any inspector
            // value is replaced.
            this.newColor = new Color(0.7f, 0.7f, 0.7f, 1.0f); // set to default color. 
            this.basecolor = new Color(0.7f, 0.7f, 0.7f, 1.0f); // set to default color. 
            this.picker.onValueChanged.AddListener(color =>
            {
                this.newColor = color;
                // Renderer.material gives this renderer its own material instance, so other
                // objects sharing the original material keep their colour.
                matrenderer.material.color = color;
                foreach (Camera camera in this.cameras)
                {
                    camera.backgroundColor = color;
                }
                foreach (Image image in this.UIElements)
                {
                    image.color = color;
                }
            });
        }

        public void ToggleColorPickerWidget()
        {
            if (!this.widgetEnabled)
            {
                this.picker.gameObject.SetActive(true);
                this.matrenderer.material.color = newColor;
                this.widgetEnabled = true;
            }
            else
            {
                this.picker.gameObject.SetActive(false);
                this.widgetEnabled = false;
                this.matrenderer.material.color = newColor;
            }
        }
    }
}
