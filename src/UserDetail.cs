/*
 * Serializable user profile data, where profilePicUrl starts as an empty string rather than null.
 */
using System;

[Serializable]
public class UserDetail
{
    public string userName;
    public string userID;
    public string distID;
    public string profilePicUrl;
    public long userchips;

    public UserDetail()
    {
        profilePicUrl = string.Empty;
    }
}
