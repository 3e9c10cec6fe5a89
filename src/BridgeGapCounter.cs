using UnityEngine;
using static Counter;

//Legacy code from 0.3.1, something that I am moving away from. It still works, that's great, but it's just, primitive. 
public class BridgeGapCounter : Counter
{
    /// <summary>
    /// Used shortly after Awake
    /// </summary>
    protected override void Start()
    {
        // Keeps the base counter start-up.
        base.Start();
    }
}
