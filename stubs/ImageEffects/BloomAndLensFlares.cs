// Stand-in for the Standard Assets image effect BloomAndLensFlares: a component that keeps its
// shaders and settings and draws nothing.
using UnityEngine;

public class BloomAndLensFlares : MonoBehaviour
{
	public float bloomIntensity = 1.0f;
	public int bloomBlurIterations = 2;

	public Shader lensFlareShader;
	public Shader vignetteShader;
	public Shader separableBlurShader;
	public Shader addBrightStuffOneOneShader;
	public Shader screenBlendShader;
	public Shader hollywoodFlaresShader;
	public Shader brightPassFilterShader;
}
