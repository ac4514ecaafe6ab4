using UnityEngine;

/// <summary>
/// Keeps the shaders labels draw with. Labels of plain fonts share FShader.DefaultShader. Shaders made
/// per SDF outline/shadow setting belonged to the renderer, which is not rebuilt, and no font in the
/// metrics file is an SDF font, so the default shader is the only one there is.
/// </summary>
public static class FFontMaterialManager
{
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
