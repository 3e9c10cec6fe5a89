/*
 * Holds an inspector-set option name and index, exposed through read-only properties.
 */
using UnityEngine;
using TMPro;

public class SelectionWheelOption : MonoBehaviour
{
    public string OptionName { get { return optionName; } private set { } }
    public int OptionIndex { get { return optionIndex; } private set { } }
    [SerializeField] private string optionName = null;
    [SerializeField] private int optionIndex = 0;
}
