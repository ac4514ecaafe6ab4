using UnityEngine;

/// <summary>
/// A named image in a texture atlas: its size in points and the texture coordinates of its corners.
/// The game's art is missing, so every element is a blank placeholder covering its whole texture.
/// </summary>
public class FAtlasElement
{
    public string Name;
    public Vector2 sourceSize;

    public Vector2 uvTopLeft;
    public Vector2 uvTopRight;
    public Vector2 uvBottomRight;
    public Vector2 uvBottomLeft;

    public FAtlasElement(string name, Vector2 size)
    {
        Name = name;
        sourceSize = size;

        uvTopLeft = new Vector2(0.0f, 1.0f);
        uvTopRight = new Vector2(1.0f, 1.0f);
        uvBottomRight = new Vector2(1.0f, 0.0f);
        uvBottomLeft = new Vector2(0.0f, 0.0f);
    }
}
