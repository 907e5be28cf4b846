using UnityEngine;


/// <summary>
/// Being a MonoBehaviour, it must stay in a file named after the class to be attachable in the
/// editor.
/// </summary>
public class ReferencedFrom : MonoBehaviour {
    // Just used as reference that one class comes from another one, doesn't have any functionality.
}
