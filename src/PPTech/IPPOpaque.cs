// Anything whose opacity can be set: sprites, labels, controllers, faders.
public interface IPPOpaque
{
	float opacity { get; set; }
}
