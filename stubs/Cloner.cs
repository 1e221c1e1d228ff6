// Stand-in for Unity's Instantiate: copies a GameObject with its children, components and serialised fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> serialisedFields = new Dictionary<Type, FieldInfo[]>();

        public static T Clone<T>(T original, Transform parent, bool worldPose, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                throw new ArgumentException("Instantiate copies GameObjects and their components");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component component && !(component is Transform))
                    CopyFields(component, (Component)pair.Value, map);
            }
            if (parent != null)
                copy.transform.SetParent(parent, false);
            if (worldPose)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            Host.Activated(copy);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActiveQuietly(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform sourceRect && copy.transform is RectTransform copyRect)
            {
                copyRect.anchorMax = sourceRect.anchorMax;
                copyRect.offsetMin = sourceRect.offsetMin;
                copyRect.offsetMax = sourceRect.offsetMax;
                copyRect.sizeDelta = sourceRect.sizeDelta;
            }
            foreach (Component component in source.components)
            {
                if (component is Transform || component.destroyed)
                    continue;
                // A new instance runs the field initialisers; serialised fields are copied afterwards.
                Component fresh = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(fresh);
                Host.Added(fresh, false);
                map[component] = fresh;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerialisedFields(source.GetType()))
                field.SetValue(target, CopyValue(field.GetValue(source), map));
        }

        /// <summary>Public fields and [SerializeField] ones, as Unity saves them.</summary>
        internal static FieldInfo[] SerialisedFields(Type type)
        {
            if (serialisedFields.TryGetValue(type, out FieldInfo[] cached))
                return cached;
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialised = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (serialised && !field.IsInitOnly)
                        fields.Add(field);
                }
            }
            cached = fields.ToArray();
            serialisedFields[type] = cached;
            return cached;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object reference)
                return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                {
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            return value;
        }
    }
}
