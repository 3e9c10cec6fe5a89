using UnityEngine;
using Unity.Netcode;

public class FlingCounter : Counter
{
    /// <summary>
    /// Found by tag in Awake; OnDestroy assumes the lookup succeeded.
    /// </summary>
    private FlingMutator flingMutator = null;



    /* Methods */

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Notify the fling mutator that this counter has been destroyed.
        flingMutator.FlingCounterDestroyed();
    }



    /* Functions */

    protected override void Awake()
    {
        base.Awake();

        // Find & cache a reference to the fling mutator.
        flingMutator = GameObject.FindGameObjectWithTag
            (UnityTag.FlingMutator.ToString()).GetComponent<FlingMutator>();
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Contacts are only passed to the base handler on the host or offline while no fling is in
    /// progress; otherwise they are dropped rather than queued.
    /// </summary>
    protected override void OnTriggerEnter2D(Collider2D other)
    {
        // A joining client takes its counters' cells from the host.
        if (MatchmakingSystem.IsJoiningClient)
        {

        }
        // While a fling is in progress, this counter claims no cell.
        else if (!flingMutator.FlingInProgress)
        {
            base.OnTriggerEnter2D(other);
        }
    }

    /// <summary>
    /// Every stationary check also tells the fling mutator to stop flinging, so a fling ends as
    /// soon as the base reports no movement.
    /// </summary>
    protected override bool IsStationary()
    {
        if (base.IsStationary())
        {
            // Notify the fling mutator when this counter has stopped moving.
            flingMutator.StopFlinging();
            return true;
        }
        else return false;
    }
}
