using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The script on the timeline's event prefab. It keeps one slot's events, shows their icons on its
/// child images in order, and runs their actions when the slot leaves the front of the timeline.
/// </summary>
public class TimelineEventGroup : NetworkBehaviour
{
    private TimelineEvent[] events = new TimelineEvent[0];

    /// <summary>
    /// Keeps the events and shows their icons. Joining clients don't run the timeline, so the host
    /// sends them the icon indexes.
    /// </summary>
    public void SetEvents(params TimelineEvent[] newEvents)
    {
        events = newEvents;
        ShowIcons(events.Select(timelineEvent => timelineEvent.EventIcon).ToArray());

        if (MatchmakingSystem.IsHostClient)
            SetIconsClientRpc(events.Select(timelineEvent => timelineEvent.IconIndex).ToArray());
    }

    public void ExecuteEvents()
    {
        foreach (TimelineEvent timelineEvent in events)
            timelineEvent.ExecuteEvent();
    }

    [ClientRpc]
    private void SetIconsClientRpc(int[] iconIndexes)
    {
        // The host has already shown its icons in SetEvents.
        if (MatchmakingSystem.IsHostClient)
            return;

        Sprite[] eventIcons = GameObject.FindGameObjectWithTag("Timeline").GetComponent<Timeline>().EventIcons;
        ShowIcons(iconIndexes.Select(iconIndex => eventIcons[iconIndex]).ToArray());
    }

    /// <summary>
    /// Child images past the number of icons are hidden.
    /// </summary>
    private void ShowIcons(Sprite[] icons)
    {
        Image[] images = GetComponentsInChildren<Image>().Where(image => image.gameObject != gameObject).ToArray();
        for (int i = 0; i < images.Length; i++)
        {
            images[i].enabled = i < icons.Length;
            if (i < icons.Length)
                images[i].sprite = icons[i];
        }
    }
}
