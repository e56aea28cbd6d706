// Layouts of the render texture for MainManager.SetRenderTexture(RenderType); the int overload takes a
// downsample index instead.
public enum RenderType
{
	vertical
}
