using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Flies money, shemsh, gems and chips to their counters and shows floating "+N" infos. A flight
/// is one Balabar batch of pooled Balaro items; Balabar sends the completion chat of its type and
/// calls the caller's onFinish when the last item lands.
/// </summary>
public class Balabaran : MonoBehaviour
{
    public enum Type
    {
        Money,
        Shemsh,
        Gem,
        Time,
        casino,
        casinoChip
    }

    private static Balabaran _balabaran;

    public static Balabaran instance
    {
        get
        {
            if (_balabaran == null)
            {
                _balabaran = FindObjectOfType<Balabaran>();
            }
            return _balabaran;
        }
    }

    [Header("Counters (flight targets)")]
    public Transform moneyPosition;
    public Transform shemshPosition;
    public Transform gemPosition;
    public Transform casinoPosition;
    public Transform casinoChipPosition;

    [Header("Movement")]
    // Largest start slope of an item's parabola; each item takes a random slope in [-m, m].
    public float m = 1f;
    public float movingSpeed = 10f;
    public iTween.EaseType easeType = iTween.EaseType.linear;

    [Header("Pools (children carry Balaro; a pool that runs out grows)")]
    [SerializeField] private Transform _moneyItems;
    [SerializeField] private Transform _shemshItems;
    [SerializeField] private Transform _gemItems;
    [SerializeField] private Transform _casinoItems;
    [SerializeField] private Transform _casinoChipItems;

    [Header("Info texts (children carry InfoObjectBalabaran)")]
    [SerializeField] private Transform _infoItems;

    [Header("Items per flight")]
    [SerializeField] private int _maxItems = 10;
    [SerializeField] private int _maxBigPrizeItems = 20;

    private Dictionary<Type, Queue<Transform>> _pools;
    private Dictionary<Type, Vector3> _sourceScales;
    private List<Balabar> _balabars = new List<Balabar>();

    void Awake()
    {
        _pools = new Dictionary<Type, Queue<Transform>>();
        _sourceScales = new Dictionary<Type, Vector3>();
        foreach (Type type in Enum.GetValues(typeof(Type)))
        {
            Transform target = GetTarget(type);
            _sourceScales[type] = target != null ? target.localScale : Vector3.one;
            if (type != PoolType(type))
            {
                continue;
            }
            Queue<Transform> pool = new Queue<Transform>();
            Transform parent = GetPoolParent(type);
            for (int i = 0; parent != null && i < parent.childCount; i++)
            {
                pool.Enqueue(parent.GetChild(i));
            }
            _pools[type] = pool;
        }
    }

    /// <summary>
    /// Flies up to _maxItems items (or _maxBigPrizeItems when isBigPrize) from source to the counter
    /// of type. At least one item always flies, so the completion chat and onFinish always come.
    /// No caller names the fourth argument; the two callers passing true grant the largest amounts
    /// (a bought gem pack, a league chest), so it raises the item cap.
    /// </summary>
    public void BoroBala(Type type, Vector3 source, int count, bool isBigPrize = false, Action onFinish = null)
    {
        int items = Mathf.Clamp(count, 1, isBigPrize ? _maxBigPrizeItems : _maxItems);
        Transform target = GetTarget(type);
        // Balabar's parabola divides by the x distance, so a source straight below its counter is
        // moved a little aside.
        if (target != null && Mathf.Approximately(source.x, target.position.x))
        {
            source.x += 0.01f;
        }
        GetFreeBalabar().StartIt(type, source, onFinish, items);
    }

    public void GenerateInfo(Type type, Vector3 pos, int value)
    {
        GenerateInfo(type, pos, value > 0 ? "+" + value : value.ToString());
    }

    public void GenerateInfo(Type type, Vector3 pos, string value)
    {
        for (int i = 0; _infoItems != null && i < _infoItems.childCount; i++)
        {
            InfoObjectBalabaran info = _infoItems.GetChild(i).GetComponent<InfoObjectBalabaran>();
            if (info != null && !info.inUse)
            {
                info.StartIt(GetInfoSprite(type), value, pos);
                return;
            }
        }
        // The info text is decoration only; with every text in use this one is skipped.
        Debug.Log("No free InfoObjectBalabaran");
    }

    public Transform PopObject(Type type)
    {
        Queue<Transform> pool = _pools[PoolType(type)];
        if (pool.Count > 0)
        {
            return pool.Dequeue();
        }
        return CreateItem(type);
    }

    public void PushObject(Transform item, Type type)
    {
        _pools[PoolType(type)].Enqueue(item);
    }

    public Vector3 GetSourceScale(Type type)
    {
        return _sourceScales[type];
    }

    private Balabar GetFreeBalabar()
    {
        for (int i = 0; i < _balabars.Count; i++)
        {
            if (!_balabars[i].inUse)
            {
                return _balabars[i];
            }
        }
        // Each Balabar gets its own object: its final punch calls back by message on its object.
        GameObject go = new GameObject("Balabar" + _balabars.Count);
        go.transform.SetParent(transform);
        Balabar balabar = go.AddComponent<Balabar>();
        _balabars.Add(balabar);
        return balabar;
    }

    /// <summary>
    /// An empty pool grows by a bare image item (a Balaro needs an Image), kept under the pool.
    /// </summary>
    private Transform CreateItem(Type type)
    {
        Transform parent = GetPoolParent(PoolType(type));
        GameObject go = new GameObject(PoolType(type) + "Balaro");
        go.AddComponent<Image>();
        go.AddComponent<Balaro>();
        go.transform.SetParent(parent != null ? parent : transform);
        go.transform.localScale = Vector3.one;
        return go.transform;
    }

    /// <summary>
    /// Time has no counter of its own; like Balabar, it falls back to money.
    /// </summary>
    private Type PoolType(Type type)
    {
        return type == Type.Time ? Type.Money : type;
    }

    private Transform GetPoolParent(Type type)
    {
        switch (type)
        {
            case Type.Shemsh:
                return _shemshItems;
            case Type.Gem:
                return _gemItems;
            case Type.casino:
                return _casinoItems;
            case Type.casinoChip:
                return _casinoChipItems;
            default:
                return _moneyItems;
        }
    }

    private Transform GetTarget(Type type)
    {
        switch (type)
        {
            case Type.Shemsh:
                return shemshPosition;
            case Type.Gem:
                return gemPosition;
            case Type.casino:
                return casinoPosition;
            case Type.casinoChip:
                return casinoChipPosition;
            default:
                return moneyPosition;
        }
    }

    private Sprite GetInfoSprite(Type type)
    {
        switch (type)
        {
            case Type.Money:
                return SpriteProvider.instance.money;
            case Type.Shemsh:
                return SpriteProvider.instance.shemsh;
            case Type.Gem:
                return SpriteProvider.instance.gem;
            case Type.casino:
            case Type.casinoChip:
                return SpriteProvider.instance.casinoChip;
            default:
                return null;
        }
    }
}
