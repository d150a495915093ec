// Stand-in for TextMeshPro's TMPro.TMP_FontAsset (the package is not on this machine): a font asset,
// known by its name.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
