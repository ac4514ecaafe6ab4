/// <summary>
/// What an animation tells when it reaches one of its tags (FItem: sounds, attacks, spawned effects,
/// methods called by name). FNodeActionPlayAnimType fires the tags of the animation it plays.
/// </summary>
public interface IAnimTagResponder
{
	void FireTag(FAnimTag tag);
}
