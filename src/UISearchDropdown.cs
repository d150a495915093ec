/*
 * Filters a dropdown's options as the user types. The full option list is captured once at Start.
 * Each input change then replaces the dropdown's options with the entries whose text contains the
 * input, ignoring case.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UISearchDropdown : MonoBehaviour {

    [SerializeField]
    private TMP_InputField inputField;

    [SerializeField]
    private TMP_Dropdown dropdown;

    private List<TMP_Dropdown.OptionData> dropdownOptions;

    private void Start() {
        // The list read here stays the unfiltered source, because FindAll returns new lists
        // instead of shrinking this one.
        dropdownOptions = dropdown.options;
        inputField.onValueChanged.AddListener(OnValueChanged);
    }

    public void OnValueChanged(string input) {
        dropdown.options = dropdownOptions.FindAll((option) => {
            // An empty input matches every option, since IndexOf of an empty string returns 0.
            return option.text.IndexOf(input, StringComparison.OrdinalIgnoreCase) > -1;
        });
    }
}
