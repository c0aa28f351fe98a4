/*
 * Keeps one parent object that is created lazily, inactive and persistent across scenes, and
 * clones GameObjects under it with a new name, so the clones stay inactive in the hierarchy.
 */
using UnityEngine;

namespace Plant_all_trees
{
    public static class Prefab
    {
        private static GameObject _parent;
        public static GameObject Parent
        {
            get
            {
                // Unity's null check also treats a destroyed parent as missing, so in that case a
                // new one is made.
                if (!_parent)
                {
                    _parent = new GameObject("ModdedPrefabs");
                    Object.DontDestroyOnLoad(_parent);
                    _parent.SetActive(false);
                }
                return _parent;
            }
        }

        public static GameObject InstantiateClone(this GameObject gameObject, string nameToSet)
        {
            var gameObjectClone = Object.Instantiate(gameObject, Parent.transform);
            gameObjectClone.name = nameToSet;
            return gameObjectClone;
        }
    }
}
