/*
 * Exposes the base NPC's equipment dictionary and a dirty flag that callers raise to signal
 * changed equipment data. Nothing here clears the flag.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using System.Collections.Generic;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	public System.Collections.Generic.Dictionary<EquipmentSlot, Equipment> equipments
	{
		get
		{
			return baseNPC.equipments;
		}
	}

	public void MarkEquipmentDataDirty()
	{
		isEquipmentDataDirty = true;
	}

	public bool IsEquipmentDataDirty()
	{
		return isEquipmentDataDirty;
	}

}
