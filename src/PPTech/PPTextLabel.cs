// A text label of the battle and offer indicators.
public class PPTextLabel : PPTextMesh
{
}
