/// <summary>
/// How a CacheGameObject or CacheComponent looks for its target: on the base transform itself, by
/// name, by child name under the base transform, or by tag.
/// </summary>
public enum FindType
{
	Self,
	Find,
	FindChild,
	WithTag,
}
