/*
 * Callback carrying a success flag and an optional message.
 */
using UnityEngine;

public delegate void BoolDelegate(bool data, string message = null);
