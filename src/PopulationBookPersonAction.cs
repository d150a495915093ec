/*
 * Actions on a person from the population book: marriage, clergy, servitude, military, prison,
 * assassination, sending home, and promotion to or removal from an important role.
 */
using UnityEngine;

public enum PopulationBookPersonAction
{
    ProposeMarriage,
    SendToClergy,
    ForceToServant,
    EnlistToMilitary,
    SendToPrison,
    Assasinate,
    CancelAssasination,
    SendBackToFamily,
    RemoveImportantRole,
    PromoteToGeneral,
    PromoteToExecutioner,
    PromoteToIntelligenceOfficer,
    PromoteToMasterOfCoin,
    PromoteToMasterOfAffairs,
    PromoteToMasterOfLaw,
    PromoteToMarshal,
    PromoteToMinister,
    PromoteToBishop,
    
}
