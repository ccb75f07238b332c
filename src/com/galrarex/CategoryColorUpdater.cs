/*
 * Tints whichever of the sprite renderer, UI image and outline are assigned, using the colour
 * GameData gives for moveCategory. It runs on enable and also in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
namespace com.galrarex {
    [ExecuteInEditMode]
    public class CategoryColorUpdater : MonoBehaviour {
        public Image UiImage;
        public SpriteRenderer spriteRenderer;
        public Outline outline;

        [HideInInspector]
        public MoveCategory moveCategory;

        private void OnEnable() {
            UpdateColor();
        }

        /// <summary>
        /// Callers set moveCategory and then call this method to apply a change while the object
        /// stays enabled.
        /// </summary>
        public void UpdateColor() {
            var data = GameData.Get;
            if (spriteRenderer != null) {
                spriteRenderer.color = data.GetColorForMoveCategory(moveCategory);
            }
            if (UiImage != null) {
                UiImage.color = data.GetColorForMoveCategory(moveCategory);
            }
            if (outline != null) {
                outline.effectColor = data.GetColorForMoveCategory(moveCategory);
            }
        }
    }
}
