/// <summary>
/// The animations a figure can have; an animation's type ID (FAnimDefManager.GetAnimTypeID) is its
/// value here. Names in Resources/Data/AnimDefs.xml and in the code's PlayAnimation calls are these.
/// </summary>
public enum AnimTypes
{
	Idle,
	Loop,
	Attack,
	Victory,
	Defeat,
	Announce,
	Unlock,
}
