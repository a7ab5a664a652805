/*
 * Callback carrying one untyped value.
 */
using UnityEngine;

public delegate void ObjectDelegate(object data);
