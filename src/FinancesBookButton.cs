/*
 * Opens a new finances book dialogue on the Donate tab when the button is clicked; Init picks the
 * tab before Open shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

public class FinancesBookButton : MonoBehaviour
{
    [SerializeField]
    private Button financesBookButton;

    private void Awake()
    {
        financesBookButton.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        UIFinancesBook newFinancesBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FinancesBook) as UIFinancesBook;
        newFinancesBook.Init(FinancesTabName.Donate);
        newFinancesBook.Open();
    }
}
