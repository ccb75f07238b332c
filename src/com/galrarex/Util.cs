using System;
using System.Collections;
using UnityEngine;

namespace com.galrarex
{
    public static class Util
    {
        /// <summary>
        /// Opens the dialog prefab found by name under Resources "Prefabs" (see ResourcesUtil.LoadPrefab).
        /// Null, with an error logged, when there is no such prefab or it has no BaseDialog.
        /// </summary>
        public static BaseDialog ShowBaseDialog(string prefabName, Action onClose = null, Action onConfirm = null)
        {
            var prefab = ResourcesUtil.LoadPrefab(prefabName, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                Debug.LogError("Dialog prefab not found: " + ResourcesUtil.PrefabResourcePath + "/" + prefabName);
                return null;
            }
            return ShowBaseDialog(prefab, onClose, onConfirm);
        }

        /// <summary>
        /// Instantiates the prefab and hands the callbacks to its BaseDialog, which calls them on Close and
        /// Confirm. A null callback keeps the dialog's own empty one.
        /// </summary>
        public static BaseDialog ShowBaseDialog(GameObject prefab, Action onClose, Action onConfirm)
        {
            var instance = UnityEngine.Object.Instantiate(prefab);
            var dialog = instance.GetComponent<BaseDialog>();
            if (dialog == null)
                dialog = instance.GetComponentInChildren<BaseDialog>();
            if (dialog == null)
            {
                Debug.LogError("Dialog prefab " + prefab.name + " has no BaseDialog");
                UnityEngine.Object.Destroy(instance);
                return null;
            }
            if (onClose != null) dialog._onClose = onClose;
            if (onConfirm != null) dialog._onConfirm = onConfirm;
            return dialog;
        }

        public static string GetVersionString()
        {
            return Application.version;
        }

        // Screen height in inches.
        public static float CheckPhoneSize()
        {
            return Screen.height / Screen.dpi;
        }

        public static T AddOrGetComponent<T>(GameObject go) where T : Component
        {
            return go.AddOrGetComponent<T>();
        }

        // Waits delay seconds, then fades the renderer's colour to target over duration seconds.
        public static IEnumerator LerpSpriteColor(SpriteRenderer renderer, float duration, Color target, float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            Color start = renderer.color;
            float t = 0;
            while (t < duration)
            {
                if (renderer == null) yield break;
                renderer.color = Color.Lerp(start, target, t / duration);
                t += Time.deltaTime;
                yield return null;
            }
            if (renderer != null) renderer.color = target;
        }
    }
}
