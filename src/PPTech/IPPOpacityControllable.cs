// What a PPOpacityController passes its effective opacity down to.
public interface IPPOpacityControllable
{
	void ControllerOpacityChanged(float value);
}
