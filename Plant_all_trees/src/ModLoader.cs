using System;
using System.Threading;
using UnityEngine;

namespace Plant_all_trees
{
    public static class ModLoader
    {
        public static GameObject Load;

        /// <summary>
        /// Entry point for loading outside BepInEx; it waits ten seconds on a worker thread, then
        /// has the plugin object created on the main thread, which Main is called on.
        /// </summary>
        public static void Main(string[] args)
        {
            InitThreading();
        }

        public static void InitThreading()
        {
            SynchronizationContext mainThread = SynchronizationContext.Current;
            new Thread(delegate()
            {
                Thread.Sleep(10000);
                mainThread.Post(delegate { Init(); }, null);
            }).Start();
        }
                
        /// <summary>
        /// Builds a persistent host object with the plugin attached, so its Awake and Update run
        /// without BepInEx loading it.
        /// </summary>
        public static void Init()
        {
            Load = new GameObject("Plant_all_trees");
            Load.AddComponent<Plant_all_trees>();
            UnityEngine.Object.DontDestroyOnLoad(Load);
        }
    }
}
