// Stand-in for UnityEngine's object model (Object, GameObject, Transform, Component, Behaviour,
// MonoBehaviour): a plain hierarchy of game objects and components with Unity's null semantics,
// activation and lifecycle calls. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        // Every live object, so that loaded assets can be found by type and name.
        private static readonly HashSet<Object> s_loaded = new HashSet<Object>();
        private string _name = string.Empty;
        private bool _destroyed;

        public Object()
        {
            lock (s_loaded)
            {
                s_loaded.Add(this);
            }
        }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        // A destroyed object compares equal to null and is false as a bool, as in Unity.
        public static implicit operator bool(Object? obj) => obj is not null && !obj._destroyed;

        public static bool operator ==(Object? a, Object? b) => a ? ReferenceEquals(a, b) : !b;

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        /// <summary>
        /// Equals is by reference only, so a destroyed object's Equals(null) is false here, whereas
        /// Unity's Equals, like ==, treats a destroyed object as null.
        /// </summary>
        public override bool Equals(object? other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        internal static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            lock (s_loaded)
            {
                return s_loaded.OfType<T>().ToArray();
            }
        }

        /// <summary>Destroys at once; OnDestroy runs on behaviours that woke.</summary>
        public static void Destroy(Object? obj)
        {
            if (!obj)
            {
                return;
            }
            obj!.OnDestroyed();
            obj._destroyed = true;
            lock (s_loaded)
            {
                s_loaded.Remove(obj);
            }
        }

        /// <summary>Destroys every live object; the host clears the world with it.</summary>
        internal static void DestroyAll()
        {
            foreach (Object obj in FindObjectsOfTypeAll<Object>())
            {
                Destroy(obj);
            }
        }

        private protected virtual void OnDestroyed()
        {
        }

        /// <summary>
        /// Copies the whole hierarchy with its components. Engine and game components keep all
        /// their fields; a plugin's MonoBehaviour keeps its public and [SerializeField] fields.
        /// References inside the hierarchy point at the copies. The copy wakes if it is active.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform? parent = null, bool instantiateInWorldSpace = false)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var components = new List<Component>();
            GameObject copy = CloneTree(original, map, components);
            copy.name = original.name + "(Clone)";
            foreach (Component source in components)
            {
                CopyFields(source, (Component)map[source], map);
            }
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<Component> components)
        {
            var copy = new GameObject(source.name, source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.Components)
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true)!;
                copy.Attach(clone);
                map[component] = clone;
                components.Add(component);
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                CloneTree(source.transform.GetChild(i).gameObject, map, components).transform.Attach(copy.transform);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type? type = source.GetType(); type != typeof(Behaviour) && type != typeof(Component); type = type!.BaseType)
            {
                foreach (FieldInfo field in type!.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every public field is copied whatever its type, and a list, array,
                    // dictionary or EffectList is shared with the source rather than duplicated;
                    // Unity serializes fields, so its clone gets its own lists and arrays, and it
                    // skips [NonSerialized] fields and types it cannot serialize.
                    if (type.Assembly == engine || field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        object? value = field.GetValue(source);
                        field.SetValue(target, value != null && map.TryGetValue(value, out object? mapped) ? mapped : value);
                    }
                }
            }
            if (source is Behaviour behaviour)
            {
                ((Behaviour)target).EnabledRaw = behaviour.EnabledRaw;
            }
        }
    }

    public enum PrimitiveType
    {
        Sphere
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            transform = new Transform();
            transform.gameObject = this;
        }

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal IReadOnlyList<Component> Components => _components.ToArray();

        /// <summary>
        /// Only a MeshRenderer and a plain Collider are added; Unity also adds a MeshFilter holding
        /// the primitive's mesh and uses a SphereCollider for a sphere.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>();
            primitive.AddComponent<Collider>();
            return primitive;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true)!;
            Attach(component);
            Refresh();
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        internal void Detach(Component component) => _components.Remove(component);

        public T? GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component) where T : class
        {
            component = GetComponent<T>()!;
            return component != null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(_components.OfType<T>());
                for (int i = 0; i < transform.childCount; i++)
                {
                    found.AddRange(transform.GetChild(i).gameObject.GetComponentsInChildren<T>(includeInactive));
                }
            }
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            _activeSelf = value;
            Refresh();
        }

        /// <summary>Brings every behaviour below this object in line with its active state.</summary>
        internal void Refresh()
        {
            foreach (Behaviour behaviour in Components.OfType<Behaviour>())
            {
                behaviour.Refresh();
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Refresh();
            }
        }

        private protected override void OnDestroyed()
        {
            foreach (Component component in Components)
            {
                Destroy(component);
            }
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            transform.Attach(null);
            Destroy(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) where T : class => gameObject.TryGetComponent(out component);

        private protected override void OnDestroyed()
        {
            if (this is not Transform)
            {
                gameObject.Detach(this);
            }
        }
    }

    public sealed class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform? parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        /// <summary>Finds a descendant by a path of child names such as "a/b".</summary>
        public Transform? Find(string path)
        {
            Transform? current = this;
            foreach (string part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(child => child.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored: local position, rotation and scale stay as they are,
            // where Unity with true adjusts them to keep the world pose.
            Attach(newParent);
            gameObject.Refresh();
        }

        internal void Attach(Transform? newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        private bool _awake;
        private bool _live;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Refresh();
            }
        }

        internal bool EnabledRaw
        {
            get => _enabled;
            set => _enabled = value;
        }

        // Awake on the first activation, then OnEnable and OnDisable as the behaviour starts and
        // stops running, each called by name like Unity's messages.
        internal void Refresh()
        {
            if (!this || !gameObject.activeInHierarchy)
            {
                if (_live)
                {
                    _live = false;
                    SendMessage("OnDisable");
                }
                return;
            }
            if (!_awake)
            {
                _awake = true;
                SendMessage("Awake");
            }
            if (_enabled != _live)
            {
                _live = _enabled;
                SendMessage(_live ? "OnEnable" : "OnDisable");
            }
        }

        private protected override void OnDestroyed()
        {
            if (_live)
            {
                _live = false;
                SendMessage("OnDisable");
            }
            if (_awake)
            {
                SendMessage("OnDestroy");
            }
            base.OnDestroyed();
        }

        /// <summary>
        /// Only Awake, OnEnable, OnDisable and OnDestroy are ever sent; Start, Update and Unity's
        /// other per-frame messages never run here.
        /// </summary>
        private void SendMessage(string method)
        {
            for (Type? type = GetType(); type != null && type != typeof(Behaviour); type = type.BaseType)
            {
                MethodInfo? message = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (message != null)
                {
                    try
                    {
                        message.Invoke(this, null);
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        // An exception in a message reaches whoever set it off, such as
                        // AddComponent, SetActive or Destroy; Unity logs it and carries on.
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
