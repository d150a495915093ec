/*
 * Serializable container for building state: one object database per element kind, from zones to
 * roofs, plus the roof visibility state kept as an integer.
 */
using System;

[Serializable]
public class BuildManagerSaveData : ISerializableItem
{
    public ObjectDBSaveData<ZoneSaveData> zoneDB; // 区域数据库
    public ObjectDBSaveData<StructureSaveData> structureDB; // 结构数据库
    public ObjectDBSaveData<DecorationSaveData> decorationDB; // 装饰数据库
    public ObjectDBSaveData<FloorSaveData> floorDB; // 地板数据库
    public ObjectDBSaveData<WallSaveData> wallDB; // 墙数据库
    public ObjectDBSaveData<RoofSaveData> roofDB; // 屋顶数据库
    public int roofVisibilityStateID; // 屋顶可见状态ID
}
