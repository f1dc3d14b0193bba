/*
 * Draws a scrolling background that follows the camera. It copies four shader materials, for
 * horizontal or both-axis repeat, each with or without rotation. Whenever repeat mode or rotation
 * changes, it switches the renderer to the matching copy and copies offset, movement factor,
 * texture, scale and a reset rotation into it. Textures load from Resources; with more than one,
 * they cycle as animation frames at a set delay.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Butcher.Game.Environment
{
public class Parallax : MonoBehaviour
{
	public const string DefaultTexture = "Default";
	
	[SerializeField]
	Material repeatXMaterial;
	[SerializeField]
	Material repeatXYMaterial;
	
	[SerializeField]
	Material rotateXMaterial;
	[SerializeField]
	Material rotateXYMaterial;

	/// <summary>
	/// Private copies made in Awake so changed properties stay off the shared assets; OnDestroy
	/// frees them.
	/// </summary>
	Material rotX;
	Material rotXY;
	Material repX;
	Material repXY;
	/// <summary>
	/// Always the material on the renderer; every property setter writes only to this one.
	/// </summary>
	Material used;
	
	bool enabledRotation;

	/// <summary>
	/// Hides the inherited renderer member and is cached in Awake.
	/// </summary>
	new Renderer renderer;

	bool repeatY = true;
	Vector2 offset = Vector2.zero;
	float movementMul = 0.5f;
	Texture currentTex;
	
	float animationDelay = 0.1f;
	int animationFrame = 0;
	
	float rotation = 0.0f;
	
	List<Texture> textures = new List<Texture>();
	
	public bool RepeatY
	{
		get
		{
			return repeatY;
		}
		set
		{
			repeatY = value;
			AssignMaterial();
			ResetScale();
		}
	}
	
	public Vector2 Offset
	{
		get
		{
			return offset;
		}
		set
		{
			offset.x = value.x;
			offset.y = value.y;
			// Only the active material gets the offset; AssignMaterial copies it across when
			// switching.
			used.SetVector("_Offset", value);
		}
	}
	
	public float Rotation
	{
		get
		{
			return rotation;
		}
		set
		{
			// Setting a rotation for the first time switches to the rotating variant of the
			// current repeat mode.
			if(!enabledRotation)
			{
				enabledRotation = true;
				AssignMaterial();
			}
			rotation = value;
			// The shader gets sine and cosine instead of the angle; 90 degrees gives 1 and 0.
			float rad = value * Mathf.Deg2Rad;
			float sin = Mathf.Sin(rad);
			float cos = Mathf.Cos(rad);
			used.SetFloat("_Sin", sin);
			used.SetFloat("_Cos", cos);
		}
	}
	
	public void DisableRotation()
	{
		rotation = 0;
		enabledRotation=false;
		AssignMaterial();
	}
	
	void AssignMaterial()
	{
		if(repeatY)
			used = enabledRotation ? rotXY : repXY;
		else
			used = enabledRotation ? rotX : repX;
		// Material state is pushed only on a real switch, because each copy keeps its own values;
		// the switch also resets rotation to zero.
		if(renderer.sharedMaterial != used)
		{
			renderer.sharedMaterial = used;
			used.SetVector("_Offset", offset);
			used.SetFloat("_MovementMul", movementMul);
			used.SetTexture("_MainTex", currentTex);
			ResetScale();
			ResetRotation();
		}
	}
	
	public float MovementMultiplier
	{
		get
		{
			return movementMul;
		}
		set
		{
			movementMul = value;
			used.SetFloat("_MovementMul", value);
		}
	}
	
	public int TexturesCount
	{
		get
		{
			return textures.Count;
		}
	}
	
	public string GetTextureName(int i)
	{
		if(i >= 0 && i < textures.Count)
			return textures[i].name;
		return string.Empty;
	}
	
	public void ClearTextures()
	{
		// Frees each loaded texture before dropping the list.
		for(int i=0; i<textures.Count; i++)
			Resources.UnloadAsset(textures[i]);
		textures.Clear();
	}
	
	public void AddTexture(string name)
	{
		textures.Add(Resources.Load<Texture>("Textures/Parallax/" + name));
	}
	
	public void SetTexture(int i, string name)
	{
		if(i >= 0 && i < textures.Count)
		{
			Resources.UnloadAsset(textures[i]);
			textures[i] = Resources.Load<Texture>("Textures/Parallax/" + name);
			UpdateTextures();
		}
	}
	
	public void RemoveTexture(int i)
	{
		if(i >= 0 && i < textures.Count)
		{
			Resources.UnloadAsset(textures[i]);
			textures.RemoveAt(i);
			UpdateTextures();
			// Restarts the animation so the frame index stays within the shorter list.
			InitAnimation();
		}
	}
	
	public void ApplyTextureChanges()
	{
		UpdateTextures();
		if(textures.Count > 0)
		{
			ResetScale();
			InitAnimation();
		}
	}
	
	void UpdateTextures()
	{	
		if(textures.Count > 0)
		{
			// Only the first texture is shown until animation steps through the rest.
			currentTex = textures[0];
			used.SetTexture("_MainTex", currentTex);
		}
	}
	
	public float AnimationDelay
	{
		get
		{
			return animationDelay;
		}
		set
		{
			animationDelay = value;
			InitAnimation();
		}
	}
	
	void InitAnimation()
	{
		CancelInvoke("AnimationStep");
		// Any pending step is cancelled first; a single texture needs no animation.
		if(textures.Count > 1)
		{
			animationFrame = 0;
			InvokeRepeating("AnimationStep", animationDelay, animationDelay);
		}
	}	
	
	void ResetScale()
	{
		// Tiles the texture once per texture pixel of object scale; scale 640 with a
		// 320-pixel-wide texture repeats twice across.
		used.SetTextureScale("_MainTex", new Vector2(transform.localScale.x/currentTex.width, transform.localScale.y/currentTex.height));
		used.SetVector("_PixelScale", new Vector2(1.0f/currentTex.width, 1.0f/currentTex.height));
	}

	void ResetRotation()
	{
		used.SetFloat("_Sin", 0);
		used.SetFloat("_Cos", 1);
		rotation = 0;
	}
	
	void OnDestroy()
	{
		Destroy(rotX);
		Destroy(rotXY);
		Destroy(repX);
		Destroy(repXY);
	}
	
	void OnEnable()
	{
		ResetRotation();
		enabledRotation=false;
		AssignMaterial();
	}
	
	void Awake()
	{
		renderer = GetComponent<Renderer>();
		
		rotX = new Material(rotateXMaterial);
		rotXY = new Material(rotateXYMaterial);
		repX = new Material(repeatXMaterial);
		repXY = new Material(repeatXYMaterial);
		// Gives used a value so the setters below have a target; RepeatY then switches to the
		// repeat-both-axes copy.
		used = rotX;
		renderer.sharedMaterial = rotX;
		
		AddTexture(DefaultTexture);
		ApplyTextureChanges();
		RepeatY = true;

		// Starts inactive; OnEnable later clears rotation and picks the non-rotating material.
		gameObject.SetActive(false);
	}
	
	void LateUpdate()
	{
		// Stays 2.5 units in front of the main camera and passes its position to the shader for
		// scrolling.
		transform.position = Camera.main.transform.position + Vector3.forward * 2.5f;
		used.SetVector("_CameraPosition", transform.position);
	}
	
	void AnimationStep()
	{
		// Wraps round the frames; with 3 textures the order is 0, 1, 2, 0.
		animationFrame = (animationFrame+1) % textures.Count;
		currentTex = textures[animationFrame];
		
		used.SetTexture("_MainTex", currentTex);
	}
}

}
