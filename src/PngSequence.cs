using UnityEngine;

/// <summary>
/// A frame-by-frame animation held as sprites; MenuController unloads it when other content loads.
/// </summary>
public class PngSequence : MonoBehaviour
{
    public Sprite[] sprites;
    public bool unloading;
}
