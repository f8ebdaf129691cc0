/// <summary>
/// A shape of the GL3 hit tests (GL3Line, GL3Rect, GL3Sphere) that can copy itself.
/// </summary>
public interface GL3IShape
{
	GL3IShape Clone();
}
