/*
 * Holds the signed-in account's profile, filled from the Parse user after a successful login or
 * update.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Parse;

public class UserInfo
{
    public bool isVerified;
	public bool isUsernameChanged;
    public string email;
    public string username;
    public string realName;
	public string avatar_name;
	public System.Collections.ICollection AvatarsCollection;
}
