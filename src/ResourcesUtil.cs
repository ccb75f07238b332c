/*
 * Builds Resources paths under the Prefabs or Art folders and loads them through CachingResources,
 * passing a type only when one is given.
 */
using UnityEngine;
using System;

public static class ResourcesUtil {

    public static string PrefabResourcePath = "Prefabs";
    public static string ArtResourcePath = "Art";

    static UnityEngine.Object Load(string path, System.Type systemTypeInstance = null)
    {
        if (systemTypeInstance != null) return CachingResources.Load(path, systemTypeInstance);

        return CachingResources.Load(path);
    }

    public static UnityEngine.Object LoadPrefab (string name, System.Type systemTypeInstance = null) {
        // LoadPrefab("Hero") loads "Prefabs/Hero", and LoadArt does the same under "Art".
        return Load(PrefabResourcePath+"/"+name, systemTypeInstance);
    }
   
    public static UnityEngine.Object LoadArt (string name, System.Type systemTypeInstance = null) {
        return Load(ArtResourcePath+"/"+name, systemTypeInstance);
    }
    
    
    
}
