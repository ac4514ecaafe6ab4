using UnityEngine;

/// <summary>
/// Keeps the shaders labels draw with. Labels of plain fonts share FShader.DefaultShader. Shaders made
/// per SDF outline/shadow setting belonged to the renderer, which is not rebuilt, so the default shader
/// is the only one there is, and an SDF label is given it too.
/// </summary>
public static class FFontMaterialManager
{
    /// <summary>
    /// The shader for a label of an SDF font with these settings: it asks again after each change of
    /// them, once it has released the shader it had.
    /// </summary>
    public static FShader GetFutileShader(FFontSDFInfo sdfInfo)
    {
        return FShader.DefaultShader;
    }

    /// <summary>
    /// A label gives its shader back, before its SDF settings change or when it is disposed. The
    /// default shader is shared and stays; any other shader was never handed out, which is logged.
    /// </summary>
    public static void ReleaseFutileShader(FShader shader, FFontSDFInfo sdfInfo)
    {
        if (shader != null && shader != FShader.DefaultShader)
        {
            Debug.LogError("FFontMaterialManager: a shader it never gave out was released: " + shader.Name);
        }
    }
}
