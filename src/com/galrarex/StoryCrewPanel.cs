/*
 * Shows or hides one image per character id, depending on whether that character is in the crew.
 */
using System;
using System.Linq;
using UnityEngine;
using EnumArray;

namespace com.galrarex
{
	public class StoryCrewPanel : StoryPanel
	{
		public Sprite bg;
		public Sprite frame;
		[EnumIndexedArray(typeof(CharacterId))]
		public GameObject[] characterImages;
		[Tooltip("Inverts the panel to show everyone BUT the people in your crew - those characters you haven't met yet")]
		public bool showNotInCrew;

		[Tooltip("Show up to max characters in panel")]
		public int maxCharactersShown = 8;

		/// <summary>
		/// characterImages is indexed by the numeric CharacterId value. The cap applies only when
		/// showing the crew: with maxCharactersShown 8 and ten crew members, the two with the
		/// highest ids stay hidden. Inverted mode shows every non-member.
		/// </summary>
		public void Bind(CharacterId[] crewIds)
		{
			var ids = crewIds.Cast<int>().ToArray();

			int numCharacters = 0;
			for (int i = 0; i < characterImages.Length; i++)
			{
				var characterImage = characterImages[i];
				bool inCrew = ids.Contains((int)i);
				bool showInPanel = showNotInCrew ? !inCrew : inCrew;
				if (showInPanel && !showNotInCrew)
				{
					numCharacters++;
					if (numCharacters > maxCharactersShown)
					{
						showInPanel = false;
					}
				}
				characterImage.SetActive(showInPanel);
			}
		}
	}
}
