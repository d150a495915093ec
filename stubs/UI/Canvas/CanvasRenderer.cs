// Stand-in for Unity's UnityEngine.CanvasRenderer (Unity is not on this machine): nothing is drawn;
// it keeps the alpha that Graphic.CrossFadeAlpha fades.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        [System.NonSerialized]
        float alpha = 1f;

        public float GetAlpha() => alpha;

        public void SetAlpha(float alpha) => this.alpha = alpha;
    }
}
