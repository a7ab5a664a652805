/*
 * Copies a sprite's pixels out of its shared atlas texture into a private texture, which
 * GetTextureData encodes as PNG bytes. Start looks up the sprite, its atlas entry, the atlas
 * texture and the parent AvatarUploader, then makes the copy once. A click hands this item to the
 * uploader as its selection. AddBorder works on the atlas texture itself, clearing the pixels
 * outside rounded corners of the sprite's rect.
 */
using UnityEngine;

public class AvatarItem : MonoBehaviour {

	UISprite sprite;
	UISpriteData spriteData;
	Texture2D mainTexture;
	Texture2D textureData;
	AvatarUploader uploader;
	public int radius = 10;
	public int rawX
	{
		get{
			return spriteData.x;
		}
	}
	/// <summary>
	/// spriteData.y is taken as counted from the top edge and turned into the bottom-up row that
	/// GetPixels uses: a 512-pixel-high atlas with a sprite at y 100 and height 64 gives 512 - 100
	/// - 64 = 348.
	/// </summary>
	public int rawY
	{
		get{
			int height = mainTexture.height - spriteData.y;
			height -= spriteData.height;
			return height;
		}
	}
	// Use this for initialization
	void Start () 
	{
		// The atlas entry and texture must be read before CacheTextureData, because rawX and rawY
		// depend on both.
		sprite = GetComponent<UISprite>();
		spriteData = sprite.GetAtlasSprite();
		mainTexture = sprite.mainTexture as Texture2D;

		uploader = GetComponentInParent<AvatarUploader>();
		CacheTextureData();
	}

	/// <summary>
	/// The copy is made only once; the atlas texture must be readable for GetPixels to succeed.
	/// </summary>
	void CacheTextureData()
	{
		if(textureData == null)
		{
			textureData = new Texture2D(spriteData.width, spriteData.height, TextureFormat.ARGB32, false);
			textureData.filterMode = FilterMode.Trilinear;
			
			Color[] colors = mainTexture.GetPixels(rawX, rawY, spriteData.width, spriteData.height);
			textureData.SetPixels(colors);
			//不要apply 这会使得属性 read writer修改 为false
		}
	}

	/// <summary>
	/// 原图所占像素 算边框大小
	/// </summary>
	void AddBorder()
	{
		// Distance from a corner circle's centre to the outer corner of its radius-sized square;
		// with radius 10 this is about 14.14.
		float maxSquareR = Mathf.Sqrt(2)*radius;
		Vector2 origin;
		int startX, startY,i,j;
		Color32 color = new Color32(0,0,0,0);
		//左上
		origin.x = rawX + radius;
		origin.y = rawY + spriteData.height - radius; 
		startX = rawX;
		startY = rawY + spriteData.height;
		i = 0;
		while(i<radius)
		{
			j = 0;
			while(j<radius)
			{
				Vector2 pixel = new Vector2(startX + i, startY - j);
				float dis = Vector2.Distance(origin, pixel);
				if(dis > radius)
				{
					color.a = (byte)Mathf.Lerp(1,0,(dis - radius)/(maxSquareR - radius));
					mainTexture.SetPixel((int)pixel.x, (int)pixel.y, new Color32(0,0,0,0));
				}
				j ++;
			}
			i ++;
		}
		//右上
		origin.x = spriteData.x + spriteData.width - radius;
		origin.y = rawY+ spriteData.height - radius;
		startX = spriteData.x + spriteData.width;
		startY = rawY + spriteData.height;
		i = 0;
		while(i<radius)
		{
			j=0;
			while(j<radius)
			{
				Vector2 pixel = new Vector2(startX - i, startY - j);
				float dis = Vector2.Distance(origin, pixel);
				if(dis > radius)
				{
					color.a = (byte)Mathf.Lerp(1,0,(dis - radius)/(maxSquareR - radius));
					mainTexture.SetPixel((int)pixel.x, (int)pixel.y, new Color32(0,0,0,0));
				}
				j ++;
			}
			i ++;
		}
		//左下
		origin.x = rawX + radius;
		origin.y = rawY + radius;
		startX = rawX;
		startY = rawY;
		i = 0;
		while(i<radius)
		{
			j = 0;
			while(j<radius)
			{
				Vector2 pixel = new Vector2(startX + i, startY + j);
				float dis = Vector2.Distance(origin, pixel);
				if(dis > radius)
				{
					color.a = (byte)Mathf.Lerp(1,0,(dis - radius)/(maxSquareR - radius));
					mainTexture.SetPixel((int)pixel.x, (int)pixel.y, new Color32(0,0,0,0));
				}
				j ++;
			}
			i ++;
		}
		//右下
		origin.x = rawX + spriteData.width - radius;
		origin.y = rawY + radius;
		startX = rawX + spriteData.width;
		startY = rawY;
		i = 0;
		while(i<radius)
		{
			j=0;
			while(j<radius)
			{
				Vector2 pixel = new Vector2(startX - i, startY + j);
				float dis = Vector2.Distance(origin, pixel);
				if(dis > radius)
				{
					color.a = (byte)Mathf.Lerp(1,0,(dis - radius)/(maxSquareR - radius));
					mainTexture.SetPixel((int)pixel.x, (int)pixel.y, new Color32(0,0,0,0));
				}
				j ++;
			}
			i ++;
		}
		// Uploads the SetPixel changes to the GPU; without it the cleared corners would not show.
		mainTexture.Apply();
	}

	/// <summary>
	/// Each click makes this item the uploader's current selection.
	/// </summary>
	void OnClick()
	{
		uploader.SetSelection(this);
	}

	/// <summary>
	/// Needs Start to have run; until then textureData is null.
	/// </summary>
	public byte[] GetTextureData()
	{
		return textureData.EncodeToPNG();
	}
	/// <summary>
	/// textureData was created by this component and is not reclaimed by garbage collection, so it
	/// is destroyed here.
	/// </summary>
	void OnDestroy()
	{
		if(textureData != null)
		{
			GameObject.Destroy(textureData);
			textureData = null;
		}
	}
}
