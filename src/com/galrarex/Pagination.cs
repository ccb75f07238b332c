/*
 * Builds one button per page from a hidden template and tracks the current page. A page change
 * reports to OnPageButtonSelectedChanged for styling and to OnPageSelected through the new
 * button's onClick. Initialize must run before any page call. Callers should assign both callbacks
 * before it, because Initialize at once selects page 0 and fires them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
    public class Pagination : MonoBehaviour
    {
        [UnityNotNull]
        public Transform container;
        [UnityNotNull]
        public Button pageButtonSource;

        public Action<int> OnPageSelected = i => { };
        public Action<Button, bool> OnPageButtonSelectedChanged = (button, selected) => { };

        public int CurrentPage { get { return currentPage; } }
        public int NumPages { get { return numPages; } }

        /// <summary>
        /// Starts at -1 so that the first SetPage(0) is not dropped by the same-page check.
        /// </summary>
        int currentPage = -1;
        int numPages;

        List<Button> pageButtons;
        Button lastSelectedPageButton;

        void Start()
        {
            // The template stays inactive; Initialize activates each clone.
            pageButtonSource.gameObject.SetActive(false);
        }

        public IEnumerable<Button> Initialize(int pages)
        {
            numPages = pages;
            pageButtons = new List<Button>();
            for (var i = 0; i < numPages; i++)
            {
                // Instantiate page button
                var buttonObject = Instantiate(pageButtonSource.gameObject, container, false);
                buttonObject.SetActive(true);
                buttonObject.name = string.Format("{0} p{1}", pageButtonSource.name, i);
                var button = buttonObject.GetComponent<Button>();
                // A per-iteration copy, because the loop variable is shared by all the click
                // closures.
                int capturedPageIndex = i;
                button.onClick.AddListener(() => OnPageSelected(capturedPageIndex));
                // Each new button starts styled as unselected.
                OnPageButtonSelectedChanged(button, false);
                pageButtons.Add(button);
            }

            // Go to first page
            SetPage(0);

            // Returns a new list holding the buttons, not the internal one.
            return pageButtons.GetRange(0, numPages);
        }

        public void NextPage()
        {
            // Wraps forward: with 3 pages, page 2 goes to (2 + 1) % 3 = 0.
            SetPage((currentPage + 1) % numPages);
        }

        public void PreviousPage()
        {
            // Wraps backward: with 3 pages, page 0 gives -1 + 3 = 2.
            var p = currentPage - 1;
            if (p < 0) { p += numPages; }
            SetPage(p);
        }

        public void SetPage(int newPage, bool doNavigate = true)
        {
            if (newPage < 0 || newPage >= numPages)
            {
                throw new ArgumentOutOfRangeException("newPage", "Page out of range");
            }
            // Re-selecting the current page fires no callbacks and no click.
            if (newPage == currentPage) { return; }

            currentPage = newPage;
            var newPageButton = pageButtons[currentPage];

            // Update selection of new page button
            if (lastSelectedPageButton != null)
            {
                OnPageButtonSelectedChanged(lastSelectedPageButton, false);
            }
            if (newPageButton != null)
            {
                OnPageButtonSelectedChanged(newPageButton, true);
            }
            lastSelectedPageButton = newPageButton;

            if (doNavigate)
            {
                // Runs the listener added in Initialize, so OnPageSelected receives the page
                // index; with doNavigate false only the button styling changes.
                newPageButton.onClick.Invoke();
            }
        }
    }
}
