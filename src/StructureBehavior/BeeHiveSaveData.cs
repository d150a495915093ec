/*
 * Serializable record holding a bee hive's saved visibility, timers and fill amount.
 */
using System;

namespace StructureBehavior
{
	[Serializable()]
	public class BeeHiveSaveData : ISerializableItem
	{
		public bool beesVisible;
		public int minutesUntilBees;
		public float filledAmount;
		public float minutesDozedLeft;
	}
}
