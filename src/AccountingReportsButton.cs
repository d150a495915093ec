/*
 * Opens the accounting report dialogue on its Finances tab each time the assigned button is
 * clicked, building a new dialogue instance every time.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountingReportsButton : MonoBehaviour {

    public Button button;

    private void Awake() {
        button.onClick.AddListener(OnClickAction);
    }

    public void OnClickAction() {
        UIAccountingReport uiAccountingReport = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        uiAccountingReport.Init(AccountingReportTabName.Finances, null, null);
        uiAccountingReport.Open();
    }
}
