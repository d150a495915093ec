/*
 * Renders a VideoPlayer into a screen-sized RenderTexture shown through an Image's material, and
 * recreates the texture whenever UIManager reports a display or screen change. The listener is
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UIVideoPlayer : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public Image videoImage;
    private RenderTexture videoRenderTexture;

    void Awake()
    {
        UIManager.instance.onDisplayOrScreenUpdated.AddListener(OnDisplayOrScreenUpdated);
        CreateRenderTexture();
    }

    private void OnDestroy()
    {
        UIManager.instance.onDisplayOrScreenUpdated.RemoveListener(OnDisplayOrScreenUpdated);
    }

    private void OnDisplayOrScreenUpdated()
    {
        CreateRenderTexture();
    }

    private void CreateRenderTexture()
    {
        // The old texture is released before a new one replaces it on both the player and the
        // material.
        if (videoRenderTexture != null)
        {
            videoRenderTexture.Release();
            videoRenderTexture = null;
        }

        int width = Screen.width;
        int height = Screen.height;

        videoRenderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.Default);
        videoPlayer.targetTexture = videoRenderTexture;
        videoImage.material.mainTexture = videoRenderTexture;
    }

    private void OnValidate()
    {
        // Clears any clip set in the inspector whenever Unity validates this component in the
        // editor.
        videoPlayer.clip = null;
    }
}
