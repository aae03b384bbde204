/// <summary>
/// The names are the "type" strings of the lesson operations.
/// </summary>
public enum OperationsType
{
    none,
    image,
    audio,
    video,
    text,
    mc_text,
    mc_image,
    multiple
}
