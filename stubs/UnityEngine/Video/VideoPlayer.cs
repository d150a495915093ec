// Stand-in for Unity's UnityEngine.Video.VideoPlayer and VideoClip (Unity is not on this machine):
// nothing is decoded or shown; the player keeps its clip and its target texture.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        VideoClip() { }
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }

        public RenderTexture targetTexture { get; set; }
    }
}
