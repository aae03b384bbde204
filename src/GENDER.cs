/// <summary>
/// The values are the gender dropdown's option indices.
/// </summary>
public enum GENDER
{
    none,
    male,
    female
}
