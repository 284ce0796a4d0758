// Stand-in for LINQ to GameObject: Descendants and Ancestors, inactive objects included.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Linq
{
    public static class GameObjectExtensions
    {
        /// <summary>Every object below, depth first.</summary>
        public static IEnumerable<GameObject> Descendants(this GameObject origin)
        {
            foreach (var child in origin.transform.children.ToArray())
            {
                yield return child.gameObject;
                foreach (var d in Descendants(child.gameObject)) yield return d;
            }
        }

        /// <summary>The parent, its parent and so on up to the root.</summary>
        public static IEnumerable<GameObject> Ancestors(this GameObject origin)
        {
            for (var t = origin.transform.parent; t != null; t = t.parent) yield return t.gameObject;
        }
    }
}
