/*
 * Callback carrying a single int value.
 */
using UnityEngine;

public delegate void IntDelegate(int data);
