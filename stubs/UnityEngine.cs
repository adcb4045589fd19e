// Stand-in for Unity's engine types: only the members that the mod calls, as plain data and a
// plain object hierarchy; nothing is drawn or animated.
namespace UnityEngine
{
    public readonly record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color clear => new(0, 0, 0, 0);
        public static Color white => new(1, 1, 1);
    }

    public readonly record struct Vector2(float x, float y);

    public readonly record struct Rect(float x, float y, float width, float height)
    {
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public enum FontStyle { Normal, Bold }

    public class GameObject
    {
        private readonly List<Component> m_components = new();

        public string name;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        internal IEnumerable<Component> Components => m_components;

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        /// <summary>On this object and all below it; nothing here is inactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => m_components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public void SetParent(Transform parent)
        {
            parent.children.Add(this);
        }
    }

    public class MonoBehaviour : Component;

    public class Animator : Component
    {
        public float speed = 1f;

        /// <summary>The triggers it was given, in order, for the game and tests to read.</summary>
        public List<string> Triggers { get; } = new();

        public void SetTrigger(string name) => Triggers.Add(name);
    }
}
