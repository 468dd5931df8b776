/*
 * Pools particle effects by Type so repeated plays reuse objects instead of creating new ones.
 * Awake fills one pool per type from the children already placed under that type's parent node.
 * PlayParticle takes the first pooled effect, or instantiates the type's prefab when the pool is
 * empty. It then moves the effect next to the target and plays it. When playback finishes, the
 * ParticleWType callback reparents the effect under its type's node and adds it back to that pool,
 * so pools grow as new effects are created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleManager : MonoBehaviour
{

    [SerializeField]
    [Header("Particle Prefabs For Instantiate")]
    private ParticleSystem _fireWork_Pref;
    [SerializeField]
    private ParticleSystem _moneyFall_Big_pref;
    [SerializeField]
    private ParticleSystem _moneyFall_Small_Pref;
    [SerializeField]
    private ParticleSystem _moneyFall_Medium_Pref;
    [SerializeField]
    private ParticleSystem _dollar_Pref;

    [SerializeField]
    [Header("Particle List Parent Node")]
    private Transform _fireWork;
    [SerializeField]
    private Transform _moneyFall_Big;
    [SerializeField]
    private Transform _moneyFall_Small;
    [SerializeField]
    private Transform _moneyFall_Medium;
    [SerializeField]
    private Transform _dollar;
    /// <summary>
    /// Each list is the idle pool for one Type. Entries are removed while playing and added back in
    /// OnParticleFinished.
    /// </summary>
    private List<ParticleWType> dollars = new List<ParticleWType>();

    private List<ParticleWType> fireWorks = new List<ParticleWType>();
    private List<ParticleWType> moneyFalls_Big = new List<ParticleWType>();
    private List<ParticleWType> moneyFalls_Small = new List<ParticleWType>();
    private List<ParticleWType> moneyFalls_Medium = new List<ParticleWType>();


    public enum Type
    {
        FireWork,
        MoneyFall_Small,
        MoneyFall_Medium,
        MoneyFall_Big,
        Dollar,
    }

    private static ParticleManager _instance;

    /// <summary>
    /// Finds the first ParticleManager in the scene on first access and caches it.
    /// </summary>
    public static ParticleManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ParticleManager>();
            }
            return _instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        MakeParticleList(_dollar, Type.Dollar, dollars);
        MakeParticleList(_fireWork, Type.FireWork, fireWorks);
        MakeParticleList(_moneyFall_Big, Type.MoneyFall_Big, moneyFalls_Big);
        MakeParticleList(_moneyFall_Small, Type.MoneyFall_Small, moneyFalls_Small);
        MakeParticleList(_moneyFall_Medium, Type.MoneyFall_Medium, moneyFalls_Medium);
    }

    /// <summary>
    /// An empty parent node leaves the pool empty, so the first play of that type instantiates a
    /// prefab. A child without a ParticleSystem only logs an error.
    /// </summary>
    private void MakeParticleList(Transform parentNode, Type currentType , List<ParticleWType> target )
    {
        List<ParticleSystem> list = null;
        if (parentNode.childCount <= 0)
        {
            return;
        }

        list = new List<ParticleSystem>();
        for (int i = 0; i < parentNode.childCount; i++)
        {
            ParticleSystem particle = parentNode.GetChild(i).GetComponent<ParticleSystem>();
            if (particle == null)
            {
                Debug.LogError("Objects under particle node should all be particle system");
            }
            list.Add(particle);
        }
        for (int i = 0; i < list.Count; i++)
        {
            ParticleWType wType = new ParticleWType(list[i], currentType);
            target.Add(wType);
        }
    }

    public void PlayParticle(Type type,Transform target , Vector3? position = null)
    {
        List<ParticleWType> list = null;
        // An unknown type leaves the list null.
        switch (type)
        {
            case Type.FireWork:
                list = fireWorks;
                break;
            case Type.MoneyFall_Small:
                list = moneyFalls_Small;
                break;
            case Type.MoneyFall_Medium:
                list = moneyFalls_Medium;
                break;
            case Type.MoneyFall_Big:
                list = moneyFalls_Big;
                break;
			case Type.Dollar:
				list = dollars;
				break;
            default:
                break;
        }
        Play(list, type, target, position);
    }

    private void Play(List<ParticleWType> particleList, Type targetType, Transform target, Vector3? position = null)
    {
        if (particleList.Count <= 0 || particleList == null)
        {
            CreateNewParticle(targetType, target, position);
        }
        else
        {
            // The first idle entry is taken out of the pool so it cannot be handed out twice while
            // it plays.
            ParticleWType particleWType = particleList[0];
            particleList.Remove(particleWType);
            UseExistingParticle(particleWType,target, position);
        }
    }
    /// <summary>
    /// Runs as the playback-finished callback. The effect returns under its type's parent node at
    /// local zero and becomes available again.
    /// </summary>
    private void OnParticleFinished(ParticleWType finishedParticle)
    {
        Transform parentNode = null;
        List<ParticleWType> target = null;
        switch (finishedParticle.type)
        {
            case Type.FireWork:
                parentNode = _fireWork;
                target = fireWorks;
                break;
            case Type.MoneyFall_Small:
                parentNode = _moneyFall_Small;
                target = moneyFalls_Small;
                break;
            case Type.MoneyFall_Medium:
                parentNode = _moneyFall_Medium;
                target = moneyFalls_Medium;
                break;
            case Type.MoneyFall_Big:
                parentNode = _moneyFall_Big;
                target = moneyFalls_Big;
                break;
			case Type.Dollar:
				parentNode = _dollar;
				target = dollars;
				break;
            default:
                break;
        }
        ChangeParentOfParticleWType(finishedParticle, parentNode , Vector3.zero);
        target.Add(finishedParticle);
    }

    private void ChangeParentOfParticleWType(ParticleWType particleWType , Transform parentNode , Vector3 localPosition , Vector3? position = null)
    {
        // SetParent keeps world scale by changing local scale, so the local scale is saved and
        // restored to keep the effect's own size under the new parent.
        Vector3 scale = particleWType.particle.transform.localScale;
        particleWType.particle.transform.SetParent(parentNode);
        particleWType.particle.transform.localScale = scale;
        // A given world position wins over the local position, for example when the effect should
        // appear at a point other than the target's.
        if (position.HasValue)
        {
            particleWType.particle.transform.position = position.Value;
        }
        else
        {
            particleWType.particle.transform.localPosition = localPosition;
        }
    }

    private void UseExistingParticle(ParticleWType particleWType, Transform target ,Vector3? position = null)
    {
        // The effect becomes a sibling of the target at the target's local position, unless a
        // world position override is passed.
        ChangeParentOfParticleWType(particleWType, target.parent, target.localPosition , position);
        particleWType.PlayIt(OnParticleFinished);
    }

    private void CreateNewParticle(Type targetType, Transform target , Vector3? position = null)
    {
        ParticleWType wType = null;
        ParticleSystem particle = null;
        switch (targetType)
        {
            case Type.FireWork:
                particle = _fireWork_Pref;
                break;
            case Type.MoneyFall_Small:
                particle = _moneyFall_Small_Pref;
                break;
            case Type.MoneyFall_Medium:
                particle = _moneyFall_Medium_Pref;
                break;
            case Type.MoneyFall_Big:
                particle = _moneyFall_Big_pref;
                break;
            case Type.Dollar:
                particle = _dollar_Pref;
                break;
            default:
                break;
        }

        // The new instance copies the prefab's rotation and starts at the target's world position.
        // UseExistingParticle then reparents it, plays it and hooks OnParticleFinished, so after
        // playing it joins the pool like any prebuilt effect.
        particle = Instantiate(particle, target.transform.position, particle.transform.rotation);
        wType = new ParticleWType(particle, targetType);
        UseExistingParticle(wType, target, position);
    }


}
