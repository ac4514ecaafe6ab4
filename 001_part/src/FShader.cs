/// <summary>
/// A shader quads are drawn with. Nothing is drawn (the renderer is not rebuilt), so a shader is only
/// its name; plain fonts, sprites and lines all use the default one.
/// </summary>
public class FShader
{
    public static readonly FShader DefaultShader = new FShader("Default");

    public readonly string Name;

    public FShader(string name)
    {
        Name = name;
    }
}
