using UnityEngine;

/// <summary>
/// Empty MonoBehaviour that holds no response fields.
/// </summary>
public class EditUserProfileResponModel : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
