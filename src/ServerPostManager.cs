/*
 * Keeps server posts in a hashtable and looks one up by an integer key.
 */
using UnityEngine;
using System.Collections;
using solmetoTool;
using LitJson;

public class ServerPostManager
{
    public string version;
    public static ServerPostManager instance;

    public Hashtable ServerPostList;

    public ServerPost GetServerPost(int i)
    {
        // The lookup boxes i as an int, so a post stored under a string or long key is not found
        // and null is returned.
        if (ServerPostList.ContainsKey(i))
        {
            ServerPost post = (ServerPost)ServerPostList[i];
            return post;
        }
        return null;
    }
}
