using UnityEngine;
using static Counter;

//Legacy code from 0.3.1, something that I am moving away from. It still works, that's great, but it's just, primitive. 
public class BombCounter : Counter
{
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
    /// <summary>
    /// Used on spawn, as it seems Start is too late for most things.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Needs an object tagged BombMutator with that component at spawn, or GetComponent throws
        // on null.
        bombMutator = GameObject.FindGameObjectWithTag("BombMutator").GetComponent<BombMutator>();
    }
    /// <summary>
    /// Used shortly after Awake
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }
    BombMutator bombMutator = null;
}
