/*
 * A one-shot floating label that shows either a resource change (icon, up or down arrow and
 * amount) or a colored text message, then rises and fades until it destroys its own GameObject. In
 * screen space it is placed by anchored position, and in world space by world position, where it
 * is also scaled down and given the UI camera. Fading starts only after SetItem or SetMessage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum UISpendingLabelMessageType {Error, Warning, Confirm }

public class UISpendingLabel : MonoBehaviour
{
    public TMP_Text uiLabel;
    public Image icon;
    public RectTransform parent;
    public float time;
    public float distance;
    public Canvas canvas;

    public bool screenSpace;

    public Sprite directionUp;
    public Sprite directionDown;
    public Sprite errorSprite;
    public Sprite warningSprite;
    public Image iconImage;
    public LayoutElement iconImageLayout;

    private bool animating;
    private float rate;
    private float maxTime;
    private Vector2 originalPos;

    public void SetItem(Sprite icon, int amount, Vector3 position, bool added)
    {
        if (screenSpace)
        {
            parent.anchoredPosition = position;
        }
        else parent.position = position;

        originalPos = position;

        if (added)
        {
            iconImage.sprite = directionUp;
            // The layout takes the arrow sprite's own pixel size.
            iconImageLayout.preferredWidth = directionUp.textureRect.size.x;
            iconImageLayout.preferredHeight = directionUp.textureRect.size.y;
        }
        else
        {
            iconImage.sprite = directionDown;
            iconImageLayout.preferredWidth = directionDown.textureRect.size.x;
            iconImageLayout.preferredHeight = directionDown.textureRect.size.y;
        }

        uiLabel.text = amount.ToString();
        this.icon.sprite = icon;

        gameObject.SetActive(true);

        animating = true;
    }

    public void SetMessage(string text, Vector3 position, UISpendingLabelMessageType messageType)
    {
        parent.position = position;
        originalPos = position;

        // Clearing the resource icon's sprite also stops Update from fading it.
        icon.sprite = null;
        if (messageType == UISpendingLabelMessageType.Error)
        {
            iconImage.sprite = errorSprite;
        }
        else if(messageType == UISpendingLabelMessageType.Warning)
        {
            iconImage.sprite = warningSprite;
        }
        // The layout is sized from the error sprite for every message type.
        iconImageLayout.preferredWidth = errorSprite.textureRect.size.x;
        iconImageLayout.preferredHeight = errorSprite.textureRect.size.y;

        icon.gameObject.SetActive(false);
        uiLabel.text = text;

        if (messageType == UISpendingLabelMessageType.Confirm)
        {
            uiLabel.color = new Color(0f, 0.85f, 0f);
        }
        else uiLabel.color = new Color(0.85f, 0f, 0f);

        gameObject.SetActive(true);

        animating = true;
    }

    void Awake()
    {
        if(!screenSpace) parent.localScale = new Vector3(0.03f, 0.03f, 0.03f);
    }

    void Start()
    {
        // Start runs before the first Update after activation, so the fade rate begins at 0.
        rate = 0f;
        maxTime = 20f;
        if(!screenSpace) canvas.worldCamera = CameraManager.instance.UICamera;
    }

    void Update()
    {
        if (animating)
        {
            // The fade speeds up: rate grows by 1/20 per second and alpha drops by rate per
            // second. A label starting at alpha 1 is gone after about √40 ≈ 6.3 s, having risen
            // about 0.32 × distance.
            rate += Time.deltaTime / maxTime;

            float a = uiLabel.color.a - rate * Time.deltaTime;

            if (a <= 0f)
            {
                Destroy(gameObject);
            }
            else
            {
                if (icon.sprite != null)
                {
                    Color iconC = new Color(icon.color.r, icon.color.g, icon.color.b, a);
                    icon.color = iconC;
                    iconImage.color = iconC;
                }

                Color c = new Color(uiLabel.color.r, uiLabel.color.g, uiLabel.color.b, a);
                uiLabel.color = c;

                if (screenSpace)
                {
                    parent.anchoredPosition = new Vector3(originalPos.x, originalPos.y + distance * rate, 0f);
                }
                else
                {
                    parent.position = new Vector3(originalPos.x, originalPos.y + distance * rate, parent.position.z);
                }
            }
        }
    }

    /// <summary>
    /// Any deactivation, including a parent being hidden, destroys the label instead of pausing it.
    /// </summary>
    private void OnDisable()
    {
        Destroy(gameObject);
    }
}
