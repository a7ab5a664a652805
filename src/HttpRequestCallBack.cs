/*
 * Callback receiving an HTTP result, whatever type the request produced.
 */
using UnityEngine;

public delegate void HttpRequestCallBack (object data);
