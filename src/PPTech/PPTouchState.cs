// The phase of a touch as the layers show it: Begin in the frame it comes down, Move while it is
// held (moved or not), End in the frame it is lifted, Cancel once cancelled (until it is lifted).
public enum PPTouchState
{
	Begin,
	Move,
	End,
	Cancel,
}
