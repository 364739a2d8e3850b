/*
 * Plain data pairing a chat sender's username with the message text.
 */
using UnityEngine;

public class TwitchChatMessage
{
    public string username;
    public string message;
}
