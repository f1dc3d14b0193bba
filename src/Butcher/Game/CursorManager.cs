/*
 * Keeps one cursor texture and draws it centred on a screen position at an integer scale; a null
 * texture is ignored and no cursor is drawn while none is set.
 */
using UnityEngine;

namespace Butcher.Game
{
public static class CursorManager
{
	static Texture2D currentCursor = null;
	
	public static void SetCursor(Texture2D cursor)
	{
		if(cursor == null)
			return;
		
		currentCursor = cursor;
	}
	
	public static void ClearCursor()
	{
		currentCursor = null;
	}
	
	public static void DrawCursor(Vector2 pos, int scale)
	{
		if(currentCursor == null)
			return;

		int w = currentCursor.width * scale;
		int h = currentCursor.height * scale;
		// Centres the rect with an extra half-pixel and one-pixel shift; an 8 by 8 texture at
		// scale 2 moves the position left 8.5 and up 9.
		pos.x -= w/2.0f + 0.5f;
		pos.y -= h/2.0f + 1.0f;
				
		Rect rect = new Rect(pos, new Vector2(w, h));
		
		Graphics.DrawTexture(rect, currentCursor);
	}
}

}
