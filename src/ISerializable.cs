/*
 * Save and load contract in which loading, binding and after-loading steps return IEnumerator, so
 * they can run as coroutines.
 */
using System.Collections;

public interface ISerializable
{
    ISerializableItem Serialize();
    IEnumerator LoadSaveData(ISerializableItem saveData);
    IEnumerator BindSaveData(ISerializableItem saveData);
    IEnumerator AfterLoadingFinished();

}
