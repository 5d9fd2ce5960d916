// Stand-in for the Unity engine (UnityEngine): its object model of game objects, components,
// MonoBehaviours with coroutines, and transforms. Not Unity's code: only what the game calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// As in Unity, a destroyed object counts as false.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }

        /// <summary>
        /// Copies the whole object tree with its components. References inside the copy to
        /// objects of the copied tree point into the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = original.CopyTree(null, copies);
            foreach (var component in copies.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object reference && copies.TryGetValue(reference, out var inCopy))
                            field.SetValue(component, inCopy);
                    }
                }
            }
            // The rotation argument is ignored in this stub: the copy keeps the original's
            // eulerAngles, whereas Unity's Instantiate applies the given rotation.
            copy.transform.position = position;
            return copy;
        }

        public static void Destroy(Object o)
        {
            // Takes effect at once here, whereas Unity waits until the end of the frame.
            // Destroying a GameObject here only flags that object, while Unity also destroys its
            // components and children.
            o.destroyed = true;
            if (o is Component component)
                component.gameObject.components.Remove(component);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public string tag = "Untagged";
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>
        /// Deactivating stops the coroutines of every MonoBehaviour in the tree.
        /// </summary>
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent in this stub, unlike Unity, which calls them on the
            // behaviours whose active state the change turns on or off.
            activeSelf = value;
            if (!value)
            {
                foreach (var behaviour in Tree().SelectMany(g => g.components.OfType<MonoBehaviour>()))
                    behaviour.coroutines.Clear();
            }
        }

        internal IEnumerable<GameObject> Tree()
        {
            return new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));
        }

        internal GameObject CopyTree(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.position = transform.position;
            copy.transform.eulerAngles = transform.eulerAngles;
            copy.transform.SetParent(parent);
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                var clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (var child in transform.children)
                child.gameObject.CopyTree(copy.transform, copies);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
    }

    /// <summary>
    /// Engine.Frame calls Start once, then Update each frame, found by name as Unity does, and
    /// resumes the coroutines; `yield return null` waits one frame.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(System.Type, string), MethodInfo> messages = new Dictionary<(System.Type, string), MethodInfo>();
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        internal bool isActiveAndEnabled
        {
            get { return enabled && this && gameObject.activeInHierarchy; }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            if (routine.MoveNext())
                coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutines.Remove(coroutine);
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return gameObject.Tree().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        internal void SendMessage(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                messages[key] = method;
            }
            method?.Invoke(this, null);
        }

        internal void ResumeCoroutines()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && !coroutine.routine.MoveNext())
                    coroutines.Remove(coroutine);
            }
        }

        internal override Component Clone()
        {
            var clone = (MonoBehaviour)base.Clone();
            clone.started = false;
            clone.coroutines = new List<Coroutine>();
            return clone;
        }
    }

    /// <summary>
    /// Holds the world position; moving a transform moves its children with it.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        Vector3 worldPosition;
        /// <summary>
        /// A plain field in this stub: setting it turns nothing, while in Unity rotating a
        /// transform also rotates and moves its children.
        /// </summary>
        public Vector3 eulerAngles;
        public Transform parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return worldPosition; }
            set
            {
                var offset = value - worldPosition;
                worldPosition = value;
                foreach (var child in children)
                    child.position += offset;
            }
        }

        /// <summary>
        /// Keeps the world position, as Unity's default does.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }
}
