// Stand-in for the game engine: a plain object model with only the members that the plugins call; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// In this stub, components keep an unset name of their own, which is null. In Unity, a
        /// component's name is its GameObject's name.
        /// </summary>
        public string name { get; set; }

        // Removes the object at once, a GameObject with its children and components
        public static void Destroy(Object obj)
        {
            // In this stub the object is removed during the call. Unity defers destruction to the
            // end of the current frame.
            if (obj is GameObject go)
            {
                foreach (var child in go.children.ToArray()) Destroy(child);
                foreach (var component in go.components) component.destroyed = true;
                go.parent?.children.Remove(go);
                GameObject.all.Remove(go);
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.ownScene = SceneManager.dontDestroyOnLoad;
        }

        // A destroyed object compares equal to null, as in the engine
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed, yNull = y is null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal Scene ownScene = SceneManager.activeScene;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public Scene scene => parent is null ? ownScene : parent.scene;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (parent is null || parent.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // UI components take a RectTransform in place of the plain Transform
            if (typeof(Canvas).IsAssignableFrom(componentType) || typeof(UI.Graphic).IsAssignableFrom(componentType))
                if (!(transform is RectTransform)) components[0] = new RectTransform { gameObject = this };
            // Only Awake is sent here, even on an inactive object. Unity runs Awake once the
            // object is active, then OnEnable, and calls Start before the first Update.
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public int childCount => gameObject.children.Count;

        public Transform GetChild(int index) => gameObject.children[index].transform;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, and a null parent throws here. In Unity, a null
            // parent moves the object to the scene root.
            gameObject.parent?.children.Remove(gameObject);
            gameObject.parent = parent.gameObject;
            parent.gameObject.children.Add(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the engine message of that name where the class declares it
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Camera : Behaviour
    {
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public bool isRootCanvas
        {
            get
            {
                for (var go = gameObject.parent; !(go is null); go = go.parent)
                    if (go.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        internal static void WillRender() => preWillRenderCanvases?.Invoke();
    }

    public static class Application
    {
        public static string dataPath { get; set; }

        // One frame, run by the host: LateUpdate on each enabled behaviour of an active object,
        // then the canvases are about to render.
        public static void Frame()
        {
            // Update and Start are never sent here, only LateUpdate.
            foreach (var behaviour in Behaviours().Where(b => b != null && b.isActiveAndEnabled)) behaviour.Send("LateUpdate");
            Canvas.WillRender();
        }

        public static void Quit()
        {
            // This only sends OnApplicationQuit and does not end the process. Unity shuts the
            // player down.
            foreach (var behaviour in Behaviours()) behaviour.Send("OnApplicationQuit");
        }

        static MonoBehaviour[] Behaviours() => GameObject.all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
    }

    public static class Input
    {
        // Set by the host from the player's mouse
        public static Vector3 mousePosition { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here. In Unity, Screen reports the current screen's size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Resources
    {
        // Every live object of the type, inactive ones included
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.all.SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();

        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class RectTransformUtility
    {
        // For a screen-space overlay canvas covering the screen: the point less the screen's centre
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The rectangle and camera are ignored here, and the result is always true. Unity maps
            // the point into the given rectangle's own space.
            localPoint = new Vector2(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f);
            return true;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum TextureFormat { RGBA32 }

    public enum FilterMode { Point }

    public class Texture2D : Object
    {
        readonly int width;
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public FilterMode filterMode { get; set; }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        // Nothing is uploaded: the pixels are kept as set
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleCenter }

    public enum HorizontalWrapMode { Wrap }

    public enum VerticalWrapMode { Overflow }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        static int loaded;
        internal readonly int handle;

        internal Scene(string name)
        {
            this.name = name;
            handle = ++loaded;
        }

        public string name { get; }

        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        internal static Scene activeScene = new Scene("");
        internal static readonly Scene dontDestroyOnLoad = new Scene("DontDestroyOnLoad");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Any name gives a new scene at once, and sceneLoaded runs during the call. Unity can
            // load only scenes in the build, and a load completes on the next frame.
            var scene = new Scene(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                // A single load unloads every scene but the one that DontDestroyOnLoad keeps
                foreach (var go in GameObject.all.Where(g => g.parent is null && g.ownScene.handle != dontDestroyOnLoad.handle).ToArray())
                    Object.Destroy(go);
                activeScene = scene;
            }
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}
