// A component on a camera that adjusts it once PPGraphicsCore has configured the cameras.
public interface IPPGraphicsCoreConfigurable
{
	void OnCoreConfigured(PPGraphicsCore core);
}
