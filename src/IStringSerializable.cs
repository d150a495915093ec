/*
 * String-based counterpart of ISerializable, in which serializing, loading, binding and finishing
 * all run synchronously.
 */
using UnityEngine;
public interface IStringSerializable
{
    string Serialize();
    void LoadSaveData(string saveData);
    void BindSaveData(string saveData);
    void AfterLoadingFinished();
}
