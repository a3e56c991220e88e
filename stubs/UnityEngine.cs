// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.UI, TMPro), which
// cannot be had here: objects with components in a tree, a flat 2D rect layout, and the UI widgets
// the mod uses, each with only the members the mod, the example and the tests call. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    string objectName;

    public virtual string name { get => objectName; set => objectName = value; }

    /// <summary>
    /// A deep copy of the object, its components and its children; references that point into the
    /// copied tree point into the copy.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
      var copies = new Dictionary<Object, Object>();
      GameObject copy = original.Copy(copies);
      // Unlike Unity, the copied behaviours get no Awake. Fields that hold other references, such
      // as a Button's onClick event, are shared with the original, so a listener added on a clone
      // also fires on the original.
      foreach (Object o in copies.Values)
        for (Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
          foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            if (f.GetValue(o) is Object target && copies.TryGetValue(target, out Object inCopy))
              f.SetValue(o, inCopy);
      copy.name = original.name + "(Clone)";
      copy.transform.SetParent(parent, false);
      return copy;
    }

    /// <summary>
    /// Unlike Unity, nothing is marked destroyed: the object still does not compare equal to null,
    /// and its components keep working after this call.
    /// </summary>
    public static void DestroyImmediate(Object obj)
    {
      if (obj is GameObject go)
      {
        foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
          Send(behaviour, "OnDestroy");
        go.transform.SetParent(null, false);
      }
      else if (obj is Component component)
      {
        component.gameObject.components.Remove(component);
        if (component is MonoBehaviour) Send(component, "OnDestroy");
      }
    }

    internal Object Clone() => (Object)MemberwiseClone();

    /// <summary>
    /// Runs a message method (Awake, OnDestroy) of a behaviour, as the engine does.
    /// </summary>
    internal static void Send(object target, string method) =>
      target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
        ?.Invoke(target, null);
  }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> components = new List<Component>();

    public Transform transform { get; private set; }
    public bool activeSelf { get; private set; } = true;

    GameObject() { }

    /// <summary>
    /// A RectTransform among the components takes the place of the Transform.
    /// </summary>
    public GameObject(string name, params Type[] components)
    {
      this.name = name;
      transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
      foreach (Type type in components)
        if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
    }

    /// <summary>
    /// Only the flag changes. Unity would also send OnEnable or OnDisable to the behaviours here,
    /// which this stub does not.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
      var component = (Component)Activator.CreateInstance(type, true);
      component.gameObject = this;
      components.Add(component);
      // Awake is sent here even when the object is inactive, whereas Unity waits until the object
      // is first active.
      if (component is MonoBehaviour) Send(component, "Awake");
      return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Its own and its descendants' components, depth first; inactive objects only when asked.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      var found = new List<T>();
      Collect(found, includeInactive);
      return found.ToArray();
    }

    void Collect<T>(List<T> found, bool includeInactive)
    {
      if (!activeSelf && !includeInactive) return;
      found.AddRange(components.OfType<T>());
      foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
    }

    internal GameObject Copy(Dictionary<Object, Object> copies)
    {
      var copy = new GameObject { name = name, activeSelf = activeSelf };
      copies[this] = copy;
      foreach (Component component in components)
      {
        var clone = (Component)component.Clone();
        clone.gameObject = copy;
        copy.components.Add(clone);
        copies[component] = clone;
        if (clone is Transform t)
        {
          copy.transform = t;
          t.parent = null;
          t.children = new List<Transform>();
        }
      }
      foreach (Transform child in transform.children)
        child.gameObject.Copy(copies).transform.SetParent(copy.transform, false);
      return copy;
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
  }

  public class MonoBehaviour : Component { }

  /// <summary>
  /// Positions add up through the parents; scale and rotation are kept but not applied.
  /// </summary>
  public class Transform : Component
  {
    internal List<Transform> children = new List<Transform>();
    public Vector3 localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;

    public Transform parent { get; internal set; }

    /// <summary>
    /// worldPositionStays is ignored, so local values never change. Unity keeps them unchanged only
    /// when it is false.
    /// </summary>
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
      parent?.children.Remove(this);
      parent = newParent;
      newParent?.children.Add(this);
    }

    /// <summary>
    /// Only a direct child's exact name matches here. Unity also accepts a path separated by
    /// slashes.
    /// </summary>
    public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

    public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
      if (parent == null) return;
      parent.children.Remove(this);
      parent.children.Insert(Math.Min(index, parent.children.Count), this);
    }

    internal virtual Vector3 Position => parent != null ? parent.Position : default;

    public Vector3 InverseTransformPoint(Vector3 point)
    {
      Vector3 origin = Position;
      return new Vector3(point.x - origin.x, point.y - origin.y, point.z - origin.z);
    }
  }

  public class RectTransform : Transform
  {
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta = new Vector2(100f, 100f);
    public Vector2 anchoredPosition;

    Rect ParentRect => parent is RectTransform p ? p.rect : default;

    /// <summary>
    /// In its own space, the pivot at the origin; the anchors stretch it with the parent.
    /// </summary>
    public Rect rect
    {
      get
      {
        Rect p = ParentRect;
        float width = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x);
        float height = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
        return new Rect(-pivot.x * width, -pivot.y * height, width, height);
      }
    }

    /// <summary>
    /// The pivot's position: the parent's, plus the anchor point in the parent's rect, plus
    /// anchoredPosition.
    /// </summary>
    internal override Vector3 Position
    {
      get
      {
        Vector3 origin = parent != null ? parent.Position : default;
        Rect p = ParentRect;
        float x = p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) + anchoredPosition.x;
        float y = p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) + anchoredPosition.y;
        return new Vector3(origin.x + x, origin.y + y, origin.z);
      }
    }

    public Vector2 offsetMin
    {
      get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
      set
      {
        Vector2 old = offsetMin;
        float dx = value.x - old.x, dy = value.y - old.y;
        sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
        anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x), anchoredPosition.y + dy * (1f - pivot.y));
      }
    }

    public Vector2 offsetMax
    {
      get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
      set
      {
        Vector2 old = offsetMax;
        float dx = value.x - old.x, dy = value.y - old.y;
        sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
        anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x, anchoredPosition.y + dy * pivot.y);
      }
    }

    /// <summary>
    /// Bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    public void GetWorldCorners(Vector3[] corners)
    {
      Vector3 o = Position;
      Rect r = rect;
      corners[0] = new Vector3(o.x + r.x, o.y + r.y, o.z);
      corners[1] = new Vector3(o.x + r.x, o.y + r.yMax, o.z);
      corners[2] = new Vector3(o.x + r.xMax, o.y + r.yMax, o.z);
      corners[3] = new Vector3(o.x + r.xMax, o.y + r.y, o.z);
    }
  }

  public struct Vector2
  {
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => default;
    public static Vector2 one => new Vector2(1f, 1f);
  }

  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 one => new Vector3(1f, 1f, 1f);
  }

  public struct Quaternion
  {
    public float x, y, z, w;

    public static Quaternion identity => new Quaternion { w = 1f };
  }

  public struct Rect
  {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    public float xMax => x + width;
    public float yMax => y + height;
  }

  public struct Color
  {
    public float r, g, b, a;

    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color clear => new Color(0f, 0f, 0f, 0f);
    public static Color white => new Color(1f, 1f, 1f, 1f);
  }

  public static class Mathf
  {
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
  }

  /// <summary>
  /// The keys a user may put in the cfg; the names are Unity's.
  /// </summary>
  public enum KeyCode
  {
    None, Backspace, Tab, Return, Escape, Space, Insert, Delete, Home, End, PageUp, PageDown,
    UpArrow, DownArrow, RightArrow, LeftArrow,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse3, Mouse4,
  }

  public class Texture2D : Object
  {
    public int width { get; }
    public int height { get; }

    public Texture2D(int width, int height) { this.width = width; this.height = height; }
  }

  public class Sprite : Object
  {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
      new Sprite { texture = texture, rect = rect, pivot = pivot };
  }
}

namespace UnityEngine.Events
{
  public delegate void UnityAction();

  public class UnityEvent
  {
    readonly List<UnityAction> listeners = new List<UnityAction>();

    public void AddListener(UnityAction call) => listeners.Add(call);

    public void Invoke()
    {
      foreach (UnityAction call in listeners.ToArray()) call();
    }
  }
}

namespace UnityEngine.UI
{
  public class Button : MonoBehaviour
  {
    public bool interactable = true;
    public ButtonClickedEvent onClick = new ButtonClickedEvent();

    public class ButtonClickedEvent : Events.UnityEvent { }
  }

  public class Image : MonoBehaviour
  {
    public Sprite sprite;
    public Color color = Color.white;
    public bool preserveAspect;
    public bool raycastTarget = true;
  }
}

namespace TMPro
{
  public class TMP_Text : UnityEngine.MonoBehaviour
  {
    public string text = "";
    public float fontSize = 36f;
    public float fontSizeMin = 18f;
    public float fontSizeMax = 72f;
    public bool enableAutoSizing;
  }
}
