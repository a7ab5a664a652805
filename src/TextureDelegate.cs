/*
 * Callback receiving a loaded texture.
 */
using UnityEngine;

public delegate void TextureDelegate(Texture data);
