/*
 * Parameterless callback, plus a variant that receives a GameObject.
 */
using UnityEngine;

public delegate void VoidDelegate();
public delegate void VoidDelegateExt(GameObject gObj);
