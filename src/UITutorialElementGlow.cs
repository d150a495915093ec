/*
 * Marks a UI control as one step of a tutorial glow sequence. While active, the element is
 * registered with TutorialSequenceManager, can show a glow image, and reports
 * OnGlowElementActivated when its linked button, toggle, dropdown, input field or slider is used,
 * when it is clicked, or when it is destroyed. active starts from activeOnStart in Awake, and
 * ToggleActivated changes it later. Enabling and Start register an active element, while disabling
 * and destroying deregister it and hide the glow. With evaluatedInCallback set, none of these
 * handlers report anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UITutorialElementGlow : MonoBehaviour, IPointerClickHandler
{
    public GlowElementID glowID;
    public Image glowImage; //glow to glow on first select
    public Button button;
    public Toggle toggle;
    public TMP_Dropdown dropdown;
    public TMP_InputField input;
    public Slider slider;

    /// <summary>
    /// Sets which toggle value counts as activation: true requires the toggle to be turned on, and
    /// false requires it to be turned off.
    /// </summary>
    public bool invokeToggleOnTrue;

    public bool triggerOnPointerClick;
    public bool triggerOnDestroy;
    /// <summary>
    /// Read only in Awake; ToggleActivated overwrites it together with active.
    /// </summary>
    public bool activeOnStart;

    public bool evaluatedInCallback;

    /// <summary>
    /// Recreated in Awake, so only listeners added after Awake receive it. It is invoked each time
    /// the glow turns on.
    /// </summary>
    public UnityEvent onGlowToggleChanged;

    public bool active;
    /// <summary>
    /// A value of -1 means any slider change counts; otherwise only a value exactly equal to this
    /// one counts.
    /// </summary>
    public float sliderTargetValue = -1f;


    private void Awake()
    {
        this.onGlowToggleChanged = new UnityEvent();

        this.active = this.activeOnStart;

        if (this.button != null)
        {
            this.button.onClick.AddListener(this.OnButtonClick);
        }
        if (this.toggle != null)
        {
            this.toggle.onValueChanged.AddListener(this.OnToggleChanged);
        }
        if (this.dropdown != null)
        {
            this.dropdown.onValueChanged.AddListener(this.OnDropdownChanged);
        }
        if (this.input != null)
        {
            this.input.onValueChanged.AddListener(this.OnInputFieldChanged);
        }
        if (this.slider != null)
        {
            this.slider.onValueChanged.AddListener(this.OnSliderChanged);
        }
    }

    public void ToggleActivated(bool val)
    {
        this.active = val;
        this.activeOnStart = val;

        if (val)
        {
            this.Register();
        }
        else
        {
            this.Deregister();
        }
    }

    public void Register()
    {
        if (TutorialSequenceManager.instance != null)
        {
            TutorialSequenceManager.instance.RegisterGlowElement(this);
        }
    }

    public void Deregister()
    {
        // Hides the glow first, so a deregistered element never stays lit.
        this.ToggleGlow(false);

        // Like Register, this only reaches the manager while the manager instance exists.
        if (TutorialSequenceManager.instance != null)
        {
            TutorialSequenceManager.instance.DeregisterGlowElement(this);
        }
    }

    private void OnEnable()
    {
        if (this.active)
        {
            this.Register();
        }
    }

    /// <summary>
    /// On the first frame both OnEnable and Start register an active element.
    /// </summary>
    private void Start()
    {
        if (this.active)
        {
            this.Register();
        }
    }

    private void OnDisable()
    {
        this.Deregister();
    }

    private void OnDestroy()
    {
        // A triggerOnDestroy element reports activation as it is destroyed. Unlike the input
        // handlers, this path first checks that the manager still exists.
        if (this.active && this.triggerOnDestroy && !this.evaluatedInCallback && TutorialSequenceManager.instance != null)
        {
            TutorialSequenceManager.instance.OnGlowElementActivated(this);
        }

        // Removes every listener added in Awake before the final deregistration.
        if (this.button != null)
        {
            this.button.onClick.RemoveListener(this.OnButtonClick);
        }
        if (this.toggle != null)
        {
            this.toggle.onValueChanged.RemoveListener(this.OnToggleChanged);
        }
        if (this.dropdown != null)
        {
            this.dropdown.onValueChanged.RemoveListener(this.OnDropdownChanged);
        }
        if (this.input != null)
        {
            this.input.onValueChanged.RemoveListener(this.OnInputFieldChanged);
        }
        if (this.slider != null)
        {
            this.slider.onValueChanged.RemoveListener(this.OnSliderChanged);
        }

        this.Deregister();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (this.active && this.triggerOnPointerClick && !this.evaluatedInCallback)
        {
            // The input handlers call the manager without a null check, so they require it to
            // exist while the element is active.
            TutorialSequenceManager.instance.OnGlowElementActivated(this);
        }
    }

    public void OnButtonClick()
    {
        if (this.active && !this.evaluatedInCallback)
        {
            TutorialSequenceManager.instance.OnGlowElementActivated(this);
        }
    }

    public void OnToggleChanged(bool val)
    {
        // For example, with invokeToggleOnTrue false, only switching the toggle off reports.
        if (this.active && val == this.invokeToggleOnTrue && !this.evaluatedInCallback)
        {
            TutorialSequenceManager.instance.OnGlowElementActivated(this);
        }
    }

    public void OnDropdownChanged(int val)
    {
        if (this.active && !this.evaluatedInCallback)
        {
            TutorialSequenceManager.instance.OnGlowElementActivated(this);
        }
    }

    public void OnInputFieldChanged(string val)
    {
        if (this.active && !this.evaluatedInCallback)
        {
            TutorialSequenceManager.instance.OnGlowElementActivated(this);
        }
    }

    public void OnSliderChanged(float val)
    {
        if (this.active)
        {
            // With -1 every change reports. With a target of 3, a slider reports only when its
            // value equals exactly 3.
            if(sliderTargetValue == -1 || val == sliderTargetValue)
            {
                if (!this.evaluatedInCallback)
                {
                    TutorialSequenceManager.instance.OnGlowElementActivated(this);
                }

            }
        }
    }

    /// <summary>
    /// Toggle glow here
    /// </summary>
    /// <param name="val">glow trun on/off</param>
    public void ToggleGlow(bool val)
    {
        if(this.glowImage != null)
        {
            if(val)
            {
                this.onGlowToggleChanged.Invoke();
            }

            this.glowImage.gameObject.SetActive(val);

            // When the glow turns on for a toggle that is already in the required state, the
            // element reports immediately, because no change event would occur.
            if (val && !this.evaluatedInCallback && this.toggle != null)
            {
                if ((this.toggle.isOn && this.invokeToggleOnTrue) || (!this.toggle.isOn && !this.invokeToggleOnTrue))
                {
                    TutorialSequenceManager.instance.OnGlowElementActivated(this);
                }
            }
        }
    }

    /// <summary>
    /// Notify this element's glow component -> animate the glow element when triggered in tutorial drop-down UI pop in
    /// </summary>
    public void Notify()
    {
        // animate element -> enlarge it on one call
        this.glowImage.GetComponent<ElementGlowAnimator>().Notify();
    }
}
