// Stand-in for the Unity engine: objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. A GameObject holds its Transform first and its other
    /// components after it. Activation, destruction and cloning walk the transform tree and pass
    /// each component to Host.Wake or Host.Sleep. Instantiate clones a whole tree and points
    /// references inside it at the copies.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; } = "";

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object o) { return o is Object other && this == other; }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives only the name, unlike Unity, which appends the type in brackets.
        /// </summary>
        public override string ToString() { return name; }

        /// <summary>
        /// Destruction takes effect at once here, whereas Unity defers it to the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.Clone(null);
            if (original is Component c) return (T)(Object)c.gameObject.Clone(null).GetComponent(c.GetType());
            if (original is Mesh mesh) return (T)(Object)mesh.Clone();
            if (original is Material mat) return (T)(Object)new Material(mat);
            // Any original other than a GameObject, Component, Mesh or Material throws here, while
            // Unity can also instantiate other objects, such as ScriptableObjects.
            throw new NotSupportedException("Instantiate of " + original.GetType().Name);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject clone = source.Clone(parent, position, rotation);
            return original is Component ? (T)(Object)clone.GetComponent(original.GetType()) : (T)(Object)clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            Host.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform.parent;
                return active && !destroyed && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        // A prefab, and everything under it, is an asset: its scripts get no messages.
        internal bool inScene
        {
            get
            {
                Transform t = transform;
                while (t.parent != null) t = t.parent;
                return !t.gameObject.isPrefab && !destroyed;
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new[] { rc.m_Type0, rc.m_Type1 })
                    if (required != null && GetComponent(required) == null) AddComponent(required);

            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            // The component gets a copy of the name, so renaming the GameObject later leaves it
            // unchanged, unlike Unity, where a component's name is its GameObject's name.
            c.name = name;
            components.Add(c);
            if (activeInHierarchy && inScene) Host.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            if (!inScene) return;
            if (!was && activeInHierarchy) ForEachInTree(g => { foreach (Component c in g.components.ToArray()) Host.Wake(c); });
            else if (was && !activeInHierarchy) ForEachInTree(g => { foreach (Component c in g.components.ToArray()) Host.Sleep(c, true); });
        }

        internal void ForEachInTree(Action<GameObject> action)
        {
            action(this);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.ForEachInTree(action);
        }

        internal void RemoveComponent(Component c)
        {
            Host.Sleep(c, true);
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            ForEachInTree(g =>
            {
                foreach (Component c in g.components.ToArray()) Host.Sleep(c, true);
            });
            ForEachInTree(g =>
            {
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
                Host.objects.Remove(g);
            });
            transform.SetParent(null);
        }

        internal GameObject Clone(Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(map);
            clone.name = name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component source && !(source is Transform)) CopyFields(source, (Component)pair.Value, map);
            clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (clone.inScene && clone.activeInHierarchy)
                clone.ForEachInTree(g => { foreach (Component c in g.components.ToArray()) Host.Wake(c); });
            return clone;
        }

        GameObject CloneTree(Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(name);
            clone.active = active;
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            for (int i = 1; i < components.Count; i++)
            {
                Component c = (Component)Activator.CreateInstance(components[i].GetType());
                c.gameObject = clone;
                c.name = name;
                if (c is Behaviour b) b.enabled = ((Behaviour)components[i]).enabled;
                clone.components.Add(c);
                map[components[i]] = c;
            }
            foreach (Transform child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParent(clone.transform, false);
            return clone;
        }

        // Copies what Unity serializes: public fields and those marked SerializeField, and the
        // engine components' settings. A reference to an object inside the cloned tree points at
        // its clone.
        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                    object value = f.GetValue(source);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
                    else if (value is ICloneable && value is Array) value = ((Array)value).Clone();
                    f.SetValue(target, value);
                }
            }
            if (source is Renderer r) ((Renderer)target).sharedMaterial = r.sharedMaterial;
            if (source is MeshFilter mf) ((MeshFilter)target).sharedMesh = mf.sharedMesh;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value == m_Enabled) return;
                m_Enabled = value;
                if (gameObject == null || !gameObject.inScene || !gameObject.activeInHierarchy) return;
                if (value) Host.Wake(this);
                else Host.Sleep(this, false);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
        public void StopAllCoroutines() { Host.coroutines.RemoveAll(c => c.owner == this); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = Activator.CreateInstance<T>();
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}
