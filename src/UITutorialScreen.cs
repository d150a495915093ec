/*
 * Runs the tutorial book screen: chapter side tabs on the left, paged chapter content, and
 * keyboard or button navigation. InitForCache gathers the chapter buttons from the children into a
 * lookup and an ordered list, hides the screen and waits for the book to finish opening. Open
 * hooks the UI navigation actions and renders the book, and Init or SetChapterByName switches
 * chapters and gets the page count. Update slides the tabs: the active tab moves to x 0 and the
 * others to sideTabAnimatedDistance. On close all tabs retract to their own width before the book
 * is told to close. Close unhooks the actions and reports the chapter and page in tutorialClosed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Carries the chapter and the page that were open when the screen closed.
/// </summary>
public class TutorialClosedEvent : UnityEvent<TutorialChapters, int>
{
}

public class UITutorialScreen : MonoBehaviour, IUIDialogue
{
    [SerializeField] public Transform chapterButtonsParent;
    [SerializeField] public UIBookDialogue UIBookScreenScript;
    [SerializeField] public Button prevSlideButton;
    [SerializeField] public Button nextSlideButton;
    [SerializeField] public Button closeUIButton;
    [SerializeField] public TutorialClosedEvent tutorialClosed;
    /// <summary>
    /// Tabs start at x 110 and slide left; the active tab stops at 0 and the others stop at 10.
    /// </summary>
    private float sideTabDefaultX = 110;
    private float sideTabAnimatedDistance = 10;
    private TutorialChapters activeChapterName;
    private int activeChapterIndex;
    private int activePage;
    private int maxPages;
    private UITutorialScreenSideTabAnimation animation;
    private MainInputActions inputActions;
    /// <summary>
    /// Keyed by chapter for lookup, while chapterOrderedList keeps the child order used for index
    /// navigation.
    /// </summary>
    private System.Collections.Generic.Dictionary<TutorialChapters, UITutorialChapterButton> chapters;
    private System.Collections.Generic.List<TutorialChapters> chapterOrderedList; 
    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return UIBookScreenScript.isCached;
    }

    public void InitForCache()
    {
        chapterOrderedList = new System.Collections.Generic.List<TutorialChapters>();
        tutorialClosed = new TutorialClosedEvent();
        chapters = new System.Collections.Generic.Dictionary<TutorialChapters, UITutorialChapterButton>();
        // Children without a UITutorialChapterButton are skipped. A repeated chapterName makes
        // Dictionary.Add throw.
        for (var i = 0; i < chapterButtonsParent.childCount; i++)
        {
            var button = chapterButtonsParent.GetChild(i).GetComponent<UITutorialChapterButton>();
            if (button != null)
            {
                button.itemRectTransform.localPosition = new Vector3(sideTabDefaultX, 0, 0);
                chapters.Add(button.chapterName, button);
                chapterOrderedList.Add(button.chapterName);
                button.chapterScript.Init();
            }
        }

        // Cached so that Open and Close add and remove handlers on the same instance.
        inputActions = PlayerManager.instance.GetMainInputActions();
        
        gameObject.SetActive(false);
        
        // The tabs start sliding only after the book has finished opening.
        UIBookScreenScript.onDialogueOpen.AddListener(BookOpenedAction);
    }

    private void Start()
    {
        prevSlideButton.onClick.AddListener(PreviousPage);
        nextSlideButton.onClick.AddListener(NextPage);
        
        closeUIButton.onClick.AddListener(() =>
        {
            UIManager.instance.CloseUIDialogue(this);
        });

    }

    private void Update()
    {
        if (animation != UITutorialScreenSideTabAnimation.None)
        {
            bool animating = false;
            foreach (var chapter in chapters)
            {
                var stillAnimating = false;
                if (animation == UITutorialScreenSideTabAnimation.Opening)
                {
                    if (chapter.Value.chapterName == activeChapterName)
                    {
                        // At speed 32 each step is deltaTime × 10 × 32, about 320 units per
                        // second, so a tab reaches 0 from 110 in about 0.34 s.
                        stillAnimating = AnimateSideTabOpen(chapter.Value.itemRectTransform, 32, 0);
                    }
                    else
                    {
                        stillAnimating = AnimateSideTabOpen(chapter.Value.itemRectTransform, 32, sideTabAnimatedDistance);
                    }
                }
                else if (animation == UITutorialScreenSideTabAnimation.Closing)
                {
                    // On closing, each tab slides right until its x equals its own width.
                    stillAnimating = AnimateSideTabClose(chapter.Value.itemRectTransform, 32, chapter.Value.itemRectTransform.sizeDelta.x);
                }
                else
                {
                    // Any other non-None state moves at speed 8: the active tab goes to 0 and the
                    // others to 10.
                    if (chapter.Value.chapterName == activeChapterName)
                    {
                        stillAnimating = AnimateSideTabOpen(chapter.Value.itemRectTransform, 8, 0);
                    }
                    else
                    {
                        stillAnimating = AnimateSideTabClose(chapter.Value.itemRectTransform, 8, sideTabAnimatedDistance);
                    }
                }

                if (stillAnimating)
                {
                    animating = true;
                }
            }

            // Finishes only when every tab has reached its limit. After Closing, the book close
            // starts at that point, so the tabs retract before the book.
            if (!animating)
            {
                if (animation == UITutorialScreenSideTabAnimation.Closing)
                {
                    UIBookScreenScript.SetAnimationState(UIBookAnimationState.Closed);
                }

                animation = UITutorialScreenSideTabAnimation.None;
            }
        }
    }

    public void OnUIRightActionPerformed(InputAction.CallbackContext context)
    {
        // Bounds checks keep keyboard paging inside the chapter; the buttons need none because
        // UpdateSliders hides them at the ends.
        if (activePage < maxPages - 1)
        {
            NextPage();
        }   
    }
    
    public void OnUILeftActionPerformed(InputAction.CallbackContext context)
    {
        if (activePage > 0)
        {
            PreviousPage();
        }   
    }

    public void OnUIDownActionPerformed(InputAction.CallbackContext context)
    {
        if (activeChapterIndex < chapters.Count - 1)
        {
            // Moving to the next chapter in child order always opens it at page 0.
            SetChapterByIndex(activeChapterIndex + 1, 0);
        }   
    }

    public void OnUIUpActionPerformed(InputAction.CallbackContext context)
    {
        if (activeChapterIndex > 0)
        {
            SetChapterByIndex(activeChapterIndex - 1, 0);
        }   
    }

    void SetChapterByIndex(int chapterIndex, int page)
    {
        SetChapterByName(chapterOrderedList[chapterIndex], page, true);
    }
    
    public void SetChapterByName(TutorialChapters chapter, int page, bool playSound = true)
    {
        // Selecting the chapter that is already active does nothing, including any change of page.
        if (activeChapterName != chapter)
        {
            // A chapter with no button leaves the index unchanged, and the dictionary lookup below
            // then throws KeyNotFoundException.
            for (var i = 0; i < chapterOrderedList.Count; i++)
            {
                if (chapterOrderedList[i] == chapter)
                {
                    activeChapterIndex = i;
                }
            }
            if (playSound)
            {
                SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_PageFlip);                
            }

            animation = UITutorialScreenSideTabAnimation.Opening;
            // Undefined means no chapter has been opened yet, so there is nothing to close.
            if (activeChapterName != TutorialChapters.Undefined)
            {
                chapters[activeChapterName].chapterScript.Close();
            }

            activeChapterName = chapter;
            activePage = page;
            // The chapter's Open returns its page count, which bounds paging and drives
            // UpdateSliders.
            maxPages = chapters[activeChapterName].chapterScript.Open(page);
            UpdateSliders();
        }
    }

    public void PreviousPage()
    {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_PageFlip);
        // The chapter script owns the paging and returns the new page index.
        activePage = chapters[activeChapterName].chapterScript.PreviousPage();
        UpdateSliders();
    }

    public void NextPage()
    {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_PageFlip);
        activePage = chapters[activeChapterName].chapterScript.NextPage();
        UpdateSliders();
    }

    public void UpdateSliders()
    {
        // With 3 pages, page 0 hides Previous and page 2 hides Next; a single page hides both.
        if (activePage == 0)
        {
            prevSlideButton.gameObject.SetActive(false);
        }
        else
        {
            prevSlideButton.gameObject.SetActive(true);
        }

        if (activePage == maxPages - 1)
        {
            nextSlideButton.gameObject.SetActive(false);
        }
        else
        {
            nextSlideButton.gameObject.SetActive(true);
        }
    }

    public void BookOpenedAction()
    {
        animation = UITutorialScreenSideTabAnimation.Opening;
    }

    public void Init(TutorialChapters chapter, int page)
    {
        SetChapterByName(chapter, page);
    }

    public void Open()
    {
        // These handlers are removed again in Close.
        inputActions.UI.Right.performed += OnUIRightActionPerformed;
        inputActions.UI.Left.performed += OnUILeftActionPerformed;
        inputActions.UI.Down.performed += OnUIDownActionPerformed;
        inputActions.UI.Up.performed += OnUIUpActionPerformed;
        
        PlayerManager.instance.ToggleGlobalMap(false);
        UIBookScreenScript.Render();
    }

    public bool Close(bool forceClose)
    {
        inputActions.UI.Right.performed -= OnUIRightActionPerformed;
        inputActions.UI.Left.performed -= OnUILeftActionPerformed;
        inputActions.UI.Down.performed -= OnUIDownActionPerformed;
        inputActions.UI.Up.performed -= OnUIUpActionPerformed;
        
        PlayerManager.instance.ToggleGlobalMap(true);

        // The tabs retract first, and Update then closes the book. A book still mid-animation is
        // switched to closing at once.
        animation = UITutorialScreenSideTabAnimation.Closing;
        if (UIBookScreenScript.IsAnimating())
        {
            UIBookScreenScript.SetAnimationState(UIBookAnimationState.Closed);
        }
        
        tutorialClosed.Invoke(chapters[activeChapterName].chapterName, activePage);
        
        // Always reports success, whatever forceClose is.
        return true;
    }

    private bool AnimateSideTabOpen(RectTransform item, float speed, float limit)
    {
        // Exact equality works because every step clamps onto the limit, so a finished tab returns
        // false.
        if (item.localPosition.x == limit) return false;
        var stepDistance = UnityEngine.Time.deltaTime * sideTabAnimatedDistance * speed;
        // Moves the tab left by one step and never past the limit.
        float newX = item.localPosition.x - stepDistance;
        if (newX < limit)
        {
            newX = limit;
        }
        item.localPosition = new Vector3(newX, 0, 0);
        return true;
    }

    private bool AnimateSideTabClose(RectTransform item, float speed, float limit)
    {
        if (item.localPosition.x == limit) return false;
        var stepDistance = UnityEngine.Time.deltaTime * sideTabAnimatedDistance * speed;
        // Moves the tab right by one step and never past the limit.
        float newX = item.localPosition.x + stepDistance;
        if (newX > limit)
        {
            newX = limit;
        }
        item.localPosition = new Vector3(newX, 0, 0);
        return true;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.TutorialScreen;
    }

    public void OnDestroy()
    {
    }
}
