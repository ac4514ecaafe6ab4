/// <summary>
/// What a tag does when its animation reaches it (FAnimTag.TagType): play a sound set, strike,
/// spawn an effect, or call a method of the responder by name.
/// </summary>
public enum AnimTagTypes
{
	Sound,
	Attack,
	Spawn,
	CallMethod,
}
