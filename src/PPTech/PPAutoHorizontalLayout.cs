// A horizontal layout that keeps the gaps its children had when it was first used.
public class PPAutoHorizontalLayout : PPHorizontalLayout
{
	float[] _snapshot;

	public float[] snapshot { get { return _snapshot ?? (_snapshot = Snapshot()); } }

	void Awake()
	{
		_snapshot = Snapshot();
	}

	public void Layout()
	{
		LayoutCenter(snapshot);
	}
}
