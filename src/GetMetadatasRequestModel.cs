/// <summary>
/// Request body naming the metadata ids to fetch, as a string array.
/// </summary>
public class GetMetadatasRequestModel
{
    public string[] id;
}
