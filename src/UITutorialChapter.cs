/*
 * One tutorial chapter whose child objects are its pages, in hierarchy order. Init must run first
 * to collect the pages. After that, SetPage keeps exactly one page visible by hiding the old one
 * before showing the new one. Open returns the page count so that callers can keep the page index
 * in range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITutorialChapter : MonoBehaviour
{
    public TutorialChapters chapter;
    List<GameObject> pages;
    int activePage;

    /// <summary>
    /// Must run before any other method; otherwise pages is null.
    /// </summary>
    public void Init()
    {
        pages = new List<GameObject>();
        for (int i = 0; i < transform.childCount; i++)
        {
            pages.Add(transform.GetChild(i).gameObject);
        }
    }
    
    /// <summary>
    /// The returned count lets callers bound NextPage and PreviousPage, because neither clamps.
    /// </summary>
    public int Open(int page)
    {
        SetPage(page);
        gameObject.SetActive(true);
        return pages.Count;
    }

    public void Close()
    {
        pages[activePage].SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// activePage starts at 0, so the first call hides page 0 before showing the requested page. An
    /// index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetPage(int newPage)
    {
        pages[activePage].SetActive(false);
        activePage = newPage;
        pages[activePage].SetActive(true);
    }

    public int NextPage()
    {
        SetPage(activePage + 1);
        return activePage;
    }
    public int PreviousPage()
    {
        SetPage(activePage - 1);
        return activePage;
    }
}
