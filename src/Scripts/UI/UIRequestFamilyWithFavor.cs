/*
 * Drives a desk-screen dialogue where the player spends favor points. In one part the player picks
 * a profession, a profession level and a family size; RoyaltyManager prices that request and can
 * generate a custom family from it. The other part lists the royal family options that can be
 * accepted. Init must run first: it builds the profession toggles and the option list, sets
 * defaults and wires the sliders and buttons, then RefreshPrice and RefreshGeneratedFamily fill
 * the labels. The chosen profession, level and size live in private fields that each price refresh
 * reads, and the request button's state is recomputed from the pending custom family and the
 * price. Open subscribes to the favor refresh event and the late minute tick, and Close removes
 * those subscriptions.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Scripts.UI
{
    public class UIRequestFamilyWithFavor : MonoBehaviour, IUIDialogue
    {
        public UIDeskScreen deskScreen;

        [Header("Request Settings")]
        public UIRequestFamilyWithFavorToggle favorToggle;
        public RectTransform peasantProfessionContent;
        [FormerlySerializedAs("nobleProfessionContent")]
        public RectTransform artisanProfessionContent;
        public Slider professionLvlSlider;
        public TMP_Text selectedProfessionLevelLabel;
        public Slider familySizeSlider;
        public TMP_Text selectedFamilySizeLabel;
        public TMP_Text costInFavor;
        public Button requestCustomFamilyButton;
        public Button closeButton;

        [Header("Favor")]
        public TMP_Text favorPointsHeader;
        public TMP_Text favorPointRefreshTimer;
        public Transform favorPointOptionsListContent;
        public GameObject familyOptionPrefab;
        public Button requestFamilyButton;

        [Header("Family Option")]
        public GameObject familyOptionWrapper;
        public Image familyHeadPreview;
        public TMP_Text familyHeadName;
        public TMP_Text familySizeLabel;
        public TMP_Text familyProfessionLvl;
        public Image familyProfessionIcon;
        public TMP_Text familyArrivesIn;
        public UIOnHoverTooltip onHoverTooltip;

        /// <summary>
        /// Current request choices; each change goes through RefreshPrice, which turns them into
        /// selectedPrice.
        /// </summary>
        private int selectedFamilySize;
        private int selectedProfessionLvl;
        private NPCProfessionName selectedProfession;
        private int selectedPrice;
        /// <summary>
        /// Taken from RoyaltyManager's custom family option in RefreshGeneratedFamily;
        /// SetArriveInText checks it for null before showing a countdown.
        /// </summary>
        private WorldOrganization generatedFamily;
        public UnityEvent uiClosed;
        /// <summary>
        /// One entry per RoyaltyManager family option, in the same order, so a list index doubles
        /// as the option index passed to AcceptFamily.
        /// </summary>
        private List<UIKingTaxFamilyChoiceItem> familyChoices;

        

        #region IUIDialogue Interface
        public GameObject GetParentGameObject()
        {
            return gameObject;
        }

        public bool IsCached()
        {
            return deskScreen.isCached;
        }

        /// <summary>
        /// Called when the game ends; from then on neither request button can be pressed, while the
        /// sliders and toggles are left alone.
        /// </summary>
        public void OnGameOver()
        {
            // redo interactibility.
            requestFamilyButton.interactable = !GameManager.instance.IsGameOver();
            requestCustomFamilyButton.interactable = !GameManager.instance.IsGameOver();
        }

        public void InitForCache()
        {

        }
        #endregion

        public void Init()
        {
            // Only the first peasant toggle is remembered and switched on below, so Init needs the
            // peasant group to hold at least one profession or firstToggle is still null when it
            // is used.
            UIRequestFamilyWithFavorToggle firstToggle = null;
            foreach (var kvp in NPCManager.instance.peasantProfessionGroup.GetProfessionList())
            {
                // Each toggle is a clone of the template favorToggle and is activated after
                // cloning.
                var go = Instantiate(favorToggle.gameObject, peasantProfessionContent);
                go.gameObject.SetActive(true);
                var toggle = go.GetComponent<UIRequestFamilyWithFavorToggle>();
                if (firstToggle == null) { firstToggle = toggle; }
                toggle.SetProfession(kvp.Key);
            }
            foreach (var kvp in NPCManager.instance.artisanProfessionGroup.GetProfessionList())
            {
                var go = Instantiate(favorToggle.gameObject, artisanProfessionContent);
                go.gameObject.SetActive(true);
                var toggle = go.GetComponent<UIRequestFamilyWithFavorToggle>();
                toggle.SetProfession(kvp.Key);
            }
            // SetIsOnWithoutNotify marks the default choice without firing OnToggleValueChanged,
            // so selectedProfession is assigned by hand.
            firstToggle.toggle.SetIsOnWithoutNotify(true);
            selectedProfession = firstToggle.profession;

            familyChoices = new List<UIKingTaxFamilyChoiceItem>();

            // Defaults of level 3 and size 2 fall inside the slider ranges set below (1 to 10 and
            // 1 to 3); the labels are written here because SetValueWithoutNotify does not raise
            // onValueChanged.
            selectedProfessionLvl = 3;
            selectedFamilySize = 2;
            selectedFamilySizeLabel.text = selectedFamilySize.ToString();
            selectedProfessionLevelLabel.text = selectedProfessionLvl.ToString();
            familySizeSlider.minValue = 1;
            familySizeSlider.maxValue = 3;
            familySizeSlider.wholeNumbers = true;
            professionLvlSlider.minValue = 1;
            professionLvlSlider.maxValue = 10;
            professionLvlSlider.wholeNumbers = true;

            requestFamilyButton.onClick.AddListener(OnRequestCustomFamilyButtonClicked);
            requestFamilyButton.interactable = !GameManager.instance.IsGameOver();

            familySizeSlider.SetValueWithoutNotify(selectedFamilySize);
            professionLvlSlider.SetValueWithoutNotify(selectedProfessionLvl);

            familySizeSlider.onValueChanged.AddListener(OnFamilySizeSliderChanged);
            professionLvlSlider.onValueChanged.AddListener(OnProfessionLvlChanged);
            // OnMinuteTick updates the arrival countdown and is subscribed once here, apart from
            // the OnLateMinuteTick subscription that Open and Close manage.
            GameManager.instance.onLateMinuteTick.AddListener(OnMinuteTick);
            closeButton.onClick.AddListener(delegate {
                UIManager.instance.CloseUIDialogue(this);
            });

            favorPointRefreshTimer.gameObject.SetActive(true);
            favorPointOptionsListContent.gameObject.SetActive(true);


            SetFavorPointsSection();
            SetFamilyRefreshTimer();

            // RefreshPrice must run before RefreshGeneratedFamily, which reads selectedPrice when
            // deciding whether the request button can be pressed.
            RefreshPrice();
            RefreshGeneratedFamily();
        }

        /// <summary>
        /// Also registered on OnFavorFamiliesRefreshed while the dialogue is open.
        /// </summary>
        void SetFavorPointsSection()
        {
            favorPointRefreshTimer.gameObject.SetActive(true);
            favorPointOptionsListContent.gameObject.SetActive(true);

            // Items are created only on the first call; later calls reuse them and only rebind
            // data, indexing familyOptions by list position, so the option array must not shrink
            // below the item count.
            if(familyChoices.Count == 0)
            {
                for(int i = 0; i < RoyaltyManager.instance.familyOptions.Length; i++)
                {
                    GameObject item = Instantiate(familyOptionPrefab, favorPointOptionsListContent);
                    UIKingTaxFamilyChoiceItem familyChoiceItem = item.GetComponent<UIKingTaxFamilyChoiceItem>();
                    familyChoiceItem.Init(this);

                    familyChoices.Add(familyChoiceItem);
                    item.SetActive(true);
                }
            }

            for(int i = 0; i < familyChoices.Count; i++)
            {
                FamilyOption opt = RoyaltyManager.instance.familyOptions[i];
                // An option holding an organization shows that family; an empty slot shows its
                // refresh state instead.
                if(opt.worldOrganization != null)
                {
                    familyChoices[i].SetFamily(opt);
                }
                else
                {
                    familyChoices[i].SetOnRefresh(opt);
                }
            }
        }

        /// <summary>
        /// IndexOf relies on familyChoices matching the familyOptions order; the header is
        /// rewritten from favorPoints after the accept call so it shows the balance RoyaltyManager
        /// now reports.
        /// </summary>
        public void OnFamilyAccepted(UIKingTaxFamilyChoiceItem familyChoice)
        {
            int index = familyChoices.IndexOf(familyChoice);
            RoyaltyManager.instance.AcceptFamily(index);
            favorPointsHeader.text = LocalizationManager.GetUIText("UI_king_favorPoints") + " : " + RoyaltyManager.instance.favorPoints;
        }

        void OnLateMinuteTick(uint minute, uint deltaMinutes)
        {
            SetFamilyRefreshTimer();
            
        }

        void SetFamilyRefreshTimer()
        {
            // The gap between the refresh timestamp and world time is divided by 86400 and shown
            // with two decimals in the en-US format, so a gap of 43200 reads "0.50" whatever the
            // player's locale.
            float remainingTime = (RoyaltyManager.instance.nextFamilyRefreshTimestamp - GameManager.instance.GetWorldTime()) / 86400f;
            favorPointRefreshTimer.text = remainingTime.ToString("F2",
            CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_timeBeforeRefresh");
        }

        void RefreshGeneratedFamily()
        {
            generatedFamily = RoyaltyManager.instance.customFamilyOption.worldOrganization;
            if (RoyaltyManager.instance.customFamilyOption.worldOrganization != null)
            {
                // buy button should be clickable and not the other one.
                requestFamilyButton.interactable = false;

                WorldNPC head = generatedFamily.GetHeadOfOrganization();
                familyHeadPreview.sprite = head.baseNPC.GetPreviewSprite();
                familyHeadName.text = head.GetInventoryOwnerName();

                NPCProfessionName profession = generatedFamily.baseOrganization.GetAssociatedProfession();
                familyProfessionIcon.sprite = NPCManager.instance.GetProfessionIcon(profession);

                // The level shown is the highest level in the family's profession among members
                // who know it; members at levels 2 and 5 give 5, and with no such member it stays
                // 0.
                int highestLvl = 0;
                foreach(WorldNPC member in generatedFamily.GetMembers())
                {
                    if (member.GetKnownProfessions().Contains(profession))
                    {
                        int workLvl = member.professions[profession].GetProfessionLvl();
                        if(highestLvl < workLvl)
                        {
                            highestLvl = workLvl;
                        }
                    }
                }
                familyProfessionLvl.text = highestLvl.ToString();
                onHoverTooltip.SetProfessionName(profession);

                // Size is the member count of the generated family, not the size chosen on the
                // slider.
                familySizeLabel.text = generatedFamily.GetMembers().Count.ToString();
                SetArriveInText();
            }
            // The preview is visible only while a custom family exists, and while one exists the
            // request button stays off regardless of price.
            familyOptionWrapper.gameObject.SetActive(RoyaltyManager.instance.customFamilyOption.worldOrganization != null);
            requestFamilyButton.interactable = RoyaltyManager.instance.customFamilyOption.worldOrganization == null && !(selectedPrice > RoyaltyManager.instance.favorPoints);

        }

        public void RefreshPrice()
        {
            // With a price of 12 and 10 favor points the text ends in "12 / 10", the button is
            // disabled and the cost turns dark red; a price equal to the points still enables it.
            selectedPrice = RoyaltyManager.instance.CalculateCustomFamilyFavorPointPrice(selectedProfession, selectedProfessionLvl, selectedFamilySize);
            int favorPoints = RoyaltyManager.instance.favorPoints;
            favorPointsHeader.text = LocalizationManager.GetUIText("UI_king_favorPoints") + " : " + favorPoints;
            requestFamilyButton.interactable = RoyaltyManager.instance.customFamilyOption.worldOrganization == null && !(selectedPrice > favorPoints);

            costInFavor.text = LocalizationManager.GetUIText("UI_CostInFavor") + " " + selectedPrice + " / " + favorPoints;

            if (selectedPrice > favorPoints)
                costInFavor.color = new Color(0.25f, 0f, 0f, 1f);
            else
                costInFavor.color = new Color(0.1f, 0.1f, 0.1f, 1f);

        }

        public void ProfessionSelected(NPCProfessionName profession)
        {
            selectedProfession = profession;
            RefreshPrice();
        }

        public void OnFamilySizeSliderChanged(float val)
        {
            // The slider uses whole numbers, so the cast only drops a zero fraction.
            selectedFamilySize = (int)val;
            selectedFamilySizeLabel.text = selectedFamilySize.ToString();

            RefreshPrice();
        }

        public void OnProfessionLvlChanged(float val)
        {
            selectedProfessionLvl = (int)val;
            selectedProfessionLevelLabel.text = selectedProfessionLvl.ToString();
            RefreshPrice();
        }

        /// <summary>
        /// The price is refreshed before RefreshGeneratedFamily because that method uses
        /// selectedPrice to set the button.
        /// </summary>
        public void OnRequestCustomFamilyButtonClicked()
        {
            RoyaltyManager.instance.GenerateCustomFamily(selectedProfession, selectedProfessionLvl, selectedFamilySize);
            RefreshPrice();
            RefreshGeneratedFamily();
        }

        /// <summary>
        /// uiClosed is replaced on every Open, so listeners added to it before Open are dropped;
        /// the two subscriptions made here are removed again in Close.
        /// </summary>
        public void Open()
        {
            deskScreen.Render();
            RoyaltyManager.instance.OnFavorFamiliesRefreshed.AddListener(SetFavorPointsSection);
            GameManager.instance.onLateMinuteTick.AddListener(OnLateMinuteTick);
            uiClosed = new UnityEvent();
        }
        /// <summary>
        /// Always returns true, so this dialogue never refuses to close.
        /// </summary>
        public bool Close(bool forceClose)
        {
            deskScreen.SetAnimationState(UIDeskScreenAnimationState.Closed);
            RoyaltyManager.instance.OnFavorFamiliesRefreshed.RemoveListener(SetFavorPointsSection);
            GameManager.instance.onLateMinuteTick.RemoveListener(OnLateMinuteTick);
            uiClosed.Invoke();
            return true;
        }

        /// <summary>
        /// Shows the countdown only while the custom family is waiting to spawn, and blanks it
        /// during game over.
        /// </summary>
        void SetArriveInText()
        {
            if(generatedFamily != null)
            {
                FamilyOption generatedOption = RoyaltyManager.instance.customFamilyOption;
                if (generatedOption.isWaitingForSpawn)
                {
                    if (GameManager.instance.IsGameOver())
                    {
                        familyArrivesIn.text = "";
                    }
                    else
                    {
                        // Time left is clamped at 0 and divided by 86400, so 129600 remaining
                        // reads "1.50" and an overdue spawn reads "0.00".
                        int timeLeft = Mathf.Max(0, (int)(generatedOption.spawnTimestamp - GameManager.instance.GetWorldTime()));
                        float remainingTime = timeLeft / 86400f;
                        familyArrivesIn.text = remainingTime.ToString("F2",
                        CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("UI_king_arrivingIn");
                        // At zero the generated family section is rebuilt so it reflects
                        // RoyaltyManager's current custom option.
                        if (timeLeft <= 0)
                        {
                            RefreshGeneratedFamily();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed to onLateMinuteTick in Init.
        /// </summary>
        void OnMinuteTick(uint minute, uint deltaMinute)
        {
            SetArriveInText();
        }

        public UIDialogueName GetName()
        {
            return UIDialogueName.RequestFamilyWithFavor;
        }
    }
}
