/// <summary>
/// Tags assigned to game objects in the editor; each member's name is the tag's exact text.
/// </summary>
public enum UnityTag
{
    FlingMutator
}
