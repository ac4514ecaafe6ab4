/*
 * Plain data holder pairing a GameObject with its prefab, anchor offset, animation definition and
 * canonical size.
 */
using UnityEngine;

public class FGOTreeInstance
{
    public Vector2 mCanonicalSize = new Vector2(-1, 1);
    public GameObject Base { get; set; }
    public GameObject BasePrefab { get; set; }
    public Vector2 AnchorOffset { get; set; }
    public FAnimDef AnimDef { get; set;}

    /// <summary>
    /// Reads and writes the public field mCanonicalSize directly, so both routes share one value,
    /// which starts at (-1, 1).
    /// </summary>
    public Vector2 CanonicalSize { get { return mCanonicalSize; } set { mCanonicalSize = value; } }

}
