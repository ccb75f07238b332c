/*
 * Pools BonusVisual instances cloned from one prefab under a shared parent transform. It prefills
 * n of them and creates more whenever the available list is empty.
 */
using UnityEngine;
using com.galrarex;

namespace com.galrarex {
	public class BonusVisualPooler : ObjectPooler<BonusVisual> {
		
		private BonusVisual prefab;
		private Transform parent;

		public BonusVisualPooler (int n, BonusVisual p, Transform container) {
			prefab = p;
			parent = container;
			// Deactivating the prefab first makes every clone start inactive.
			prefab.gameObject.SetActive (false);

			for (int i = 0; i < n; i++) {
				CreateObject ();
			}
		}

		/// <summary>
		/// Hands out the first available object and moves it to _inUse. It does not activate the
		/// object.
		/// </summary>
		public override BonusVisual GetObject() {
			if (_available.Count == 0) {
				CreateObject();
			}
			BonusVisual retObj = _available[0];
			_inUse.Add(retObj);
			_available.RemoveAt(0);
			return retObj;
		}
		
		protected override void CreateObject() {
			BonusVisual newMove = (BonusVisual)GameObject.Instantiate(prefab);
			newMove.transform.SetParent(parent, false);
			_available.Add(newMove);
		}

		/// <summary>
		/// Hides every child of the parent, pooled or not. It moves nothing from _inUse back to
		/// _available.
		/// </summary>
		public void DeactivateAll() {
			if (parent != null) {
				for (int i = 0; i < parent.childCount; i++) {
					parent.GetChild(i).gameObject.SetActive(false);
				}
			}
		}
	}
}
