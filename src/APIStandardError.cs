/*
 * Holds the numeric code and message carried by an API error reply.
 */
using UnityEngine;

public class APIStandardError
{
    public int code;
    public string msg;

}
