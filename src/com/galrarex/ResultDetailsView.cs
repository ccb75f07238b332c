/*
 * Rebuilds a list of result rows from configured ResultRowData entries and a statistics set.
 * Summary views animate each row's value with a delay staggered by row index. Detail views show
 * values at once and then size the container to fit the rows.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.galrarex.Common.UI;
using Object = UnityEngine.Object;

namespace com.galrarex {
	[Serializable]
	public class ResultRowData {
		public string Name;
		public Statistic.StatisticType value;
        public Sprite leftIcon;
        public string description;
        public bool header;
		public string valueDisplayFormat = "N0";
        public bool indent = true;
        public bool useStatAsLocalizationKey = true;
    }

	public class ResultDetailsView : MonoBehaviour {
		public enum ResultsViewType {SUMMARY, DETAILS}
		public ResultsViewType viewType;
		public Transform rowContainer;
		public List<ResultRowData> data = new List<ResultRowData> ();
		public GameObject resultRowPrefab;

        public void Clear()
        {
            int children = rowContainer.childCount;
            // Children are destroyed from last to first. Object.Destroy takes effect at the end of
            // the frame.
            for (int i = children - 1; i >= 0; i--)
                Object.Destroy(rowContainer.GetChild(i).gameObject);
        }

        public void GenerateRows(StatisticsConfig stats) {
			Clear();

			for (int i = 0; i < data.Count; i++) {
				var resultRow = Instantiate<GameObject>(resultRowPrefab, rowContainer, false).GetComponent<ResultDetailRow>();
				if (viewType == ResultsViewType.SUMMARY) {
					// Row i starts after i times 0.25 seconds, so the fourth row (i = 3) waits
					// 0.75 seconds.
					resultRow.Set(data[i], stats,true,i*ResultDetailRow.animDuration);
				} else {
					resultRow.Set(data[i], stats);
				}
			}

			if (viewType == ResultsViewType.DETAILS && data.Count > 0) {
				var rt = (RectTransform)rowContainer;
				// The height is the first child's height times the row count plus one unit for
				// each gap, so 5 rows of 40 give 200 + 4 = 204.
				rt.sizeDelta = new Vector2(rt.sizeDelta.x, ((RectTransform)rowContainer.GetChild( 0 )).sizeDelta.y * data.Count + data.Count - 1f);

				var parentScroller = GetComponent<ScrollRect>();
				// If this object has a ScrollRect, the list is scrolled to the top. Otherwise the
				// parent is resized to the new height.
				if (parentScroller != null) {
					parentScroller.verticalNormalizedPosition = 1f;
				} else {
					RectTransform rtParent = (RectTransform)transform.parent;
					rtParent.sizeDelta = new Vector2(rtParent.sizeDelta.x,rt.sizeDelta.y);
				}
			}	
		}		
	}
}
