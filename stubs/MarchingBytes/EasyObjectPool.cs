// Stand-in for MarchingBytes' EasyObjectPool plug-in, written from the game's calls: pools of
// inactive copies of prefabs, filled at Start.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MarchingBytes
{
    [Serializable]
    public class PoolInfo
    {
        public string poolName;
        public GameObject prefab;
        public int poolSize;
        public bool fixedSize;
    }

    public class EasyObjectPool : MonoBehaviour
    {
        public PoolInfo[] poolInfo;
        Dictionary<string, Stack<GameObject>> available = new Dictionary<string, Stack<GameObject>>();
        Dictionary<GameObject, string> poolOf = new Dictionary<GameObject, string>();

        void Start()
        {
            foreach (var info in poolInfo)
            {
                available[info.poolName] = new Stack<GameObject>();
                for (int i = 0; i < info.poolSize; i++)
                    ReturnObjectToPool(NewCopy(info));
            }
        }

        GameObject NewCopy(PoolInfo info)
        {
            var copy = Instantiate(info.prefab, info.prefab.transform.position, Quaternion.identity);
            poolOf[copy] = info.poolName;
            return copy;
        }

        /// <summary>
        /// An inactive copy, placed and made active; a new copy when none is left, or null when a
        /// fixed-size pool is empty.
        /// </summary>
        public GameObject GetObjectFromPool(string poolName, Vector3 position, Quaternion rotation)
        {
            var info = Array.Find(poolInfo, p => p.poolName == poolName);
            GameObject copy;
            if (available[poolName].Count > 0)
                copy = available[poolName].Pop();
            else if (info.fixedSize)
                return null;
            else
                copy = NewCopy(info);
            copy.transform.position = position;
            copy.SetActive(true);
            return copy;
        }

        /// <summary>
        /// Deactivates the object and keeps it for reuse; one that no pool made is only deactivated.
        /// </summary>
        public void ReturnObjectToPool(GameObject copy)
        {
            copy.SetActive(false);
            if (poolOf.TryGetValue(copy, out var poolName))
                available[poolName].Push(copy);
        }
    }
}
