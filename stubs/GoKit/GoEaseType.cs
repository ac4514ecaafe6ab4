// Replacement of the tween library, written from its callers: the easing curves a tween can follow.

/// <summary>
/// The shape of a tween's progress over its time. GoTween.ease gives the curve's value.
/// </summary>
public enum GoEaseType
{
	Linear,
	QuadIn,
	QuadOut,
	QuadInOut,
	QuintInOut,
	SineIn,
	SineInOut,
	ExpoOut,
	BackIn,
	BackOut,
	ElasticOut
}
