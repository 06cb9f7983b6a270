/*
 * Copies a fixed set of translation TSV files from the plugin's own folder into the game's
 * StreamingAssets/Localizations folder at startup. On exit it deletes them again, unless the
 * DeleteProtocol setting is false, through whichever of OnApplicationQuit or ProcessExit runs
 * first, with a flag so the cleanup runs once. On the first full scene load whose name is "main"
 * or contains "menu", it builds a one-time overlay notice with its own canvas and drawn cursor.
 * While the notice is open, LateUpdate moves that cursor and keeps the game's menu cursor hidden,
 * and a render hook keeps the notice above other overlay canvases. Closing the notice unhooks all
 * of this and restores the game cursor.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[BepInPlugin("lanmetro.rpkp_translation_patcher", "RPKP_Translation_Patcher", "8.0.2")]
public class RPKP_Translation_Patcher : BaseUnityPlugin
{
    /// <summary>
    /// Copy and delete both walk this same list, so installing and removing the files always act on
    /// the same set of names.
    /// </summary>
    private static readonly string[] TargetFiles = new string[]
    {
        "Game.tsv",
        "HUD.tsv",
        "Menu.tsv",
        "Input.tsv",
        "Subtitles.tsv",
        "TTS.tsv"
    };

    /// <summary>
    /// Bound in Awake with a default of true, which means the installed files are removed at exit.
    /// </summary>
    private ConfigEntry<bool> cfg_DeleteProtocol;

    /// <summary>
    /// Set only when CopyLocalizationFiles returns without throwing, so a throwing install never
    /// leads to deletion; it is also set when the copy returned early and copied nothing.
    /// </summary>
    private bool _installedThisSession = false;
    /// <summary>
    /// Lets CleanupOnExit run once even though both exit callbacks call it.
    /// </summary>
    private bool _cleanedUp = false;
    /// <summary>
    /// _noticeShown limits the notice to one showing per session; _noticeOpen gates LateUpdate and
    /// the sorting hook.
    /// </summary>
    private bool _noticeShown = false;
    private bool _noticeOpen = false;
    private Canvas _noticeCanvas;
    private RectTransform _noticeCursor;
    private RectTransform _noticeCanvasRect;
    /// <summary>
    /// Records the game cursor components this plugin turned off, so they can be turned off again
    /// each frame and exactly these can be turned back on later.
    /// </summary>
    private readonly List<Behaviour> _suppressedCursorGraphics = new List<Behaviour>();
    private readonly List<Renderer> _suppressedCursorRenderers = new List<Renderer>();
    /// <summary>
    /// Cached once and shared by every CreateText call.
    /// </summary>
    private static Font _uiFont;
    private const int CursorWidth = 12;
    /// <summary>
    /// Cursor bitmap with the top row first: 'X' becomes black, '#' becomes orange, anything else
    /// is transparent, and short rows are padded with transparency. The grid is 19 rows by 12
    /// columns.
    /// </summary>
    private static readonly string[] CursorPixels =
    {
        "X           ",
        "XX          ",
        "X#X         ",
        "X##X        ",
        "X###X       ",
        "X####X      ",
        "X#####X     ",
        "X######X    ",
        "X#######X   ",
        "X########X  ",
        "X#########X ",
        "X#####XXXXXX",
        "X##X##X     ",
        "X#X###X     ",
        "XX X###X    ",
        "   X###X    ",
        "    X###X   ",
        "     X###X  ",
        "      XXX   "
    };

    void Awake()
    {
        cfg_DeleteProtocol = Config.Bind(
            "General",
            "DeleteProtocol",
            true,
            "true: 게임을 종료하면 설치한 번역 파일을 제거합니다.\n" +
            "false: 게임을 종료해도 번역 파일을 남겨둡니다. " +
            "이러면 스팀에서 게임을 실행해도 대부분이 한글로 나옵니다."
        );

        // Subscribed before the copy runs, so the notice can still appear if installation throws.
        SceneManager.sceneLoaded += OnSceneLoaded;

        try
        {
            CopyLocalizationFiles();
            // Reached only when the copy did not throw, so the ProcessExit backup below is
            // registered only in that case too.
            _installedThisSession = true;

            // 비정상 종료용 보조 장치
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        }
        catch (Exception e)
        {
            Logger.LogError($"RPKP_Translation_Patcher Error: {e}");
        }
    }

    void LateUpdate()
    {
        if (!_noticeOpen) return;
        // A canvas destroyed elsewhere compares equal to null in Unity, so the notice is closed to
        // unhook the render callback and restore the game cursor.
        if (_noticeCanvasRect == null) { CloseNotice(); return; }
        // The null camera matches the ScreenSpaceOverlay mode; the resulting point is relative to
        // the canvas centre, which is where the cursor's anchors sit.
        if (_noticeCursor != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(_noticeCanvasRect, Input.mousePosition, null, out Vector2 pos))
            _noticeCursor.anchoredPosition = pos; // 좌상단 팁이 마우스 끝에 오도록
        // Runs every frame because game code may switch its cursor components back on.
        EnforceCursorSuppression();
    }

    void OnApplicationQuit()
    {
        Logger.LogInfo("[RPKP] OnApplicationQuit 감지됨.");
        CleanupOnExit();
    }

    void OnProcessExit(object sender, EventArgs e)
    {
        Logger.LogInfo("[RPKP] AppDomain.ProcessExit 감지됨.");
        CleanupOnExit();
    }

    void CleanupOnExit()
    {
        // The second exit callback, or a session that installed nothing, stops here.
        if (_cleanedUp || !_installedThisSession) return;
        _cleanedUp = true;

        // _cleanedUp is already set at this point, so keeping the files is also decided only once.
        if (!cfg_DeleteProtocol.Value)
        {
            Logger.LogInfo("DeleteProtocol이 false이므로 번역 파일을 남겨둡니다.");
            return;
        }

        try
        {
            DeleteLocalizationFiles();
        }
        catch (Exception e)
        {
            Logger.LogError($"RPKP_Translation_Patcher 종료 정리 중 오류: {e}");
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Additive loads are ignored; only full scene switches can show the notice.
        if (mode != LoadSceneMode.Single) return;
        TryShowNotice(scene.name);
    }

    void TryShowNotice(string sceneName)
    {
        if (_noticeShown || string.IsNullOrEmpty(sceneName)) return;

        string name = sceneName.ToLowerInvariant();
        // For example "MainMenu" lowers to "mainmenu" and passes the "menu" test, while "Level1"
        // returns here without using up the one-shot flag.
        if (name != "main" && name.IndexOf("menu") < 0) return; // 메인 메뉴 씬에서만 안내 표시

        // Set before ShowNotice so that an exception inside it still stops the notice from being
        // retried on later scenes.
        _noticeShown = true;
        try { ShowNotice(); }
        catch (Exception e) { Logger.LogError($"[RPKP] 안내 표시 중 오류: {e}"); }
    }

    void ShowNotice()
    {
        // Without an EventSystem the confirm button would get no pointer events.
        if (EventSystem.current == null)
        {
            var es = new GameObject("RPKP_EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<StandaloneInputModule>();
        }

        var canvasGo = new GameObject("RPKP_NoticeCanvas");
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // With ScaleWithScreenSize and a match of 0.5, the sizes below are laid out for 1920x1080
        // and scaled by a blend of the width and height ratios.
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        canvasGo.AddComponent<GraphicRaycaster>();
        _noticeCanvas = canvas;
        _noticeCanvasRect = canvasGo.transform as RectTransform;
        _noticeOpen = true;

        RefreshNoticeSortingOrder(); // 게임이 더 높은 Order의 Canvas를 쓸 수 있어서 초기 1회 + 매 프레임 재계산
        Canvas.preWillRenderCanvases += RefreshNoticeSortingOrder;
        SuppressGameCursor();

        var backdropGo = new GameObject("Backdrop");
        backdropGo.transform.SetParent(canvasGo.transform, false);
        var backdrop = backdropGo.AddComponent<Image>();
        backdrop.color = new Color(0f, 0f, 0f, 0.6f);
        var backdropRect = backdrop.rectTransform;
        backdropRect.anchorMin = Vector2.zero; // (0, 0)
        backdropRect.anchorMax = Vector2.one; // (1, 1)
        backdropRect.offsetMin = Vector2.zero;
        backdropRect.offsetMax = Vector2.zero;

        var panelGo = new GameObject("Panel");
        panelGo.transform.SetParent(canvasGo.transform, false);
        var panel = panelGo.AddComponent<Image>();
        panel.color = new Color(0.07f, 0.08f, 0.11f, 0.95f);
        var panelRect = panel.rectTransform;
        panelRect.anchorMin = new Vector2(0.5f, 0.5f);
        panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        panelRect.sizeDelta = new Vector2(780f, 460f);

        SetRect(CreateText(panelGo.transform, "RPKP 안내", 34, FontStyle.Bold, TextAnchor.MiddleCenter).rectTransform,
            new Vector2(0.5f, 1f), new Vector2(700f, 56f), new Vector2(0f, -44f));
        const string notice =
            "공식 REPO의 v0.5.0 업데이트 이후로\n" +
            "한국어가 공식으로 지원됩니다.\n" +
            "만약 RPKP 모드의 한글 번역을 사용하고 싶다면\n" +
            "설정에서 사용자 지정 번역을 활성화해주세요.\n" +
            "좌측 하단에 설정(SETTINGS)-->언어(LANGUAGE)-->\n" +
            "사용자 지정 번역(CUSTOM TRANSLATION)";
        SetRect(CreateText(panelGo.transform, notice, 25, FontStyle.Normal, TextAnchor.MiddleCenter).rectTransform,
            new Vector2(0.5f, 0.5f), new Vector2(690f, 270f), Vector2.zero);

        var buttonGo = new GameObject("ConfirmButton");
        buttonGo.transform.SetParent(panelGo.transform, false);
        var buttonImage = buttonGo.AddComponent<Image>();
        var normalColor = new Color(0.22f, 0.25f, 0.33f, 1f);
        var hoverColor = new Color(0.32f, 0.36f, 0.47f, 1f);
        buttonImage.color = normalColor;
        var button = buttonGo.AddComponent<Button>();
        button.targetGraphic = buttonImage;
        var buttonRect = buttonImage.rectTransform;
        buttonRect.anchorMin = new Vector2(0.5f, 0f);
        buttonRect.anchorMax = new Vector2(0.5f, 0f);
        buttonRect.sizeDelta = new Vector2(260f, 64f);
        buttonRect.anchoredPosition = new Vector2(0f, 52f);
        var trigger = buttonGo.AddComponent<EventTrigger>();
        var enterEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        enterEntry.callback.AddListener((_) => { buttonImage.color = hoverColor; });
        trigger.triggers.Add(enterEntry);
        var exitEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        exitEntry.callback.AddListener((_) => { buttonImage.color = normalColor; });
        trigger.triggers.Add(exitEntry);
        SetRect(CreateText(buttonGo.transform, "확인", 28, FontStyle.Bold, TextAnchor.MiddleCenter).rectTransform,
            new Vector2(0.5f, 0.5f), new Vector2(250f, 60f), Vector2.zero);

        var cursorGo = new GameObject("Cursor");
        cursorGo.transform.SetParent(canvasGo.transform, false);
        var cursorImage = cursorGo.AddComponent<Image>();
        cursorImage.raycastTarget = false;
        // The sprite covers the whole 12x19 texture, and the image is sized at twice that, so each
        // bitmap pixel covers 2x2 reference units and point filtering keeps it sharp.
        cursorImage.sprite = Sprite.Create(CreateCursorTexture(), new Rect(0f, 0f, CursorWidth, CursorPixels.Length), new Vector2(0.5f, 0.5f));
        _noticeCursor = cursorImage.rectTransform;
        _noticeCursor.anchorMin = _noticeCursor.anchorMax = new Vector2(0.5f, 0.5f);
        // A top-left pivot makes row 0, column 0 of the bitmap (the arrow tip) the positioned
        // point.
        _noticeCursor.pivot = new Vector2(0f, 1f);
        _noticeCursor.sizeDelta = new Vector2(CursorWidth * 2f, CursorPixels.Length * 2f);

        button.onClick.AddListener(() =>
        {
            // Destroying the canvas also removes the backdrop, panel and cursor under it.
            // CloseNotice then clears the references, so LateUpdate stops using objects whose
            // destruction is still pending.
            Destroy(canvasGo);
            CloseNotice();
        });
        Logger.LogDebug("[RPKP] 안내를 표시했습니다.");
    }

    void RefreshNoticeSortingOrder()
    {
        // 프레임 시작 전 preWillRenderCanvases에서 게임 Canvas들의 현재 Order를 반영하기 위함.
        if (!_noticeOpen || _noticeCanvas == null) return;
        // Starting at 0 keeps the notice at order 1 or higher.
        int maxOrder = 0;
        // Resources.FindObjectsOfTypeAll은 에셋·숨은 오브젝트까지 포함하므로 Scene에 있는 활성 루트 Canvas만 대상.
        foreach (var c in UnityEngine.Resources.FindObjectsOfTypeAll<Canvas>())
        {
            if (c == null || c == _noticeCanvas || !c.isRootCanvas || !c.isActiveAndEnabled) continue;
            if (!c.gameObject.scene.IsValid() || c.renderMode != RenderMode.ScreenSpaceOverlay) continue;
            // Only canvases in the notice's sorting layer compete; for example, game canvases at
            // orders 5 and 20 give the notice order 21.
            if (c.sortingLayerID == _noticeCanvas.sortingLayerID) maxOrder = Math.Max(maxOrder, c.sortingOrder);
        }
        // Unity limits sorting order to the signed 16-bit range, so a game canvas at 32767 leaves
        // the notice at 32767 instead of overflowing.
        int value = maxOrder < short.MaxValue ? maxOrder + 1 : short.MaxValue;
        // Writes only when the value changes.
        if (_noticeCanvas.sortingOrder != value) _noticeCanvas.sortingOrder = value;
    }

    void CloseNotice()
    {
        // A second call does nothing more: removing an absent handler and restoring from empty
        // lists have no effect.
        _noticeOpen = false;
        Canvas.preWillRenderCanvases -= RefreshNoticeSortingOrder;
        _noticeCanvas = null;
        _noticeCanvasRect = null;
        _noticeCursor = null;
        RestoreGameCursor();
    }

    void SuppressGameCursor()
    {
        // Matches the game cursor by its type name string, so no compile-time reference to that
        // type is needed.
        foreach (var obj in Resources.FindObjectsOfTypeAll<Component>())
        {
            if (obj == null || obj.transform == null) continue;
            var go = obj.gameObject;
            if (!go.scene.IsValid()) continue; // 현재 Scene에 실제 있는 것만 (프리팹 에셋 제외)
            if (obj.GetType().Name == "MenuCursor" && go.activeSelf)
            {
                // Inactive children are searched too, but only components that are currently
                // enabled and active are hidden, so a restore re-enables only what was visible.
                foreach (var g in go.GetComponentsInChildren<Graphic>(true))
                    if (g.enabled && g.gameObject.activeInHierarchy && !_suppressedCursorGraphics.Contains(g))
                    {
                        g.enabled = false;
                        _suppressedCursorGraphics.Add(g);
                    }
                foreach (var r in go.GetComponentsInChildren<Renderer>(true))
                    if (r.enabled && r.gameObject.activeInHierarchy && !_suppressedCursorRenderers.Contains(r))
                    {
                        r.enabled = false;
                        _suppressedCursorRenderers.Add(r);
                    }
            }
            else if (go.name == "pointer")
            {
                // On a "pointer" object only the Renderer is hidden; other components on it fail
                // this cast and are skipped.
                var r = obj as Renderer;
                if (r != null && r.enabled && !_suppressedCursorRenderers.Contains(r))
                {
                    r.enabled = false;
                    _suppressedCursorRenderers.Add(r);
                }
            }
        }
        foreach (var g in _suppressedCursorGraphics) Logger.LogDebug($"[RPKP] 게임 커서 그래픽 숨김: {g.gameObject.name}");
        foreach (var r in _suppressedCursorRenderers) Logger.LogDebug($"[RPKP] 게임 커서 렌더러 숨김: {r.gameObject.name}");
    }

    void EnforceCursorSuppression()
    {
        // The null checks cover components destroyed while the notice is open, for example by a
        // scene change.
        foreach (var g in _suppressedCursorGraphics) if (g != null && g.enabled) g.enabled = false;
        foreach (var r in _suppressedCursorRenderers) if (r != null && r.enabled) r.enabled = false;
    }

    void RestoreGameCursor()
    {
        // Re-enables every recorded component, then clears the lists so a later suppression starts
        // empty.
        foreach (var g in _suppressedCursorGraphics) if (g != null) g.enabled = true;
        _suppressedCursorGraphics.Clear();
        foreach (var r in _suppressedCursorRenderers) if (r != null) r.enabled = true;
        _suppressedCursorRenderers.Clear();
    }

    static Texture2D CreateCursorTexture()
    {
        int width = CursorWidth;
        int height = CursorPixels.Length;
        Color light = new Color(1f, 0.62f, 0.08f);

        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        for (int py = 0; py < height; py++)
        {
            // Texture row 0 is the bottom, so the rows are read in reverse: py 0 takes the last
            // string (the tail) and py 18 takes the first (the tip).
            string row = CursorPixels[height - 1 - py];
            for (int x = 0; x < width; x++)
            {
                char c = x < row.Length ? row[x] : ' ';
                Color color = c == 'X' ? Color.black : c == '#' ? light : Color.clear;
                texture.SetPixel(x, py, color);
            }
        }
        texture.Apply();
        return texture;
    }

    static Font GetUiFont()
    {
        if (_uiFont != null) return _uiFont;
        // A system font lookup; if it throws or returns null, the built-in legacy runtime font is
        // used instead.
        try { _uiFont = Font.CreateDynamicFontFromOSFont("Malgun Gothic", 16); } catch { }
        if (_uiFont == null) _uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        return _uiFont;
    }

    static Text CreateText(Transform parent, string content, int size, FontStyle style, TextAnchor alignment)
    {
        var go = new GameObject("Text");
        go.transform.SetParent(parent, false);
        var text = go.AddComponent<Text>();
        text.font = GetUiFont();
        text.text = content;
        text.fontSize = size;
        text.fontStyle = style;
        text.alignment = alignment;
        text.color = Color.white;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Vertical overflow lets extra lines draw past the rect height instead of being cut off.
        text.verticalOverflow = VerticalWrapMode.Overflow;
        // Labels ignore raycasts, so the button behind its own label still receives clicks and
        // hover.
        text.raycastTarget = false;
        return text;
    }

    static void SetRect(RectTransform rect, Vector2 anchor, Vector2 size, Vector2 anchoredPosition)
    {
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.sizeDelta = size;
        rect.anchoredPosition = anchoredPosition;
    }

    void CopyLocalizationFiles()
    {
        // The source TSV files are expected in the same folder as the plugin DLL.
        string dllPath = Assembly.GetExecutingAssembly().Location;
        if (string.IsNullOrEmpty(dllPath))
        {
            Logger.LogError("어셈블리 위치를 가져올 수 없습니다.");
            return;
        }

        string sourceDir = Path.GetDirectoryName(dllPath);
        if (string.IsNullOrEmpty(sourceDir))
        {
            Logger.LogError("어셈블리 디렉토리를 가져올 수 없습니다.");
            return;
        }

        string dataPath = Application.dataPath;
        if (string.IsNullOrEmpty(dataPath))
        {
            Logger.LogError("Application.dataPath 가 비어 있습니다.");
            return;
        }

        // dataPath is the game's data folder, so its parent is the game root; the target path is
        // then rebuilt under the fixed REPO_Data folder name.
        string gameRoot = Path.GetDirectoryName(dataPath);
        if (string.IsNullOrEmpty(gameRoot))
        {
            Logger.LogError("게임 루트를 찾을 수 없습니다.");
            return;
        }

        string targetDir = Path.Combine(gameRoot, "REPO_Data", "StreamingAssets", "Localizations");
        // Creates any missing folders along the path and does nothing if they already exist.
        Directory.CreateDirectory(targetDir);

        foreach (string fileName in TargetFiles)
        {
            string sourceFile = Path.Combine(sourceDir, fileName);
            string targetFile = Path.Combine(targetDir, fileName);

            // A missing source file is logged and skipped, so a partial set still installs.
            if (!File.Exists(sourceFile))
            {
                Logger.LogWarning($"파일을 찾지 못했습니다: {fileName}");
                continue;
            }

            // Overwrites any file of the same name that is already there.
            File.Copy(sourceFile, targetFile, true);
            Logger.LogInfo($"설치 완료: {fileName}");
        }
    }

    void DeleteLocalizationFiles()
    {
        string dataPath = Application.dataPath;
        if (string.IsNullOrEmpty(dataPath))
        {
            Logger.LogError("Application.dataPath 가 비어 있습니다.");
            return;
        }

        string gameRoot = Path.GetDirectoryName(dataPath);
        if (string.IsNullOrEmpty(gameRoot))
        {
            Logger.LogError("게임 루트를 찾을 수 없습니다.");
            return;
        }

        string targetDir = Path.Combine(gameRoot, "REPO_Data", "StreamingAssets", "Localizations");

        foreach (string fileName in TargetFiles)
        {
            string targetFile = Path.Combine(targetDir, fileName);

            // Every listed name found in the folder is deleted, whether or not this session copied
            // it.
            if (!File.Exists(targetFile))
            {
                Logger.LogInfo($"제거할 파일이 없습니다: {fileName}");
                continue;
            }

            File.Delete(targetFile);
            Logger.LogInfo($"제거 완료: {fileName}");
        }
    }
}
