/*
 * A record of a tree's growth level, season and fruit timers, stored as public fields for
 * serialization.
 */
using System;

namespace StructureBehavior;

[Serializable]
public class TreeBehaviorSaveData : ISerializableItem
{
	public int treeName;

	public int growthLvl;

	public float minutesGrowing;

	public uint activeSeason;

	public int fruitsGrowingTimer;

	public int fruitsFallTimer;

	public int fruitsOnGround;

	public int fruitsDegradeTimer;
}
