/*
 * Tests the notice canvas put up by RPKP_Translation_Patcher, running the plugin in this process
 * against the engine stubs instead of the game. The constructor gives each test a new temporary
 * game folder and a manager object that survives scene loads and carries the patcher. Each test
 * then builds what the game would, loads scenes and runs frames by hand, and checks the notice's
 * sort order, the game's cursor, the button's hover colour and the drawn cursor texture. Every
 * object goes into the stubs' static lists, which every test in the process shares, so objects a
 * test leaves behind are still there in the next.
 */
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The game's cursor component, found by its class name
public class MenuCursor : MonoBehaviour
{
}

// The notice in this process, beside objects that the test makes as the game would
public class NoticeTests
{
    public NoticeTests()
    {
        // xUnit makes a new instance for each test, so each test gets its own folder, and the
        // patcher's config file is written there with its defaults.
        string game = Directory.CreateTempSubdirectory("rpkp-game").FullName;
        Paths.ConfigPath = Path.Combine(game, "BepInEx", "config");
        Application.dataPath = Path.Combine(game, "REPO_Data");
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        // The stub's AddComponent runs the plugin's Awake here, so the patcher is live before the
        // test loads any scene.
        manager.AddComponent<RPKP_Translation_Patcher>();
    }

    /// <summary>
    /// Inactive canvases are searched too, and SingleOrDefault throws if two live notices exist at
    /// once.
    /// </summary>
    static Canvas Notice() => Resources.FindObjectsOfTypeAll<Canvas>().SingleOrDefault(c => c.gameObject.name == "RPKP_NoticeCanvas");

    static Canvas GameCanvas(string name, int order)
    {
        var canvas = new GameObject(name).AddComponent<Canvas>();
        canvas.sortingOrder = order;
        return canvas;
    }

    [Fact]
    public void NoticeSortsAboveTheGameCanvasesOnItsLayer()
    {
        // The additive load of MainMenu brings no notice. Only the single load below does.
        SceneManager.LoadScene("Level");
        SceneManager.LoadScene("MainMenu", LoadSceneMode.Additive);
        Assert.Null(Notice());

        SceneManager.LoadScene("MainMenu");
        var hud = GameCanvas("HUD", 5);
        // OtherLayer is on another sorting layer and Nested is not a root canvas, so neither
        // counts. The notice ends at 5 + 1 = 6 from HUD, and at 20 + 1 = 21 once HUD is raised and
        // a frame has run.
        GameCanvas("OtherLayer", 40).sortingLayerID = 3;
        GameCanvas("Nested", 90).transform.SetParent(hud.transform, false);
        Application.Frame();
        Assert.Equal(6, Notice().sortingOrder);
        hud.sortingOrder = 20;
        Application.Frame();
        Assert.Equal(21, Notice().sortingOrder);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GameCursorIsHiddenWhileTheNoticeIsOpen(bool closedByConfirm)
    {
        // The cursor object has three graphics: one enabled, one disabled, and one on an inactive
        // object. There is also a separate pointer renderer. Opening the notice turns off only
        // what is both enabled and active, and closing it turns back on only those.
        var cursor = new GameObject("GameCursor");
        cursor.AddComponent<MenuCursor>();
        Image CursorGraphic(string name)
        {
            var image = new GameObject(name).AddComponent<Image>();
            image.transform.SetParent(cursor.transform, false);
            return image;
        }
        var visible = CursorGraphic("Arrow");
        var hidden = CursorGraphic("Hidden");
        hidden.enabled = false;
        var inInactive = CursorGraphic("Inactive");
        inInactive.gameObject.SetActive(false);
        var pointer = new GameObject("pointer").AddComponent<Renderer>();
        // Without these calls, the single load of Main would destroy the cursor and pointer.
        Object.DontDestroyOnLoad(cursor);
        Object.DontDestroyOnLoad(pointer);

        SceneManager.LoadScene("Main");
        Assert.False(visible.enabled);
        Assert.False(pointer.enabled);
        Assert.True(inInactive.enabled);
        // The game shows its cursor again
        visible.enabled = pointer.enabled = true;
        // The next frame hides them again while the notice is open.
        Application.Frame();
        Assert.False(visible.enabled);
        Assert.False(pointer.enabled);

        // The notice closes in one of two ways: through its only active button, or by a single
        // load of another scene. Either way it is destroyed, so it compares equal to null.
        if (closedByConfirm) Notice().gameObject.GetComponentsInChildren<Button>(false).Single().onClick.Invoke();
        else SceneManager.LoadScene("Level");
        Assert.Null(Notice());
        Application.Frame();
        Assert.True(visible.enabled);
        Assert.True(pointer.enabled);
        Assert.False(hidden.enabled);
        // These objects were kept across scene loads, so they are destroyed here so they do not
        // stay in the shared object list for later tests.
        Object.Destroy(cursor);
        Object.Destroy(pointer.gameObject);
    }

    [Fact]
    public void ButtonLightensWhilePointedAtAndCursorIsDrawnFromItsPixels()
    {
        SceneManager.LoadScene("Main");
        var notice = Notice().gameObject;
        var button = notice.GetComponentsInChildren<Button>(false).Single();
        var image = (Image)button.targetGraphic;
        var normal = image.color;
        // Pointer events are called directly on the button's EventTrigger, because the stubs have
        // no input handling that would raise them.
        button.gameObject.GetComponent<EventTrigger>().OnPointerEnter(new BaseEventData());
        Assert.Equal(new Color(0.32f, 0.36f, 0.47f), image.color);
        button.gameObject.GetComponent<EventTrigger>().OnPointerExit(new BaseEventData());
        Assert.Equal(normal, image.color);

        // Texture rows count from the bottom: the top row is 18
        var texture = notice.GetComponentsInChildren<Image>(false).Single(i => i.gameObject.name == "Cursor").sprite.texture;
        // The pixel checks rest on the rows being counted from the bottom, as the comment above
        // says.
        Assert.Equal(Color.black, texture.GetPixel(0, 18));
        Assert.Equal(new Color(1f, 0.62f, 0.08f), texture.GetPixel(1, 16));
        Assert.Equal(Color.clear, texture.GetPixel(11, 18));
    }
}
