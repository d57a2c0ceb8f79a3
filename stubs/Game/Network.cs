// Stand-in of the host game: the network layer, all on this machine (ZNet, ZNetScene, ZNetView, ZDO).
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    // The id of this machine; every ZDO made here is owned by it.
    public const long LocalId = 1L;

    private void Awake()
    {
        instance = this;
    }

    public long GetUID()
    {
        return LocalId;
    }

    // Game time in seconds.
    public double GetTimeSeconds()
    {
        return Time.time;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    // Exact name; the last registered match wins.
    public GameObject GetPrefab(string name)
    {
        for (int i = m_prefabs.Count - 1; i >= 0; i--)
        {
            if (m_prefabs[i] != null && m_prefabs[i].name == name)
            {
                return m_prefabs[i];
            }
        }
        return null;
    }
}

public class ZNetView : MonoBehaviour
{
    // Set while a placement ghost is made, so its views get no ZDO.
    public static bool m_forceDisableInit;

    private ZDO m_zdo;
    private Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    private void Awake()
    {
        if (ZNet.instance != null && !m_forceDisableInit)
        {
            m_zdo = new ZDO(ZNet.instance.GetUID());
        }
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public bool IsOwner()
    {
        return m_zdo != null && m_zdo.IsOwner();
    }

    public void ClaimOwnership()
    {
        if (m_zdo != null && ZNet.instance != null)
        {
            m_zdo.SetOwner(ZNet.instance.GetUID());
        }
    }

    // Drops the ZDO and destroys the object.
    public void Destroy()
    {
        m_zdo = null;
        UnityEngine.Object.Destroy(gameObject);
    }

    public void Register(string name, Action<long> f)
    {
        m_functions[name] = (sender, args) => f(sender);
    }

    public void Register<T1, T2>(string name, Action<long, T1, T2> f)
    {
        m_functions[name] = (sender, args) => f(sender, (T1)args[0], (T2)args[1]);
    }

    // Goes to the ZDO's owner: run here at once when that is this machine; an owner elsewhere
    // is on no network here, so it never arrives.
    public void InvokeRPC(string name, params object[] parameters)
    {
        if (!IsOwner())
        {
            return;
        }
        Action<long, object[]> handler;
        if (!m_functions.TryGetValue(name, out handler))
        {
            Debug.LogWarning("ZNetView: no RPC named " + name + " on " + this.name);
            return;
        }
        handler(ZNet.instance != null ? ZNet.instance.GetUID() : ZNet.LocalId, parameters ?? new object[0]);
    }
}

public class ZDO
{
    private long m_owner;
    private readonly Dictionary<string, long> m_longs = new Dictionary<string, long>();
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();
    private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

    public ZDO(long owner)
    {
        m_owner = owner;
    }

    public void SetOwner(long owner)
    {
        m_owner = owner;
    }

    public bool IsOwner()
    {
        return ZNet.instance == null || m_owner == ZNet.instance.GetUID();
    }

    public long GetLong(string name, long defaultValue = 0L)
    {
        long value;
        return m_longs.TryGetValue(name, out value) ? value : defaultValue;
    }

    public int GetInt(string name, int defaultValue = 0)
    {
        int value;
        return m_ints.TryGetValue(name, out value) ? value : defaultValue;
    }

    public string GetString(string name, string defaultValue = "")
    {
        string value;
        return m_strings.TryGetValue(name, out value) ? value : defaultValue;
    }

    public bool GetBool(string name, bool defaultValue = false)
    {
        bool value;
        return m_bools.TryGetValue(name, out value) ? value : defaultValue;
    }

    public void Set(string name, long value)
    {
        m_longs[name] = value;
    }

    public void Set(string name, int value)
    {
        m_ints[name] = value;
    }

    public void Set(string name, string value)
    {
        m_strings[name] = value;
    }

    public void Set(string name, bool value)
    {
        m_bools[name] = value;
    }
}
