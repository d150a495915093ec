/*
 * Drives the main game camera and its world-UI twin each frame. Keyboard and screen-edge input
 * move the camera, scroll input sets a zoom target that SmoothDamp eases toward, and the position
 * is clamped so the view may overhang the map by a third of its half extent. While PanToPosition's
 * coroutine handle is set, the coroutine owns the position and Update stops writing it. The same
 * component also runs a depth-of-field focus animation, saves and loads position, zoom and map
 * size, and renders full-map screenshots through a separate camera.
 */
using Debuffs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[System.Serializable]
public class CameraManagerSaveData : ISerializableItem
{
    public Vector3 cameraPosition;
    /// <summary>
    /// Serialize stores the zoom target here rather than the size currently shown, so a save taken
    /// mid-zoom restores the final zoom level.
    /// </summary>
    public float orthographicSize;
    /// <summary>
    /// The map size is kept so the movement clamps work after LoadSaveData without asking the world
    /// for its size again.
    /// </summary>
    public float mapWidth;
    public float mapHeight;
}

public class CameraManager : MonoBehaviour, ISerializable
{
    public static CameraManager instance;

    /// <summary>
    /// Range of the normalized speed slider as multiples of baseSpeed: 0 maps to 0.5 × 15 = 7.5
    /// units per second and 1 maps to 3 × 15 = 45.
    /// </summary>
    float minBound = 0.5f;
    float maxBound = 3f;

    float baseSpeed = 15f;
    /// <summary>
    /// Pan speed in world units per second for keyboard and screen-edge movement; only the two
    /// speed setters write it.
    /// </summary>
    float speed;
    public float zoomSpeed;

    public Camera baseCamera;
    public Camera worldUICamera;
    public Camera UICamera;

    public Camera ScreenshotCamera;

    /// <summary>
    /// Half extents of the view in world units, refreshed at the top of Update; PanRoutine reads
    /// the same values for its clamps.
    /// </summary>
    float halfCamHeight;
    float halfCamWidth;

    float mapWidth;
    float mapHeight;

    public float smoothTime = 0.35f;
    /// <summary>
    /// Carried SmoothDamp state for the zoom, kept between frames so retargeting mid-zoom stays
    /// smooth.
    /// </summary>
    float velocity;
    float targetOrtho;

    [Header("Postprocessing")]
    public Volume volume;
    /// <summary>
    /// Starts true so the first frames drive the focus distance to the end that matches
    /// postprocessingOn, which starts false.
    /// </summary>
    bool animatePostprocessing = true;
    bool postprocessingOn;

    [Header("PanToPositionSettings")]
    public float panSmothTime = 10.0f;
    public float maxSpeed = 5f;
    Vector2 panVelocity;

    public ScreenshotFormat screenshotFormat = ScreenshotFormat.PNG;
    public bool storeScreenshotsOnSteam;

    //Input variables
    private InputAction zoomAction;
    private InputAction moveCameraAction;
    private InputAction brushModeAction;
    private InputAction moveCameraBoostAction;
    private InputAction moveCameraSlowAction;
    private InputAction mousePositionAction;
    private Coroutine panRoutine;
    /// <summary>
    /// Set when movement is re-enabled so the next Update ignores keyboard and edge input for one
    /// frame.
    /// </summary>
    private bool skipMouseFrame;

    void Awake()
    {
        // The newest CameraManager wins: any older registered instance has its component destroyed
        // and the reference moves to this one.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(instance);
            instance = this;
        }

        baseCamera = Camera.main;
        // Swaps in a runtime copy of the profile, so the focus animation and the screenshot
        // toggling change the copy rather than the assigned profile asset.
        volume.profile = Instantiate(volume.profile);
        animatePostprocessing = true;

        // Integer division of the screen height by 32, e.g. 1080 gives 33 units of half height,
        // about 16 pixels per unit.
        UICamera.orthographicSize = Screen.height / 32;
    }

    void Start()
    {
    }

    public ISerializableItem Serialize()
    {
        return new CameraManagerSaveData
        {
            cameraPosition = baseCamera.transform.position,
            orthographicSize = this.targetOrtho,
            mapHeight = this.mapHeight,
            mapWidth = this.mapWidth
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        CameraManagerSaveData cameraManagerSaveData = (CameraManagerSaveData)saveData;

        baseCamera.transform.position = cameraManagerSaveData.cameraPosition;
        // Both the shown size and the target are set, so the zoom does not ease after loading.
        baseCamera.orthographicSize = cameraManagerSaveData.orthographicSize;

        this.targetOrtho = cameraManagerSaveData.orthographicSize;

        this.mapWidth = cameraManagerSaveData.mapWidth;
        this.mapHeight = cameraManagerSaveData.mapHeight;

        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield return 0;
    }

    public void InitNewGameData()
    {
        Vector2Int mapSize = WorldManager.instance.GetWorldSize();

        mapWidth = mapSize.x;
        mapHeight = mapSize.y;

        baseCamera.transform.position = new Vector3(mapSize.x / 2f, mapSize.y / 2f, -10);
        // 32 pixels per unit: a 1080-pixel-tall screen gives a half height of 540 / 32 = 16.875
        // units, with the camera centered on the map at z = -10.
        targetOrtho = Screen.height * 0.5f / 32f;
        this.baseCamera.orthographicSize = targetOrtho;
    }

    /// <summary>
    /// Update skips all input while mousePositionAction is null, so nothing moves or zooms until
    /// this has run.
    /// </summary>
    public void BindInputActions(MainInputActions mainInputActions)
    {
        this.zoomAction = mainInputActions.Global.Zoom;
        this.moveCameraAction = mainInputActions.Global.MoveCamera;
        this.moveCameraBoostAction = mainInputActions.Global.MoveCameraBoost;
        this.moveCameraSlowAction = mainInputActions.Global.MoveCameraSlow;
        this.mousePositionAction = mainInputActions.Global.MousePosition;
        this.brushModeAction = mainInputActions.Building.BrushMode;
    }

    public void TogglePostProcessing(bool val)
    {
        // Only a real change restarts the focus animation.
        if (this.postprocessingOn != val)
        {
            this.postprocessingOn = val;
            animatePostprocessing = true;
        }
    }

    /// <summary>
    /// Affects only the zoom and move actions; the boost, slow, mouse-position and brush actions
    /// keep their state.
    /// </summary>
    public void ToggleMovement(bool val)
    {
        if (val)
        {
            this.zoomAction.Enable();
            this.moveCameraAction.Enable();
            this.skipMouseFrame = true;
        }
        else
        {
            this.zoomAction.Disable();
            this.moveCameraAction.Disable();
        }
    }

    public void SetCameraSpeedAbsolute(float val)
    {
        this.speed = val;
    }

    public void SetCameraSpeedNormalized(float val)
    {
        // For val 0.5 this gives (0.5 + 2.5 × 0.5) × 15 = 26.25. GetCameraSpeedNormalized inverts
        // it: 26.25 / 15 = 1.75, then (1.75 − 0.5) / 2.5 = 0.5. An absolute speed outside 7.5..45
        // maps outside 0..1.
        speed = (minBound + (maxBound - minBound) * val) * baseSpeed;
    }

    public float GetCameraSpeedNormalized()
    {
        return ((speed / baseSpeed) - minBound) / (maxBound - minBound);
    }

    private void Update()
    {
        // Order per frame: input adjusts newX, newY and targetOrtho, the zoom eases, the position
        // is clamped, it is written unless a pan runs, and the focus animation steps. Nothing of
        // this happens while loading.
        if (LoadingManager.instance.IsLoading()) { return; }

        float newX = this.baseCamera.transform.position.x;
        float newY = this.baseCamera.transform.position.y;

        // Read before the zoom eases below, so this frame's clamps use last frame's view size.
        halfCamHeight = this.baseCamera.orthographicSize;
        halfCamWidth = this.baseCamera.aspect * halfCamHeight;

        if (this.mousePositionAction != null)
        {
            Vector2 mousePosition = mousePositionAction.ReadValue<Vector2>();

            // Edge scrolling sits inside this check too, so disabling movement or the skip frame
            // stops both kinds of movement.
            if (this.moveCameraAction != null && this.moveCameraAction.enabled && !skipMouseFrame)
            {
                float x = this.moveCameraAction.ReadValue<Vector2>().x;
                float y = this.moveCameraAction.ReadValue<Vector2>().y;
                Vector3 dir = new Vector3(0, 0, 0);

                // The keyboard direction is normalized so diagonals are no faster than straight
                // moves; boost doubles and slow halves the speed, and boost wins if both are held.
                if (x != 0 || y != 0)
                {
                    if (this.moveCameraBoostAction.phase == InputActionPhase.Performed)
                    {
                        dir = new Vector3(x, y, 0f).normalized * Time.deltaTime * speed * 2f;
                    }
                    else if (this.moveCameraSlowAction.phase == InputActionPhase.Performed)
                    {
                        dir = new Vector3(x, y, 0f).normalized * Time.deltaTime * speed * 0.5f;
                    }
                    else
                    {
                        dir = new Vector3(x, y, 0f).normalized * Time.deltaTime * speed;
                    }
                }

                //Screen corner camera movement
                if (Application.isFocused)
                {
                    // The edge band is 0.5% of the screen but at least 5 pixels: a 1920-wide
                    // screen gives left 9.6 and right min(1910.4, 1915) = 1910.4; an 800-wide
                    // screen gives left 5 and right min(796, 795) = 795.
                    float cornerPercentageThreshold = 0.005f;
                    int minValOffset = 5;

                    float left = Mathf.Max(cornerPercentageThreshold * Screen.width, minValOffset);
                    float right = Mathf.Min((1f - cornerPercentageThreshold) * Screen.width, Screen.width - minValOffset);

                    float down = Mathf.Max(cornerPercentageThreshold * Screen.height, minValOffset);
                    float up = Mathf.Min((1f - cornerPercentageThreshold) * Screen.height, Screen.height - minValOffset);

                    // The upper bound drops pointer positions beyond the window. Edge movement
                    // runs at 1.25 × speed regardless of boost or slow and adds to the keyboard
                    // direction.
                    if (mousePosition.x >= right && mousePosition.x <= Screen.width) { dir.x += Time.deltaTime * speed * 1.25f; }
                    if (mousePosition.x >= 0 && mousePosition.x <= left) { dir.x -= Time.deltaTime * speed * 1.25f; }

                    if (mousePosition.y >= up && mousePosition.y <= Screen.height) { dir.y += Time.deltaTime * speed * 1.25f; }
                    if (mousePosition.y >= 0 && mousePosition.y <= down) { dir.y -= Time.deltaTime * speed * 1.25f; }
                }

                newX += dir.x;
                newY += dir.y;
            }

            // Cleared even when movement is disabled, so the skip covers at most one frame.
            skipMouseFrame = false;

            if (this.zoomAction != null)
            {
                // Zoom input is ignored while the brush-mode action is enabled and performed.
                if (!brushModeAction.enabled || brushModeAction.phase != InputActionPhase.Performed)
                {
                    if (UIManager.instance != null)
                    {
                        // True when the pointer is not over a UI object; zoom applies only then,
                        // and only with no dialogue queued or open.
                        bool mouseIsOverUI = !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();

                        if (!UIManager.instance.HasUIDialogueQueuedOrOpened() && mouseIsOverUI)
                        {
                            float zoomDiff = this.zoomAction.ReadValue<float>();

                            if (zoomDiff != 0)
                            {
                                // The limits scale with screen height: at 1080 pixels the half
                                // height runs from 540 / 96 = 5.625 to 540 / 16 = 33.75 units.
                                // Each unit of input moves the target by a twentieth of that span,
                                // 1.40625 × zoomSpeed. Positive input lowers the size, so the view
                                // gets closer.
                                float minOrtho = (Screen.height * 0.5f / 96f);
                                float maxOrtho = (Screen.height * 0.5f / 16f);

                                float orthoRange = (maxOrtho - minOrtho) / 20;

                                targetOrtho -= zoomDiff * orthoRange * this.zoomSpeed;
                                targetOrtho = Mathf.Clamp(
                                    targetOrtho,
                                    minOrtho,
                                    maxOrtho
                                );
                            }
                        }
                    }
                }
            }
        }

        this.baseCamera.orthographicSize = Mathf.SmoothDamp(this.baseCamera.orthographicSize, targetOrtho, ref velocity, smoothTime);
        // Copies the base camera's already-updated size so both views match.
        this.worldUICamera.orthographicSize = this.baseCamera.orthographicSize;

        // The view may overhang each map edge by a third of its half extent. With halfCamHeight
        // 16.875 the offset is 5.625, so y is clamped to 11.25..mapHeight − 11.25. A map no taller
        // than 22.5 units is simply centered.
        float edgeOffsetX = halfCamWidth * 1f / 3f;
        float edgeOffsetY = halfCamHeight * 1f / 3f;

        if (halfCamWidth - edgeOffsetX >= mapWidth / 2f)
        {
            newX = mapWidth / 2f;
        }
        else
        {
            newX = Mathf.Clamp(newX, halfCamWidth - edgeOffsetX, mapWidth - halfCamWidth + edgeOffsetX);
        }

        if (halfCamHeight - edgeOffsetY >= mapHeight / 2f)
        {
            newY = mapHeight / 2f;
        }
        else
        {
            newY = Mathf.Clamp(newY, halfCamHeight - edgeOffsetY, mapHeight - halfCamHeight + edgeOffsetY);
        }

        //If the camera isn't currently panning, we can set it. Otherwise, we let the panning coroutine set it for us
        if (panRoutine == null)
        {
            this.baseCamera.transform.position = new Vector3(newX, newY, this.baseCamera.transform.position.z);
            // The world-UI camera gets the same x and y and the base camera's z.
            this.worldUICamera.transform.position = new Vector3(newX, newY, this.baseCamera.transform.position.z);
        }

        if (animatePostprocessing)
        {
            volume.profile.TryGet(out DepthOfField depth);
            // The focus distance moves at 1 / 0.15 ≈ 6.67 units per second between a floor of 2 in
            // the main menu or 1.5 elsewhere and a ceiling of 3. Going from 3 to 1.5 takes about
            // 0.225 s. The clamp lands the value exactly on the end, and that is what stops the
            // animation.
            float minValue = LoadingManager.instance.IsInMainMenu() ? 2f : 1.5f;
            float maxValue = 3f;

            if (postprocessingOn)
            {
                float val = Mathf.Clamp(depth.focusDistance.value - (Time.deltaTime / 0.15f), minValue, maxValue);
                depth.focusDistance.value = val;

                if (val == minValue)
                {
                    this.animatePostprocessing = false;
                }
            }
            else
            {
                float val = Mathf.Clamp(depth.focusDistance.value + (Time.deltaTime / 0.15f), minValue, maxValue);
                depth.focusDistance.value = val;

                if (val == maxValue)
                {
                    this.animatePostprocessing = false;
                }
            }
        }
    }

    public bool IsMouseOnScreen()
    {
        Vector2 mousePosition = mousePositionAction.ReadValue<Vector2>();

        // Pixels 0 through width − 1 and 0 through height − 1 count as on screen; any position
        // outside them counts as off.
        if (mousePosition.x < 0 || mousePosition.y < 0 || mousePosition.x > Screen.width - 1 || mousePosition.y > Screen.height - 1)
        {
            return false;
        }

        return true;
    }

    public void PanToPosition(Vector3Int panPos)
    {
        // Only one pan runs at a time: a running pan is stopped and replaced by the new one.
        if (panRoutine != null)
        {
            StopCoroutine(this.panRoutine);
            this.panRoutine = null;
        }

        this.panRoutine = StartCoroutine(PanRoutine(panPos));
    }

    /// <summary>
    /// Each frame re-clamps the target with the same overhang rule as Update, because zooming
    /// during a pan changes the half extents. It then eases both cameras toward the target, capped
    /// at maxSpeed. Unscaled delta time keeps the pan moving when the time scale is zero. The loop
    /// ends within sqrt(0.5) ≈ 0.71 units of the target and clears panRoutine, so Update takes
    /// positioning back.
    /// </summary>
    private IEnumerator PanRoutine(Vector3Int targetPos)
    {
        float newX = targetPos.x;
        float newY = targetPos.y;

        panVelocity = Vector3.zero;

        //When the distance grows too small, we just remove the vector so that we don't slide around forever with really slow movements
        while (((new Vector2(baseCamera.transform.position.x, baseCamera.transform.position.y) - new Vector2(newX, newY)).sqrMagnitude > 0.5f))
        {
            float edgeOffsetX = halfCamWidth * 1f / 3f;
            float edgeOffsetY = halfCamHeight * 1f / 3f;

            if (halfCamWidth - edgeOffsetX >= mapWidth / 2f)
            {
                newX = mapWidth / 2f;
            }
            else
            {
                newX = Mathf.Clamp(targetPos.x, halfCamWidth - edgeOffsetX, mapWidth - halfCamWidth + edgeOffsetX);
            }

            if (halfCamHeight - edgeOffsetY >= mapHeight / 2f)
            {
                newY = mapHeight / 2f;
            }
            else
            {
                newY = Mathf.Clamp(targetPos.y, halfCamHeight - edgeOffsetY, mapHeight - halfCamHeight + edgeOffsetY);
            }

            float deltaTime = Time.unscaledDeltaTime;

            Vector3 curPos = baseCamera.transform.position;
            Vector2 newPos = Vector2.SmoothDamp((Vector2)curPos, new Vector2(newX, newY), ref panVelocity, panSmothTime, maxSpeed, deltaTime);

            curPos = new Vector3(newPos.x, newPos.y, curPos.z);

            baseCamera.transform.position = curPos;
            worldUICamera.transform.position = curPos;

            yield return null;
        }

        this.panRoutine = null;
    }

    public void ToggleMouseLockToWindow(bool value)
    {
        if (value)
        {
            UnityEngine.Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            UnityEngine.Cursor.lockState = CursorLockMode.None;
        }
    }

    public bool GetMouseIsLockedToWindow()
    {
        return UnityEngine.Cursor.lockState == CursorLockMode.Confined;
    }

    public void OnTakeScreenshot()
    {
        Vector2Int mapSize = WorldManager.instance.GetWorldSize();
        // The whole map is rendered at 32 pixels per unit. A 100 × 80 map gives a 3200 × 2560
        // texture, orthographic size 40 and the camera at (50, 40, -10), so the texture's aspect
        // matches the map's.
        Vector2Int textureSize = mapSize * 32;

        Texture2D screenshot = RenderGameToTexture(textureSize, mapSize.y / 2f, new Vector3(mapSize.x / 2f, mapSize.y / 2f, -10f));

        // Determine the folder path
        string screenshotPath = "";
        screenshotPath = System.IO.Path.Combine(Application.persistentDataPath, "SettlementScreenshots", "Shared");

        // Ensure the directory exists
        if (!System.IO.Directory.Exists(screenshotPath))
        {
            System.IO.Directory.CreateDirectory(screenshotPath);
        }

        string baseFileName = GameManager.instance.settlementName;
        // An empty settlement name falls back to Settlement as the base file name.
        if (baseFileName == "") { baseFileName = "Settlement"; }

        // Construct the initial file path
        string filePath = System.IO.Path.Combine(screenshotPath, baseFileName + (this.screenshotFormat == ScreenshotFormat.PNG ? ".png" : ".jpg"));

        // Find a file name that is not taken yet
        int fileIndex = 1;
        // Existing files are never overwritten: Name.png is tried first, then Name_1.png,
        // Name_2.png and so on until a name is free.
        while (System.IO.File.Exists(filePath))
        {
            filePath = System.IO.Path.Combine(screenshotPath, $"{baseFileName}_{fileIndex}{(this.screenshotFormat == ScreenshotFormat.PNG ? ".png" : ".jpg")}");
            fileIndex++;
        }

        // Save the screenshot
        try
        {
            if (this.screenshotFormat == ScreenshotFormat.PNG)
            {
                System.IO.File.WriteAllBytes(filePath, screenshot.EncodeToPNG());
            }
            else if (this.screenshotFormat == ScreenshotFormat.JPG)
            {
                System.IO.File.WriteAllBytes(filePath, screenshot.EncodeToJPG());
            }

            Logger.LogAll($"Template saved to: {filePath}");
            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.CameraShot);
        }
        catch (System.Exception)
        {
            // A failed write is swallowed: any partly written file is deleted and no sound plays.
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
        }

        // This method owns the returned texture and destroys it whether or not the write
        // succeeded.
        Destroy(screenshot);
    }

    /// <summary>
    /// Renders once through ScreenshotCamera into a temporary target with a depth-stencil buffer
    /// and copies the result into a new RGB24 texture that the caller must destroy. The profile's
    /// first component is switched off during the capture and back on afterwards.
    /// </summary>
    public Texture2D RenderGameToTexture(Vector2Int resolution, float orthoSize, Vector3 position)
    {
        RenderTexture renderTexture = new RenderTexture(resolution.x, resolution.y, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, UnityEngine.Experimental.Rendering.GraphicsFormat.D32_SFloat_S8_UInt);
        ScreenshotCamera.targetTexture = renderTexture;
        ScreenshotCamera.orthographicSize = orthoSize;
        ScreenshotCamera.transform.position = position;
        ScreenshotCamera.nearClipPlane = 0.03f;
        ScreenshotCamera.farClipPlane = 5000f;

        volume.profile.components[0].active = false;

        // ReadPixels copies from the active render texture, so this target is made active for the
        // render and the read, and the previous target is restored afterwards.
        RenderTexture currentRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        ScreenshotCamera.Render();

        Texture2D screenshot = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
        screenshot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        screenshot.Apply();

        RenderTexture.active = currentRenderTexture;
        // Only the render target is released here; the returned Texture2D keeps its own copy of
        // the pixels.
        renderTexture.Release();

        volume.profile.components[0].active = true;
        return screenshot;
    }

}
