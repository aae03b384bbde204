/*
 * Request body for an SMS verification code: phone, device id and action.
 */
using UnityEngine;

public class SMSVerifyRequestModel
{
    public string phone;
    public string deviceId;
    public string action;
}
