/*
 * Subclasses the standard Dropdown and overrides list creation and destruction, but both overrides
 * only call the base, so it behaves like Dropdown.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class UIImprovedDropdown : Dropdown
    {
        protected override GameObject CreateDropdownList(GameObject template)
        {
            return base.CreateDropdownList(template);
        }
 
        protected override void DestroyDropdownList(GameObject dropdownList)
        {
             base.DestroyDropdownList(dropdownList);
        }

    }

}
