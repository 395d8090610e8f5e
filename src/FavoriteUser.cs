/*
 * Plain data record of one favourite contact: user id, label and comment.
 */
using UnityEngine;

public class FavoriteUser
{
    public string user_id;
    public string label;
    public string comment; 
}
