using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resources.Load that keeps what it loaded, so an asset asked for again (a prefab instantiated
/// for every carousel entry) is looked up once.
/// </summary>
public static class CachedResources
{
    private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

    public static T Load<T>(string path) where T : Object
    {
        Object asset;
        string key = typeof(T).Name + ":" + path;
        if (!loaded.TryGetValue(key, out asset) || asset == null)
        {
            asset = Resources.Load<T>(path);
            loaded[key] = asset;
        }
        return asset as T;
    }
}
