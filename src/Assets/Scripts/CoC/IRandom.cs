// A source of random values for battle logic.
public interface IRandom
{
    float value { get; }

    float Range(float min, float max);

    int Range(int min, int max);
}
