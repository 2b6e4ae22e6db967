/*
 * Holds the lifeline kind assigned to a slot button, read when it is clicked.
 */
using UnityEngine;

public class LifeLineButton : MonoBehaviour {

    public LifeLineType LifeLine { get; set; }
}
