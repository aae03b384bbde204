using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// Mirrors the sphere's texture horizontally, once, when the object starts.
/// </summary>
public class SphereMirror : MonoBehaviour {

    // Use this for initialization
    void Start () {
        // mesh.uv returns a copy of the array, so the edited array must be assigned back below.
        var uvs = transform.GetComponent<MeshFilter>().mesh.uv;

        for (int i = 0; i < uvs.Length; i++)
        {
            // u becomes 1 - u, so 0.2 maps to 0.8; v is unchanged.
            uvs[i] = new Vector2(1 - uvs[i].x, uvs[i].y );
        }

        transform.GetComponent<MeshFilter>().mesh.uv = uvs;

    }

    // Update is called once per frame
    void Update () {
		
	}
}
